/*
 * Shows a styled grid of fixed sample data. The constructor styles the grid and creates its four
 * columns, then adds twelve hard-coded rows. The overload that takes a dockable panel also adds a
 * header built from that panel's icon, display name and description.
 */
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Docking;
using BrareTro.Ui;

namespace BrareTro.Panels
{
    sealed partial class DataListPanelControl : UserControl
    {
        public DataListPanelControl()
        {
            InitializeComponent();
            StyleGrid();
            // Must follow StyleGrid. Rows are added by position into the columns StyleGrid
            // creates, and DataGridView refuses to add rows while it has no columns.
            FillSampleRows();
        }

        public DataListPanelControl(IDockablePanel panel)
            : this()
        {
            // A null panel gives the plain grid with no header.
            if (panel == null) return;
            // The header is added after the designer controls and uses a 28-pixel icon from the
            // panel.
            Controls.Add(new PanelHeader(panel.CreateIcon(28), panel.DisplayName, panel.Description));
        }

        private void StyleGrid()
        {
            grid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(245, 246, 248);
            grid.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(60, 60, 60);
            grid.ColumnHeadersDefaultCellStyle.Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
            grid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(250, 250, 252);

            grid.Columns.Add("code", "Kod");
            grid.Columns.Add("name", "Ad");
            grid.Columns.Add("qty", "Adet");
            grid.Columns.Add("state", "Durum");
            // Minimum widths are set on the code, quantity and state columns, and the name column
            // has none.
            grid.Columns["code"].MinimumWidth = 90;
            grid.Columns["qty"].MinimumWidth = 55;
            grid.Columns["state"].MinimumWidth = 80;
        }

        private void FillSampleRows()
        {
            foreach (object[] cells in BuildSampleRows())
                grid.Rows.Add(cells);
        }

        /// <summary>
        /// Each row is ordered code, name, quantity, state to match the column order in StyleGrid.
        /// Quantity is an int and the other cells are strings.
        /// </summary>
        private static object[][] BuildSampleRows() => new object[][]
        {
            new object[] { "ORN-001", "Ornek parca A", 4,  "Hazir" },
            new object[] { "ORN-002", "Ornek parca B", 12, "Taslak" },
            new object[] { "ORN-003", "Ornek montaj C", 1, "Hazir" },
            new object[] { "ORN-004", "Ornek plaka D", 8,  "Beklemede" },
            new object[] { "ORN-005", "Ornek mil E", 2,    "Hazir" },
            new object[] { "ORN-006", "Ornek braket F", 6, "Taslak" },
            new object[] { "ORN-007", "Ornek profil G", 3,  "Hazir" },
            new object[] { "ORN-008", "Ornek kapak H", 5,  "Beklemede" },
            new object[] { "ORN-009", "Ornek burc I", 20,  "Hazir" },
            new object[] { "ORN-010", "Ornek pim J", 32,   "Hazir" },
            new object[] { "ORN-011", "Ornek somun K", 48, "Taslak" },
            new object[] { "ORN-012", "Ornek civata L", 64, "Hazir" }
        };
    }
}
