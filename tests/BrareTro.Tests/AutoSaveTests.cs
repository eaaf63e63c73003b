/*
 * Runs the auto-save reminder end to end in one test. The test turns the reminder on from the home
 * settings page with a one-minute interval and makes the open part dirty by changing a property.
 * It then waits for the reminder's modal, answers Yes, and checks that the document is clean and
 * that the new value reached the file on disk.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace BrareTro.Tests
{
    public class AutoSaveTests
    {
        [Fact]
        public void TheReminder_SetOnInHomeSettings_OffersTheDirtyActiveDocument_AndSavesItOnYes()
        {
            string folder = AddInSession.NewFolder();
            string part = AddInSession.WriteDocument(folder, "Plate.ipt", "kind=part");
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { part }))
            {
                // The interval and the switch are changed through the page's own controls, not by
                // writing settings directly.
                session.OpenSubPage("home.settings");
                ((NumericUpDown)AddInSession.Named(session.Shell, "numericMinutes")).Value = 1;
                ((CheckBox)AddInSession.Named(session.Shell, "checkOn")).Checked = true;

                Inventor.Document document = session.App.ActiveDocument;
                document.PropertySets["Design Tracking Properties"]["Description"].Value = "Changed, not saved";
                Assert.True(document.Dirty);

                string asked = null;
                // The wait ends once the document is no longer dirty, with a limit of 90.
                // Meanwhile each modal that appears is recorded and answered with Yes.
                AddInSession.AnsweringModals(
                    () => AddInSession.WaitFor(() => !document.Dirty, 90),
                    modal => { asked = modal.Text; AddInSession.Press(modal, "Yes"); });

                Assert.Equal("BrareTro AutoSave", asked);
                Assert.False(document.Dirty);
                // The edit is checked in the written file, not only through the Dirty flag.
                Assert.Contains("Description=Changed, not saved", File.ReadAllText(part));
            }
        }
    }
}
