/*
 * Checks that CompanionFileLookup finds a model's companion drawing, PDF, STEP or DXF file by the
 * model's base name. Each test works in a fresh folder from AddInSession.NewFolder and creates
 * empty files there with Touch. It then compares what Find returns against those paths, for a
 * model path "Plate.ipt" that is never created.
 */
using System.IO;
using BrareTro.Backend;
using Xunit;

namespace BrareTro.Tests
{
    public class CompanionTests
    {
        private readonly string _folder = AddInSession.NewFolder();

        /// <summary>
        /// Creates the folder if it is missing and writes an empty file. It returns the combined
        /// path, so assertions can compare it as an exact string.
        /// </summary>
        private string Touch(string folder, string name)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, string.Empty);
            return path;
        }

        private string Model
        {
            // No file is ever written at this path; the lookup is given only the model's folder
            // and name.
            get { return Path.Combine(_folder, "Plate.ipt"); }
        }

        [Fact]
        public void Find_TheCompanionBesideTheModelUnderItsName_ThePreferredExtensionFirst()
        {
            // Both Plate.idw and Plate.dwg exist, yet Drawing returns the .idw. Plate2.stp only
            // shares a prefix with the model name, and the Step lookup returns Plate.step.
            string idw = Touch(_folder, "Plate.idw");
            Touch(_folder, "Plate.dwg");
            string pdf = Touch(_folder, "Plate.pdf");
            string step = Touch(_folder, "Plate.step");
            string dxf = Touch(_folder, "PLATE.DXF");
            Touch(_folder, "Plate2.stp");

            Assert.Equal(idw, CompanionFileLookup.Find(Model, CompanionKind.Drawing));
            Assert.Equal(pdf, CompanionFileLookup.Find(Model, CompanionKind.Pdf));
            Assert.Equal(step, CompanionFileLookup.Find(Model, CompanionKind.Step));
            // The DXF file is written in upper case, and this comparison ignores case.
            Assert.Equal(dxf, CompanionFileLookup.Find(Model, CompanionKind.Dxf), ignoreCase: true);
        }

        [Fact]
        public void Find_LooksInTheGivenFolderFirst_ThenBesideTheModel()
        {
            string drawings = Path.Combine(_folder, "drawings");
            string dwg = Touch(drawings, "Plate.dwg");
            string idw = Touch(_folder, "Plate.idw");
            string pdf = Touch(_folder, "Plate.pdf");

            // Plate.dwg in the given folder beats Plate.idw beside the model. The PDF, absent from
            // the given folder, falls back to the model's folder, and so does a given folder that
            // does not exist.
            Assert.Equal(dwg, CompanionFileLookup.Find(Model, CompanionKind.Drawing, drawings));
            Assert.Equal(pdf, CompanionFileLookup.Find(Model, CompanionKind.Pdf, drawings));
            Assert.Equal(idw, CompanionFileLookup.Find(Model, CompanionKind.Drawing, Path.Combine(_folder, "missing")));
        }

        [Fact]
        public void Find_IsNull_AndExistsFalse_WhenThereIsNone()
        {
            Touch(_folder, "Plate.idw");
            // This PDF is named after the full "Plate.ipt" and does not count, so the match is on
            // the name without its extension.
            Touch(_folder, "Plate.ipt.pdf");

            Assert.Null(CompanionFileLookup.Find(Model, CompanionKind.Pdf));
            Assert.False(CompanionFileLookup.Exists(Model, CompanionKind.Pdf));
            Assert.True(CompanionFileLookup.Exists(Model, CompanionKind.Drawing));
        }
    }
}
