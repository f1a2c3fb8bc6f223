/*
 * Tests run text-related Grasshopper components and check their outputs: font listing and
 * filtering, saving and reading back a configuration as XML plus PDF, the library log, Cistercian
 * numeral glyphs, sorting of texts and a word game run as a separate process. Save tests set
 * EtoPlatform.DialogPath before solving, and the log test relies on what the library logged during
 * the failing save just before it. Each file-writing test gets its own folder from NewDir, so runs
 * do not share files.
 */
using System;
using System.Diagnostics;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Xml;
using Example;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using Rhino.UI;
using Xunit;

namespace Tests
{
    public class TextJobsTests
    {
        /// <summary>
        /// Makes a new folder under the temp directory, named with a GUID without hyphens, so tests
        /// that write the same file names don't overwrite each other.
        /// </summary>
        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "textjobs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void FontsListEveryInstalledFamily()
        {
            // The expected list keeps the order InstalledFontCollection reports, so the component
            // must match that order as well as the set of names; boxing to object matches the
            // element type Out returns.
            var expected = new InstalledFontCollection().Families.Select(f => (object)f.Name).ToList();
            Assert.Equal(expected, Jobs.Run("Fonts Nautilus").Out(0));
        }

        [Fact]
        public void FontsFilterKeepsEachFontMatchingAnyKeywordOnce()
        {
            // "sans" and "MONO" both match "DejaVu Sans Mono": it is kept once; case is ignored.
            var c = Jobs.Run("Fonts Filter Nautilus", "Filter", "sans;MONO");
            // Output 0 holds every family, and the expected filtered list is recomputed from it in
            // the same order, so output 1 must keep the font order and list a font matched by both
            // keywords just once.
            var all = c.Out(0).Cast<string>().ToList();
            var expected = all.Where(f => f.IndexOf("sans", StringComparison.OrdinalIgnoreCase) >= 0 || f.IndexOf("mono", StringComparison.OrdinalIgnoreCase) >= 0).Cast<object>();
            Assert.Equal(new InstalledFontCollection().Families.Length, all.Count);
            Assert.Equal(expected, c.Out(1));
        }

        [Fact]
        public void SavedConfigurationIsReadBackIntoTheDocument()
        {
            string path = Path.Combine(NewDir(), "conf.xml");
            GH_Component save = Host.Create("SaveConf");
            GH_Document doc = save.OnPingDocument();
            // One control of each type gets a marked nickname, and the slider "Other" below is the
            // unmarked one.
            var radius = new GH_NumberSlider { NickName = "#Radius" };
            radius.Slider.Maximum = 10;
            radius.Slider.Value = 3.5m;
            var flag = new GH_BooleanToggle { NickName = "#Flag", Value = true };
            var note = new GH_Panel { NickName = "#Note", UserText = "hello" };
            var kind = new GH_ValueList { NickName = "#Kind" };
            // Items get values "0", "1" and "2" from the running count; selecting index 2 picks
            // "c", which is what the read-back must restore.
            foreach (string k in new[] { "a", "b", "c" }) kind.ListItems.Add(new GH_ValueListItem(k, kind.ListItems.Count.ToString()));
            kind.SelectItem(2);
            var other = new GH_NumberSlider { NickName = "Other" };
            foreach (IGH_DocumentObject o in new IGH_DocumentObject[] { radius, flag, note, kind, other }) doc.AddObject(o, false);

            // The save dialog is made to return this path; with null, as in the next test, the
            // save behaves as cancelled.
            EtoPlatform.DialogPath = path;
            Host.SetInput(save, "S", "true");
            // Saved where the decimal separator is a comma, read back where it is not.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            // The culture is restored in finally, so a failing save doesn't leave later tests
            // running in French formatting.
            try { Host.Solve(save); } finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            // There is one message for the XML and one for the PDF written beside it under the
            // same name, while output 1 carries the XML path.
            Assert.Equal(new object[] { "XML Saved: " + path, "PDF Saved: " + Path.ChangeExtension(path, ".pdf") }, save.Out(0));
            Assert.Equal(path, save.Out(1)[0]);
            Assert.True(new FileInfo(Path.ChangeExtension(path, ".pdf")).Length > 0);
            // Only the objects whose nickname has the special character are saved.
            var xml = new XmlDocument();
            xml.Load(path);
            Assert.Equal(new[] { "#Radius", "#Flag", "#Note", "#Kind" }.OrderBy(n => n), xml.SelectNodes("/ScriptConf/*").Cast<XmlNode>().Select(n => n.Attributes["name"].Value).OrderBy(n => n));

            // Every saved control is changed before opening, so the asserts below show the values
            // came from the file and were not simply left over.
            radius.Slider.Value = 1;
            flag.Value = false;
            note.UserText = "changed";
            kind.SelectItem(0);
            GH_Component open = Host.Create("OpenConf");
            doc.AddObject(open, false);
            Host.SetInput(open, "O", "true");
            Host.Solve(open);
            Assert.Empty(open.Out(0));
            Assert.Equal(path, open.Out(1)[0]);
            Assert.Equal(3.5m, radius.Slider.Value);
            Assert.True(flag.Value);
            Assert.Equal("hello", note.UserText);
            Assert.Equal("c", kind.FirstSelectedItem.Name);

            // On another document no saved object is found: each is reported.
            var elsewhere = Jobs.Run("OpenConf", "O", "true");
            // Four messages, one for each marked object that was saved.
            Assert.Equal(4, elsewhere.Out(0).Count);
            Assert.Contains("Input for Component  named #Radius with value =3.5 not set", elsewhere.Out(0));
        }

        [Fact]
        public void SaveConfigurationAutoNamesNextToTheDefinitionOrWritesNothingWhenCancelled()
        {
            string dir = NewDir();
            // A null dialog result means cancel: output 0 is empty and output 1 is an empty
            // string.
            EtoPlatform.DialogPath = null;
            var cancelled = Jobs.Run("SaveConf", "S", "true");
            Assert.Empty(cancelled.Out(0));
            Assert.Equal("", cancelled.Out(1)[0]);

            GH_Component save = Host.Create("SaveConf");
            // Auto-naming uses the document's file path, so the XML lands in the definition's
            // folder, named as an eight-digit and a six-digit group followed by the ConfigCode.
            save.OnPingDocument().FilePath = Path.Combine(dir, "def.gh");
            Host.SetInput(save, "S", "true");
            Host.SetInput(save, "Auto", "true");
            Host.SetInput(save, "ConfigCode", "Mine");
            Host.Solve(save);
            string xml = (string)save.Out(1)[0];
            Assert.Matches(@"^\d{8}_\d{6}_Mine\.xml$", Path.GetFileName(xml));
            Assert.Equal(dir, Path.GetDirectoryName(xml));
            Assert.True(File.Exists(xml) && File.Exists(Path.ChangeExtension(xml, ".pdf")));
            Assert.Equal("XML Auto Saved: " + xml, save.Out(0)[0]);
        }

        [Fact]
        public void LogShowsWhatTheLibraryLoggedUntilCleared()
        {
            // The PDF can't be written where a folder has its name: the XML stays, the library logs the failure.
            string dir = NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "conf.pdf"));
            EtoPlatform.DialogPath = Path.Combine(dir, "conf.xml");
            var save = Jobs.Run("SaveConf", "S", "true");
            // Only the XML message appears, yet output 2 still carries the PDF path that could not
            // be written.
            Assert.Equal(new object[] { "XML Saved: " + EtoPlatform.DialogPath }, save.Out(0));
            Assert.Equal(Path.Combine(dir, "conf.pdf"), save.Out(2)[0]);

            // With Clear set to false the logged lines are read; the checked prefix is matched
            // exactly as the library writes it.
            var log = Jobs.Run("NautilusLog", "Clear", "false");
            Assert.Contains(log.Out(0), l => ((string)l).StartsWith("ScriptINputs:writepdf Error writing PDF file"));
            Assert.Empty(Jobs.Run("NautilusLog").Out(0));
        }

        [Theory]
        [InlineData(1, 1, 1)]
        [InlineData(10, -1, 1)]
        [InlineData(100, 1, -1)]
        [InlineData(1000, -1, -1)]
        public void CistercianPutsEachDigitInItsQuarter(int number, int side, int end)
        {
            // Height 2, the glyph's box centred on the origin: a one is a stroke of a third of the height
            // from the stem's end, right of it for units and hundreds, left for tens and thousands.
            var c = Jobs.Run("Cistercian", "Integer", number.ToString(), "Height", "2", "Underline", "false");
            var curves = c.Out(0).Cast<Curve>().ToList();
            Assert.Equal(4, curves.Count);
            // The first three curves form the stem, each starting on the vertical x = -side/3,
            // with lengths adding up to the height of 2; for 10, side -1 puts the stem at x = 1/3,
            // so the stroke at the top, y = 1, runs left to -1/3.
            Assert.All(curves.Take(3), s => Assert.Equal(-side / 3.0, s.PointAtStart.X, 9));
            Assert.Equal(2, curves.Take(3).Sum(s => s.PointAtStart.DistanceTo(s.PointAtEnd)), 9);
            // Ordering the endpoints by X*side puts the stem end first, whichever way the stroke
            // was drawn.
            var stroke = new[] { curves[3].PointAtStart, curves[3].PointAtEnd }.OrderBy(p => p.X * side).ToArray();
            Assert.True(stroke[0].DistanceTo(new Point3d(-side / 3.0, end, 0)) < 1e-9);
            Assert.True(stroke[1].DistanceTo(new Point3d(side / 3.0, end, 0)) < 1e-9);
        }

        [Fact]
        public void CistercianUnderlinesAndThickensIntoOutlines()
        {
            // The underline lies a tenth of the height below the stem, two thirds of the height long.
            var lines = Jobs.Run("Cistercian", "Integer", "9999", "Underline", "true").Out(0).Cast<Curve>().ToList();
            // 9999 puts a nine in all four quarters; the first of the 16 curves is the underline.
            Assert.Equal(16, lines.Count);
            Assert.True(lines[0].PointAtStart.DistanceTo(new Point3d(-1 / 3.0, -0.55, 0)) < 1e-9 && lines[0].PointAtEnd.DistanceTo(new Point3d(1 / 3.0, -0.55, 0)) < 1e-9);
            // Thickened, the connected strokes of a one (height 1, stem at -1/6) give one closed outline,
            // half the thickness out on each side and round at the ends.
            var thick = Jobs.Run("Cistercian", "Integer", "1", "Underline", "false", "Thickness", "0.1").Out(0).Cast<Curve>().ToList();
            Assert.Single(thick);
            Assert.True(thick[0].IsClosed);
            BoundingBox box = thick[0].GetBoundingBox(true);
            Assert.Equal(-1 / 6.0 - 0.05, box.Min.X, 2);
            Assert.Equal(1 / 6.0 + 0.05, box.Max.X, 2);
            // 1.1 is the stem's height of 1 plus half the thickness, 0.05, beyond each rounded
            // end.
            Assert.Equal(1.1, box.Diagonal.Y, 2);
        }

        [Theory]
        [InlineData("B_2;A_10;A_9;B;A_x", "_", "A_9;A_10;A_x;B;B_2", "2;1;4;3;0")]
        [InlineData("P-3;P-12;P-1", "-", "P-1;P-3;P-12", "2;0;1")]
        public void TextsSortByPrefixThenByTheNumberAfterTheLastSeparator(string texts, string separator, string sorted, string indexes)
        {
            // In the first case A_9 comes before A_10 because the numbers compare as numbers, A_x
            // without a number follows them, and B without a separator precedes B_2; output 1
            // gives each sorted text's original index, so A_9 maps to 2.
            var c = Jobs.Run("SortTextInt", "Texts", texts, "Separator", separator);
            Assert.Equal(sorted.Split(';'), c.Out(0).Cast<string>());
            Assert.Equal(indexes.Split(';').Select(int.Parse), c.Out(1).Cast<int>());
        }

        [Fact]
        public void WordGameRunsAsItsOwnStart()
        {
            // As the README starts it: Mono's C# shell calls its Main.
            string lib = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ELDEREX.dll");
            // Mono's csharp shell loads the library with -r and evaluates the Main call given by
            // -e, with standard output redirected so the test can read it.
            var run = Process.Start(new ProcessStartInfo("csharp", "-r:" + lib + " -e 'ELDEREX.Text.Program.Main();'") { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading to the end before WaitForExit keeps a full output pipe from blocking the
            // child; empty entries are dropped, so blank lines don't count.
            string[] lines = run.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            run.WaitForExit();
            // Rack C, blank, T: CAT (C 3 + T 1, the blank as A) and AT; S,A at (7,7),(7,8) on the board.
            Assert.Equal(new[] {
                "--- Words printable from Rack [C, ?, T] ---", "CAT (Base Score: 4)", "AT (Base Score: 1)",
                "--- Valid Board Placements ---",
                "Word: CATS at (4,7) Direction: Vertical", "Word: CAST at (5,7) Direction: Vertical",
                "Word: CAT at (6,8) Direction: Vertical", "Word: CATS at (6,8) Direction: Vertical",
                "Word: SAT at (7,7) Direction: Horizontal", "Word: SAT at (7,7) Direction: Vertical",
                "Word: AT at (7,8) Direction: Vertical" }, lines);
        }
    }
}
