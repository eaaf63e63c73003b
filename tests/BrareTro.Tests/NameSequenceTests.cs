/*
 * Tests the two name sequences: PartNameSequence.NextFreeName, which counts on from a file's own
 * name, and ProfileNameSequence.Next, which builds the next name from a naming profile in a
 * destination folder. Each test instance gets its own empty folder, which Dispose deletes with its
 * contents. Touch creates empty files there to mark names as taken.
 */
using System;
using System.IO;
using System.Linq;
using BrareTro.Backend;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    public class NameSequenceTests : IDisposable
    {
        private readonly string _folder = AddInSession.NewFolder();

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>The next name for a file in the temp folder, as the Rename page asks for it.</summary>
        private string Next(string fileName)
        {
            // Returns the next name without an extension, or null when no name is free.
            return PartNameSequence.NextFreeName(Path.Combine(_folder, fileName), null);
        }

        private void Touch(params string[] fileNames)
        {
            foreach (string name in fileNames) File.WriteAllText(Path.Combine(_folder, name), string.Empty);
        }

        [Fact]
        public void NextFreeName_CountsOnTheLastNumberedGroup_KeepingTrailingZeroGroups()
        {
            // Trailing all-zero groups are kept and the group before them counts up at its width,
            // so FRAME_012_000 gives FRAME_013_000; 99 grows to 100.
            Assert.Equal("ACME-07-03_25_00_00_305", Next("ACME-07-03_25_00_00_304.ipt"));
            Assert.Equal("FRAME_013_000", Next("FRAME_012_000.iam"));
            Assert.Equal("P_100", Next("P_99.ipt"));
        }

        [Fact]
        public void NextFreeName_CountsALetterSuffixInItsOwnCase_PastZ()
        {
            // Letters count like base 26 in their own case: az carries to ba, and Z carries to AA.
            Assert.Equal("BRACKET_B", Next("BRACKET_A.ipt"));
            Assert.Equal("bracket_ba", Next("bracket_az.ipt"));
            Assert.Equal("PLATE_AA", Next("PLATE_Z.ipt"));
        }

        [Fact]
        public void NextFreeName_WithoutACounter_Starts01_AndARevisionTagIsDropped()
        {
            // A name without a counter gets _01; a -REV02 or " rev A" tail is removed before
            // counting, so 07 gives 08 and B gives C.
            Assert.Equal("COVER_01", Next("COVER.ipt"));
            Assert.Equal("COVER_08", Next("COVER_07-REV02.ipt"));
            Assert.Equal("COVER_C", Next("COVER_B rev A.ipt"));
        }

        [Fact]
        public void NextFreeName_SkipsNamesAPartOrAnAssemblyHas()
        {
            // P_02.ipt and P_03.iam are both taken, so counting from P_01 skips to P_04.
            Touch("P_01.ipt", "P_02.ipt", "P_03.iam");
            Assert.Equal("P_04", Next("P_01.ipt"));
        }

        [Fact]
        public void NextFreeName_GivesUpAfterFiveHundredTakenNames()
        {
            // P_002 through P_501 are all taken, so after 500 tries from P_001 no name is left and
            // null is returned.
            Touch(Enumerable.Range(2, 500).Select(n => "P_" + n.ToString("000") + ".ipt").ToArray());
            Assert.Null(Next("P_001.ipt"));
        }

        // ---- ProfileNameSequence: the naming profile's next name in the destination folder ----

        private static NamingProfile Profile(string id)
        {
            return NamingProfile.CreateDefaultProfiles().First(p => p.Id == id);
        }

        private static NamingContext Context()
        {
            return new NamingContext { CompanyCode = "ACME", ProjectCode = "PRJ" };
        }

        [Fact]
        public void ProfileNext_IsTheFirstName_ThenTheNumberAfterTheHighestTaken()
        {
            NamingProfile simple = Profile("simple_sequential");
            // In an empty folder the result is the profile's first name, the project code with a
            // four-digit counter; OLD does not appear in it.
            Assert.Equal("PRJ-0001", ProfileNameSequence.Next(simple, Context(), _folder, "OLD"));

            // A drawing claims its name too; other files do not.
            Touch("PRJ-0001.ipt", "PRJ-0004.idw", "PRJ-0007.pdf", "PRJ-0008.txt");
            // The highest taken .ipt or .idw counter is 0004, so 0005 follows; the .pdf and .txt
            // at 0007 and 0008 do not count.
            Assert.Equal("PRJ-0005", ProfileNameSequence.Next(simple, Context(), _folder, "OLD"));
        }

        [Fact]
        public void ProfileNext_KeepsTheLockedLeadingTokensOfTheCurrentName()
        {
            NamingProfile hierarchy = Profile("hierarchy_7digit");   // locks the first 4 tokens
            Touch("XYZ-99-03_07_00_00_001.ipt", "XYZ-99-03_07_00_00_002.iam", "ACME-PRJ-03_01_00_00_006.ipt");

            // The leading tokens come from the current name, not from the context's ACME and PRJ;
            // among files with those tokens the highest counter is 002, so 003 follows and the
            // current name's own 120 is ignored.
            Assert.Equal("XYZ-99-03_07_00_00_003",
                ProfileNameSequence.Next(hierarchy, Context(), _folder, "XYZ-99-03_07_00_00_120"));
        }

        [Fact]
        public void ProfileNext_IsNull_WhenTheLastNumberIsTaken()
        {
            // 9999 is the largest four-digit counter, so once it is taken there is no next name.
            Touch("PRJ-9999.ipt");
            Assert.Null(ProfileNameSequence.Next(Profile("simple_sequential"), Context(), _folder, "OLD"));

            // A profile without a counter has one name: once it is taken, none is left.
            NamingProfile fixedName = new NamingProfile();
            // The company code, a dash and the fixed text FRAME make ACME-FRAME, the only name
            // this profile can produce.
            fixedName.Segments.Add(new NamingSegment { Kind = SegmentKind.CompanyCode, Separator = "-" });
            fixedName.Segments.Add(new NamingSegment { Kind = SegmentKind.ConstantText, ConstantValue = "FRAME", Separator = "" });
            Touch("ACME-FRAME.ipt");
            Assert.Null(ProfileNameSequence.Next(fixedName, new NamingContext { CompanyCode = "ACME" }, _folder, "OLD"));
        }
    }
}
