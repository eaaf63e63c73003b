/*
 * Checks NamingProfile from the outside by comparing exact strings. Names are derived from a
 * NamingContext segment by segment, and revision names count on from a suffix already in the name.
 * A profile must also come back unchanged from Serialize and Deserialize. Profiles come from
 * CreateDefaultProfiles or are built by hand from segments.
 */
using System.Linq;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    public class NamingTests
    {
        private static NamingProfile Profile(string id)
        {
            // First throws InvalidOperationException when no default profile has this id, so every
            // test that uses a missing id fails.
            return NamingProfile.CreateDefaultProfiles().First(p => p.Id == id);
        }

        private static NamingContext Part(int number)
        {
            return new NamingContext { CompanyCode = "ACME", ProjectCode = "7", AssemblyNumber = 25, PartNumber = number };
        }

        [Fact]
        public void DeriveName_JoinsTheSegments_ThenTheMirrorAndRevisionSuffixes()
        {
            NamingProfile hierarchy = Profile("hierarchy_7digit");
            Assert.Equal("ACME-07-03_25_00_00_304", hierarchy.DeriveName(Part(304)));

            // Same codes, but as a welded assembly with part number 0. The expected name differs
            // in the segment after the project code, in the first sub-assembly segment, and in the
            // last segment, which reads 000.
            NamingContext welded = Part(0);
            welded.IsAssembly = true;
            welded.IsWelded = true;
            welded.SubAssemblyNumber1 = 1;
            Assert.Equal("ACME-07-01_25_01_00_000", hierarchy.DeriveName(welded));

            NamingContext mirrored = Part(12);
            mirrored.IsMirrored = true;
            mirrored.Revision = 3;
            Assert.Equal("ACME-07-03_25_00_00_012-MIR-REV03", hierarchy.DeriveName(mirrored));
        }

        [Fact]
        public void DeriveName_LettersAndIProperties()
        {
            NamingProfile profile = new NamingProfile();
            // The property name differs in case from the key set below, so the lookup is expected
            // to ignore case. Until the property exists, the constant NOSTOCK fills the segment.
            profile.Segments.Add(new NamingSegment { Kind = SegmentKind.IProperty, PropertyName = "Stock Number", ConstantValue = "NOSTOCK", Separator = "/" });
            profile.Segments.Add(new NamingSegment { Kind = SegmentKind.PartSequenceLetters, Separator = "" });

            // Part number 28 is expected to come out as the letters AB, with no separator after
            // them.
            NamingContext context = Part(28);
            Assert.Equal("NOSTOCK/AB", profile.DeriveName(context));
            context.Properties["stock number"] = "S-9";
            Assert.Equal("S-9/AB", profile.DeriveName(context));
        }

        [Fact]
        public void NextRevisionName_StartsAtOne_CountsOn_AndKeepsTheWrittenSuffix()
        {
            NamingProfile profile = Profile("hierarchy_7digit");
            Assert.Equal("BRACKET-REV01", profile.NextRevisionName("BRACKET"));
            // The suffix is recognised in any case and kept as written. 099 counts on to 100, so
            // the number grows past its written width.
            Assert.Equal("BRACKET-rev08", profile.NextRevisionName("BRACKET-rev07"));
            Assert.Equal("BRACKET-REV100", profile.NextRevisionName("BRACKET-REV099"));
            // With no revision suffix there is nothing to count on, and null is returned.
            profile.RevisionSuffix = string.Empty;
            Assert.Null(profile.NextRevisionName("BRACKET"));
        }

        [Fact]
        public void Serialize_RoundTripsTheProfile_WithItsSeparatorCharactersEscaped()
        {
            NamingProfile profile = Profile("hierarchy_7digit");
            // The characters ; ^ ~ go into the name and into a constant value, to show they
            // survive the escaped text form.
            profile.Name = "A;B^C~D";
            profile.Segments[0].ConstantValue = "X~Y;Z^";

            NamingProfile back = NamingProfile.Deserialize(profile.Serialize());

            Assert.Equal(profile.Serialize(), back.Serialize());
            Assert.Equal("A;B^C~D", back.Name);
            Assert.Equal("X~Y;Z^", back.Segments[0].ConstantValue);
            Assert.Equal(profile.DeriveName(Part(5)), back.DeriveName(Part(5)));
        }
    }
}
