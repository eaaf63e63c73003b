/*
 * Builds a title strip docked to the top of its parent at a fixed scaled height of 44, with the
 * icon on the left, a bold title across the top of the remaining space and a grey description
 * filling what is left.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A dockable panel's title strip: its icon, its name in bold and a line saying what it is for.
    public sealed class PanelHeader : Panel
    {
        public PanelHeader(Image icon, string title, string description)
        {
            Dock = DockStyle.Top;
            Height = UiScale.Scale(44);
            BackColor = SystemColors.Control;
            Padding = new Padding(UiScale.Scale(6));

            PictureBox picture = new PictureBox
            {
                Image = icon,
                Dock = DockStyle.Left,
                Width = UiScale.Scale(32),
                SizeMode = PictureBoxSizeMode.CenterImage,
                Name = "pictureIcon"
            };
            Label labelTitle = new Label
            {
                Text = title,
                Dock = DockStyle.Top,
                AutoSize = false,
                Height = UiScale.Scale(18),
                Font = new Font(UiFont.ResolvedFamily, 9.5f, FontStyle.Bold),
                Name = "labelTitle"
            };
            Label labelDescription = new Label
            {
                Text = description,
                Dock = DockStyle.Fill,
                ForeColor = SystemColors.GrayText,
                Name = "labelDescription"
            };
            // Docking is applied from the last added control to the first: the picture takes the
            // left edge, the title then takes the top beside it, and the description fills the
            // remainder.
            Controls.Add(labelDescription);
            Controls.Add(labelTitle);
            Controls.Add(picture);
        }
    }
}
