/*
 * Keeps a catalogue of engineering reference tables as semicolon-separated text files in a
 * per-user folder, and turns them into StandardTable objects for a picker. LoadAll first calls
 * SeedMissing, which writes each built-in table from the BuiltIn list only where no file of that
 * name exists yet. It then reads every .csv file in the folder through LoadOne and
 * StandardTable.Parse. Inside LoadAll, failures are caught rather than thrown: a folder that
 * cannot be seeded, a file that cannot be read or parsed, or a listing that throws leaves fewer
 * tables. A full load ends sorted by display name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BrareTro.Engineering
{
    /// <summary>
    /// The user's standards catalogue.
    ///
    /// IMPORTANT, READ THIS BEFORE TRUSTING ANY OF IT: the values below are SEED DATA. They
    /// are the widely cited nominal dimensions from the tables every textbook and datasheet
    /// reproduces. They were NOT checked against the actual standard documents. Each file
    /// says so in its own header.
    ///
    /// The files live in the user's own data folder. They are seeded once and never
    /// overwritten, so a user's corrections always win.
    /// </summary>
    public static class StandardTableLibrary
    {
        /// <summary>
        /// Subfolder name under the application's data folder. Together with Extension it decides
        /// both where seeds are written and which files are read back.
        /// </summary>
        const string FolderName = "tables";
        /// <summary>
        /// Used both to name seeded files and in the "*.csv" search pattern, so a table saved under
        /// another extension is not picked up.
        /// </summary>
        const string Extension = ".csv";

        const string Warning =
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n";

        /// <summary>Where the tables live - created with the seed files on first use.</summary>
        public static string DefaultFolder
        {
            // Built fresh on each read. Nothing here creates the folder; SeedMissing does that
            // when LoadAll runs.
            get
            {
                // ApplicationData is the per-user application data folder, so each user gets their
                // own tables under the application's folder and then "tables".
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "BrareTro",
                    FolderName);
            }
        }

        /// <summary>
        /// Load every table in the folder, seeding the missing built-ins first.
        /// A file that will not parse is left out rather than breaking the picker.
        /// </summary>
        public static IReadOnlyList<StandardTable> LoadAll(string folder = null)
        {
            // A null, empty or whitespace-only argument selects DefaultFolder, so normal callers
            // pass nothing and another folder can still be named.
            string dir = string.IsNullOrWhiteSpace(folder) ? DefaultFolder : folder;
            // Seeding runs before reading so the built-ins show up on first run. If the folder
            // cannot be created or a file cannot be written, the catch lets loading go on with
            // whatever files already exist.
            try { SeedMissing(dir); }
            catch (Exception) { /* the library still works from what is there */ }

            List<StandardTable> tables = new List<StandardTable>();
            // This try is separate from the seeding one, so a failure while listing still hands
            // back the tables gathered up to that point.
            try
            {
                // Reached when seeding could not create the folder; an empty list comes back
                // instead of letting GetFiles throw.
                if (!Directory.Exists(dir))
                {
                    return tables;
                }
                // Only the top level of the folder is searched; subfolders are not looked into.
                foreach (string file in Directory.GetFiles(dir, "*" + Extension))
                {
                    // LoadOne returns null instead of throwing, so one bad file drops out without
                    // stopping the loop over the rest.
                    StandardTable table = LoadOne(file);
                    // A table that parsed but has no columns is dropped along with a null one, so
                    // every table returned has at least one column.
                    if (table != null && table.Columns.Count > 0)
                    {
                        tables.Add(table);
                    }
                }
            }
            catch (Exception)
            {
                // Tables collected before the failure come back as they are, skipping the sort
                // below.
                return tables;
            }

            // Sorts in place once all files are read. List.Sort is not stable, so tables with
            // equal display names keep no guaranteed order.
            tables.Sort(delegate(StandardTable a, StandardTable b)
            {
                // Ordinal comparison with case folding keeps the order the same whatever the
                // current culture is.
                return string.Compare(a.DisplayName, b.DisplayName, StringComparison.OrdinalIgnoreCase);
            });
            return tables;
        }

        /// <summary>Load one table from disk. Null when the file is unreadable.</summary>
        public static StandardTable LoadOne(string file)
        {
            // Any exception from reading or parsing, such as a missing file or one Parse rejects,
            // ends as null, so callers must check the result.
            try
            {
                // ReadAllLines splits on CR, LF or CRLF, so the seeded CRLF files and files saved
                // with LF endings read the same; a UTF-8 byte-order mark, if present, is skipped.
                string[] lines = File.ReadAllLines(file, Encoding.UTF8);
                // The file's base name is what Parse receives as the table name, e.g.
                // "din6885-keys" for a file named din6885-keys.csv.
                StandardTable table = StandardTable.Parse(Path.GetFileNameWithoutExtension(file), lines);
                // Set after Parse returns, so the table records the file it was read from.
                table.FilePath = file;
                return table;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Write any built-in table that is not there yet. Never overwrites - a user's edit,
        /// or their own copy of a table with the same name, always wins.
        /// </summary>
        public static void SeedMissing(string folder)
        {
            // CreateDirectory also creates missing parent folders, so a first run with no
            // application folder still works. If it fails, the exception leaves this method;
            // LoadAll catches it.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Keys become file names, so seeding is driven entirely by the BuiltIn array: adding a
            // pair adds a seeded file on the next load.
            foreach (KeyValuePair<string, string> pair in BuiltIn)
            {
                // For the key "metric-bolts" this is the folder plus "metric-bolts.csv", the same
                // file LoadAll later finds and LoadOne reads.
                string path = Path.Combine(folder, pair.Key + Extension);
                // Existence is the only check, so an edited file, an emptied file or a user's own
                // file under the same name is left alone. Deleting a file brings its seed back on
                // the next load.
                if (!File.Exists(path))
                {
                    // Written as UTF-8 with no byte-order mark. The CRLF line endings inside the
                    // strings go to disk as they are.
                    File.WriteAllText(path, pair.Value, new UTF8Encoding(false));
                }
            }
        }

        /// <summary>The files BrareTro ships with, by base name.</summary>
        public static IEnumerable<string> BuiltInKeys
        {
            // Projects the keys afresh each time it is enumerated. These are base names without
            // the .csv extension.
            get { return BuiltIn.Select(delegate(KeyValuePair<string, string> s) { return s.Key; }); }
        }

        /// <summary>
        /// Pairs of file base name and full file text. The values are consts, so they are already
        /// set when this static field is initialised, even though they are declared further down.
        /// </summary>
        static readonly KeyValuePair<string, string>[] BuiltIn = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("din471-circlips-shaft",   CirclipsShaft),
            new KeyValuePair<string, string>("din472-circlips-bore",    CirclipsBore),
            new KeyValuePair<string, string>("din6885-keys",            Keys),
            new KeyValuePair<string, string>("metric-bolts",            Bolts),
            new KeyValuePair<string, string>("iso4032-nuts",            Nuts),
            new KeyValuePair<string, string>("iso7089-washers",         Washers),
            new KeyValuePair<string, string>("iso15-ball-bearings",     Bearings),
            new KeyValuePair<string, string>("iso2338-dowel-pins",      DowelPins),
            new KeyValuePair<string, string>("iso-tap-drills",          TapDrills),
            new KeyValuePair<string, string>("iso4762-counterbores",    Counterbores)
        };

        // -------------------------------------------------------------------------------
        // The seed data itself. Kept in the file because a table is small text and this
        // needs no resource wiring inside an add-in.
        //
        // KNOWN SIMPLIFICATIONS, FLAGGED RATHER THAN BURIED:
        //  - Bolt 'across flats' differs between standards (ISO 4017 vs older DIN 933): the
        //    ISO value is listed and the difference is noted in the file.
        //  - Circlip groove depth t = (d1 - d2) / 2 on every row.
        //  - Keyway tolerance classes (normal / loose / firm) are not modelled - one width per
        //    shaft range.
        // -------------------------------------------------------------------------------

        const string CirclipsShaft =
            "#!title: Retaining rings for shafts (external circlips)\r\n" +
            "#!standard: DIN 471\r\n" +
            "#\r\n" +
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n" +
            "# Groove depth t is (d1 - d2) / 2 on every row; that is the one thing\r\n" +
            "# here that can be, and is, checked automatically.\r\n" +
            "# All dimensions in mm.\r\n" +
            "#\r\n" +
            "Shaft d1;Ring thickness s;Groove dia d2;Groove width m;Groove depth t\r\n" +
            "10;1.0;9.6;1.1;0.2\r\n12;1.0;11.5;1.1;0.25\r\n14;1.0;13.4;1.1;0.3\r\n15;1.0;14.3;1.1;0.35\r\n" +
            "16;1.0;15.2;1.1;0.4\r\n17;1.0;16.2;1.1;0.4\r\n18;1.2;17.0;1.3;0.5\r\n20;1.2;19.0;1.3;0.5\r\n" +
            "22;1.2;21.0;1.3;0.5\r\n24;1.2;22.9;1.3;0.55\r\n25;1.2;23.9;1.3;0.55\r\n28;1.5;26.6;1.6;0.7\r\n" +
            "30;1.5;28.6;1.6;0.7\r\n32;1.5;30.3;1.6;0.85\r\n35;1.5;33.0;1.6;1.0\r\n40;1.75;37.5;1.85;1.25\r\n" +
            "45;1.75;42.5;1.85;1.25\r\n50;2.0;47.0;2.15;1.5\r\n55;2.0;52.0;2.15;1.5\r\n60;2.0;57.0;2.15;1.5\r\n";

        /// <summary>
        /// A shaft size picks the row where it is over the first value and up to and including the
        /// second. A 20 mm shaft is over 17 and up to 22, giving width 6, height 6, shaft depth 3.5
        /// and hub depth 2.8. A 22 mm shaft still uses that row, since 22 is not over 22.
        /// </summary>
        const string Keys =
            "#!title: Parallel keys and keyways\r\n" +
            "#!standard: DIN 6885-1 / ISO 773\r\n" +
            "#\r\n" +
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n" +
            "# Shaft range is 'over ... up to and including'. t1 is the keyway depth\r\n" +
            "# in the SHAFT, t2 the depth in the HUB. All dimensions in mm.\r\n" +
            "#\r\n" +
            "Shaft over;Shaft to;Width b;Height h;Shaft t1;Hub t2\r\n" +
            "6;8;2;2;1.2;1.0\r\n8;10;3;3;1.8;1.4\r\n10;12;4;4;2.5;1.8\r\n12;17;5;5;3.0;2.3\r\n" +
            "17;22;6;6;3.5;2.8\r\n22;30;8;7;4.0;3.3\r\n30;38;10;8;5.0;3.3\r\n38;44;12;8;5.0;3.3\r\n" +
            "44;50;14;9;5.5;3.8\r\n50;58;16;10;6.0;4.3\r\n58;65;18;11;7.0;4.4\r\n65;75;20;12;7.5;4.9\r\n" +
            "75;85;22;14;9.0;5.4\r\n85;95;25;14;9.0;5.4\r\n95;110;28;16;10.0;6.4\r\n110;130;32;18;11.0;7.4\r\n";

        /// <summary>
        /// One row per coarse thread, keyed by the size text. For M8 the pitch is 1.25, the hex a/f
        /// 13 and the clearance hole 9.0. The stress area column is in mm², while every other
        /// column is in mm.
        /// </summary>
        const string Bolts =
            "#!title: Metric bolts - thread, head and hole\r\n" +
            "#!standard: ISO 4017 / DIN 933 / DIN 912\r\n" +
            "#\r\n" +
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n" +
            "# ACROSS-FLATS DIFFERS BETWEEN STANDARDS and this bites regularly:\r\n" +
            "# ISO 4017 says M10=16, M12=18, M14=21; older DIN 933 stock is often\r\n" +
            "# M10=17, M12=19, M14=22. The ISO value is listed. Measure your stock.\r\n" +
            "#\r\n" +
            "# As is the tensile stress area (coarse thread). Clearance hole is the\r\n" +
            "# 'medium' series of ISO 273. All dimensions in mm, As in mm2.\r\n" +
            "#\r\n" +
            "Size;Pitch coarse;Stress area As;Hex a/f (ISO);Socket key (DIN 912);Clearance hole\r\n" +
            "M3;0.5;5.03;5.5;2.5;3.4\r\nM4;0.7;8.78;7;3;4.5\r\nM5;0.8;14.2;8;4;5.5\r\n" +
            "M6;1.0;20.1;10;5;6.6\r\nM8;1.25;36.6;13;6;9.0\r\nM10;1.5;58.0;16;8;11.0\r\n" +
            "M12;1.75;84.3;18;10;13.5\r\nM14;2.0;115;21;12;15.5\r\nM16;2.0;157;24;14;17.5\r\n" +
            "M20;2.5;245;30;17;22.0\r\nM24;3.0;353;36;19;26.0\r\nM30;3.5;561;46;22;33.0\r\n" +
            "M36;4.0;817;55;27;39.0\r\n";

        /// <summary>
        /// Internal circlips mirror the shaft table above, with the groove larger than the bore
        /// instead of smaller. For a 10 mm bore the groove is 10.8, so t = (10.8 - 10) / 2 = 0.4.
        /// For the 10 mm shaft the groove is 9.6, so t = (10 - 9.6) / 2 = 0.2.
        /// </summary>
        const string CirclipsBore =
            "#!title: Retaining rings for bores (internal circlips)\r\n" +
            "#!standard: DIN 472\r\n" +
            "#\r\n" +
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n" +
            "# Groove depth t is (d2 - d1) / 2 on every row; that is checked automatically.\r\n" +
            "# d1 is the bore the ring sits in, d2 the groove diameter. All dimensions in mm.\r\n" +
            "#\r\n" +
            "Bore d1;Ring thickness s;Groove dia d2;Groove width m;Groove depth t\r\n" +
            "8;0.8;8.4;0.9;0.2\r\n10;1;10.8;1.1;0.4\r\n12;1;12.9;1.1;0.45\r\n14;1;15.1;1.1;0.55\r\n" +
            "15;1;16.2;1.1;0.6\r\n16;1;17.3;1.1;0.65\r\n17;1;18.3;1.1;0.65\r\n18;1;19.5;1.1;0.75\r\n" +
            "19;1;20.5;1.1;0.75\r\n20;1;21.5;1.1;0.75\r\n22;1;23.5;1.1;0.75\r\n24;1.2;25.9;1.3;0.95\r\n" +
            "25;1.2;26.9;1.3;0.95\r\n28;1.2;30.1;1.3;1.05\r\n30;1.2;32.1;1.3;1.05\r\n32;1.2;34.4;1.3;1.2\r\n" +
            "35;1.5;37.8;1.6;1.4\r\n37;1.5;39.8;1.6;1.4\r\n40;1.75;43.5;1.85;1.75\r\n42;1.75;45.5;1.85;1.75\r\n" +
            "47;1.75;50.5;1.85;1.75\r\n50;2;54.2;2.15;2.1\r\n52;2;56.2;2.15;2.1\r\n55;2;59.2;2.15;2.1\r\n" +
            "62;2;66.2;2.15;2.1\r\n72;2.5;77.2;2.65;2.6\r\n80;2.5;85.5;2.65;2.75\r\n";

        /// <summary>
        /// Two height columns let one file serve both standards. For M10 the ISO height is 8.4 and
        /// the DIN height 8, with a single a/f of 16 taken from ISO.
        /// </summary>
        const string Nuts =
            "#!title: Hex nuts\r\n" +
            "#!standard: ISO 4032 / DIN 934\r\n" +
            "#\r\n" +
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n" +
            "# ACROSS-FLATS AND HEIGHT DIFFER BETWEEN STANDARDS: ISO 4032 is listed for the width s and\r\n" +
            "# for m; DIN 934 nuts are thinner, so its height is a column of its own. Where DIN 934\r\n" +
            "# stock has a wider s (M10=17, M12=19, M14=22), measure it. All dimensions in mm.\r\n" +
            "#\r\n" +
            "Thread;Height m (ISO 4032);Height m (DIN 934);Hex a/f s (ISO)\r\n" +
            "M3;2.4;2.4;5.5\r\nM4;3.2;3.2;7\r\nM5;4.7;4;8\r\nM6;5.2;5;10\r\nM8;6.8;6.5;13\r\n" +
            "M10;8.4;8;16\r\nM12;10.8;10;18\r\nM14;12.8;11;21\r\nM16;14.8;13;24\r\nM20;18.0;16;30\r\n" +
            "M24;21.5;19;36\r\nM30;25.6;24;46\r\nM36;31.0;29;55\r\n";

        /// <summary>
        /// The hole d1 is a little over the thread size so the bolt passes. For M8 this gives d1
        /// 8.4, outside 16 and thickness 1.6.
        /// </summary>
        const string Washers =
            "#!title: Plain washers\r\n" +
            "#!standard: ISO 7089 / DIN 125-A\r\n" +
            "#\r\n" +
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n" +
            "# Normal series, form A. d1 is the hole, d2 the outside, h the thickness. All dimensions in mm.\r\n" +
            "#\r\n" +
            "Size;Inner dia d1;Outer dia d2;Thickness h\r\n" +
            "M3;3.2;7;0.5\r\nM4;4.3;9;0.8\r\nM5;5.3;10;1.0\r\nM6;6.4;12;1.6\r\nM8;8.4;16;1.6\r\n" +
            "M10;10.5;20;2.0\r\nM12;13.0;24;2.5\r\nM14;15.0;28;2.5\r\nM16;17.0;30;3.0\r\nM20;21.0;37;3.0\r\n" +
            "M24;25.0;44;4.0\r\nM30;31.0;56;4.0\r\nM36;37.0;66;5.0\r\n";

        /// <summary>
        /// Rows run through three series. From code 04 upward the bore is five times the last two
        /// digits, e.g. 6204 gives 20 and 6212 gives 60; codes 00 to 03 map to 10, 12, 15 and 17.
        /// At the same bore the outside and width grow with the series: 6004 is 42 × 12, 6204 is 47
        /// × 14 and 6304 is 52 × 15.
        /// </summary>
        const string Bearings =
            "#!title: Deep groove ball bearings, 60 / 62 / 63 series\r\n" +
            "#!standard: ISO 15\r\n" +
            "#\r\n" +
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n" +
            "# Open or sealed alike: the outside dimensions are the same. d is the bore, D the outside,\r\n" +
            "# B the width. Corner radii are left out. All dimensions in mm.\r\n" +
            "#\r\n" +
            "Bearing;Bore d;Outer D;Width B\r\n" +
            "6000;10;26;8\r\n6001;12;28;8\r\n6002;15;32;9\r\n6003;17;35;10\r\n6004;20;42;12\r\n6005;25;47;12\r\n6006;30;55;13\r\n6007;35;62;14\r\n" +
            "6008;40;68;15\r\n6009;45;75;16\r\n6010;50;80;16\r\n6011;55;90;18\r\n6012;60;95;18\r\n" +
            "6200;10;30;9\r\n6201;12;32;10\r\n6202;15;35;11\r\n6203;17;40;12\r\n6204;20;47;14\r\n6205;25;52;15\r\n6206;30;62;16\r\n6207;35;72;17\r\n" +
            "6208;40;80;18\r\n6209;45;85;19\r\n6210;50;90;20\r\n6211;55;100;21\r\n6212;60;110;22\r\n" +
            "6300;10;35;11\r\n6301;12;37;12\r\n6302;15;42;13\r\n6303;17;47;14\r\n6304;20;52;15\r\n6305;25;62;17\r\n6306;30;72;19\r\n6307;35;80;21\r\n" +
            "6308;40;90;23\r\n6309;45;100;25\r\n6310;50;110;27\r\n6311;55;120;29\r\n6312;60;130;31\r\n";

        /// <summary>
        /// The tolerance columns hold text such as "+15/+6" rather than single numbers, so code
        /// wanting numeric cells must split them. For an 8 mm pin the pin lies between 8.006 and
        /// 8.015 and the H7 hole between 8.000 and 8.015.
        /// </summary>
        const string DowelPins =
            "#!title: Dowel pins, unhardened\r\n" +
            "#!standard: ISO 2338 / DIN 7\r\n" +
            "#\r\n" +
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n" +
            "# Pin tolerance m6 and hole tolerance H7 are upper/lower deviations in micrometres. The end\r\n" +
            "# chamfer c is approximate. All other dimensions in mm.\r\n" +
            "#\r\n" +
            "Pin d;Chamfer c;Pin m6 (um);Hole H7 (um)\r\n" +
            "2;0.35;+8/+2;0/+10\r\n3;0.5;+8/+2;0/+10\r\n4;0.63;+12/+4;0/+12\r\n5;0.8;+12/+4;0/+12\r\n" +
            "6;1.2;+12/+4;0/+12\r\n8;1.6;+15/+6;0/+15\r\n10;2.0;+15/+6;0/+15\r\n12;2.5;+18/+7;0/+18\r\n" +
            "16;3.0;+18/+7;0/+18\r\n20;3.5;+21/+8;0/+21\r\n";

        /// <summary>
        /// Coarse rows come first, then fine-pitch rows named like M10x1.25, with the pitch after
        /// the x. The tap drill is close to nominal diameter minus pitch: M10 coarse gives 10 - 1.5
        /// = 8.5, and M10x1.25 gives 8.75, listed as 8.8.
        /// </summary>
        const string TapDrills =
            "#!title: Tap drill and clearance hole sizes\r\n" +
            "#!standard: ISO 262 / ISO 273\r\n" +
            "#\r\n" +
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n" +
            "# Tap drill is for a cut thread in the coarse or fine pitch listed. The clearance hole is the\r\n" +
            "# 'medium' series of ISO 273. All dimensions in mm.\r\n" +
            "#\r\n" +
            "Thread;Pitch;Tap drill;Clearance hole (medium)\r\n" +
            "M3;0.5;2.5;3.4\r\nM4;0.7;3.3;4.5\r\nM5;0.8;4.2;5.5\r\nM6;1.0;5.0;6.6\r\nM8;1.25;6.8;9.0\r\n" +
            "M10;1.5;8.5;11.0\r\nM12;1.75;10.2;13.5\r\nM14;2.0;12.0;15.5\r\nM16;2.0;14.0;17.5\r\nM20;2.5;17.5;22.0\r\nM24;3.0;21.0;26.0\r\nM30;3.5;26.5;33.0\r\nM36;4.0;32.0;39.0\r\nM8x1;1.0;7.0;9.0\r\nM10x1;1.0;9.0;11.0\r\nM10x1.25;1.25;8.8;11.0\r\nM12x1.25;1.25;10.8;13.5\r\nM12x1.5;1.5;10.5;13.5\r\nM16x1.5;1.5;14.5;17.5\r\nM20x1.5;1.5;18.5;22.0\r\nM24x2;2.0;22.0;26.0\r\n";

        /// <summary>
        /// D is larger than the head dk and t deeper than the head height k, so the head sits below
        /// the surface. For M8, D 15 against dk 13 and t 8.6 against k 8 leaves the head 0.6 below.
        /// The hole column matches the bolt table's clearance holes for the sizes both list.
        /// </summary>
        const string Counterbores =
            "#!title: Socket head screws and counterbores\r\n" +
            "#!standard: ISO 4762 / DIN 912 / DIN 974-1\r\n" +
            "#\r\n" +
            "# SEED DATA - CHECK BEFORE MANUFACTURING. These are the widely published\r\n" +
            "# nominal values; the standard itself was not available when they were\r\n" +
            "# written. Verify against your own copy and correct this file - it is\r\n" +
            "# yours, and BrareTro will never overwrite it.\r\n" +
            "#\r\n" +
            "# dk is the head diameter, k the head height, s the socket key. D and t are the counterbore\r\n" +
            "# for the screw to sit below the surface, d the through hole. All dimensions in mm.\r\n" +
            "#\r\n" +
            "Size;Head dk;Head k;Socket key s;Counterbore D;Depth t;Hole d (medium)\r\n" +
            "M3;5.5;3;2.5;6.5;3.4;3.4\r\nM4;7;4;3;8;4.4;4.5\r\nM5;8.5;5;4;10;5.4;5.5\r\n" +
            "M6;10;6;5;11;6.5;6.6\r\nM8;13;8;6;15;8.6;9.0\r\nM10;16;10;8;18;10.8;11.0\r\n" +
            "M12;18;12;10;20;12.8;13.5\r\nM16;24;16;14;26;17.5;17.5\r\nM20;30;20;17;33;21.5;22.0\r\n" +
            "M24;36;24;19;40;25.5;26.0\r\n";
    }
}
