/*
 * Runs the whole stitching job, and separately the cache copy, on fake cached tiles. Each tile is
 * a flat 256-pixel JPEG whose colour follows from its x and y, and whose name follows the cache's
 * lyrs/x/y/z pattern, so the tests can tell which tile lands where. The job test navigates to
 * step2 and step3 and waits for the marker in daoglemap to vanish. It then checks the GeoTIFFs by
 * running gdalinfo and gdallocationinfo as child processes. The copy test calls
 * CopyPicFileFromIeCache directly.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CalleRex.Tests
{
    public class StitchTests : Harness
    {
        private static Color TileColor(int x, int y)
        {
            // x=2, y=1 gives (100, 60, 100). Channels wrap modulo 256, so x=6 gives 260 % 256 = 4.
            return Color.FromArgb((40 * x + 20) % 256, (40 * y + 20) % 256, 100);
        }

        // A tile as the browser caches it, in the colour that tells it apart.
        private static void CacheTile(string dir, string layer, int x, int y, int z)
        {
            Directory.CreateDirectory(dir);
            using (Bitmap tile = new Bitmap(256, 256))
            {
                using (Graphics g = Graphics.FromImage(tile))
                {
                    g.Clear(TileColor(x, y));
                }
                // For example, lyrs=s&x=1&y=0&z=3&s=Ga[1].jpg.
                tile.Save(Path.Combine(dir, "lyrs=" + layer + "&x=" + x + "&y=" + y + "&z=" + z + "&s=Ga[1].jpg"), ImageFormat.Jpeg);
            }
        }

        private static string Run(string program, string args)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, args);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process p = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full pipe from stalling the child.
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        private static double[] Numbers(string text, string label)
        {
            // A label that is not found leaves the groups empty, and double.Parse then throws.
            Match m = Regex.Match(text, Regex.Escape(label) + @" = \(([-0-9.e+]+),([-0-9.e+]+)\)");
            return new[] { double.Parse(m.Groups[1].Value), double.Parse(m.Groups[2].Value) };
        }

        [Fact]
        public void Step3CopiesCachedTilesAndStitchesGeoTiffs()
        {
            // Selection at zoom 3: pixels 300..1000 by 200..700, tiles 1..3 by 0..2.
            string cache = Path.Combine(this.Work, "cache", "sub");
            for (int x = 1; x <= 3; x++)
            {
                for (int y = 0; y <= 2; y++)
                {
                    if (x != 3 || y != 2)
                    {
                        CacheTile(cache, "s", x, y, 3);
                    }
                }
            }
            // Tile 3_2 exists only at zoom 13 and in layer m, neither of which the job should
            // take, so its area must stay empty.
            CacheTile(cache, "s", 3, 2, 13);
            CacheTile(cache, "m", 3, 2, 3);
            // First run: the temp folder daoglemap is not there yet.
            string temp = this.Work + @"\daoglemap";
            string output = Directory.CreateDirectory(Path.Combine(this.Work, "out")).FullName;
            // boxX 300 splits the 700-pixel-wide selection into files 300, 300 and 100 wide. boxY
            // 10000 keeps all 500 rows in one file.
            WriteSettings("no", temp, 1, 300, 10000, Path.Combine(this.Work, "cache"));
            mainFrm frm = this.StartProgram();

            AnswerFolderDialog(output);
            Navigate(frm, Step2);
            // Settings saved while the job runs apply to the next job, not to this one.
            WriteSettings("no", this.Work + @"\other", 1, 10000, 10000, Path.Combine(this.Work, "cache"));
            Navigate(frm, "about:step3.html");

            string marker = Path.Combine(this.Work, "daoglemap", "iecachedaogle.txt");
            // Polls up to 600 times at 100 ms, about a minute, for the job to delete the marker.
            for (int i = 0; i < 600 && File.Exists(marker); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(File.Exists(marker));
            // Gives prBar's 500 ms timer time to notice the marker is gone and close.
            Thread.Sleep(1000);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is prBar);

            // Three columns and one row, named column_row.
            Assert.Equal(new[] { "0_0.tif", "1_0.tif", "2_0.tif" }, Directory.GetFiles(output, "*.tif").Select(Path.GetFileName).OrderBy(n => n));
            // Metres per pixel at zoom 3: the Mercator world width 2 × 20037508.343 spread over 8
            // tiles of 256 pixels, about 19567.88.
            double per = 2 * 20037508.343 / (8 * 256);
            int[] widths = { 300, 300, 100 };
            for (int k = 0; k < 3; k++)
            {
                string info = Run("gdalinfo", Path.Combine(output, k + "_0.tif"));
                Assert.Contains("Size is " + widths[k] + ", 500", info);
                double[] origin = Numbers(info, "Origin");
                // Column k starts at global pixel 300 + 300k. For k=0 that is 300 × 19567.88 −
                // 20037508.343 ≈ −14167144.6.
                Assert.Equal((300 + k * 300) * per - 20037508.343, origin[0], 3);
                // Every file starts at row 200: 20037508.343 − 200 × 19567.88 ≈ 16123932.5.
                Assert.Equal(20037508.343 - 200 * per, origin[1], 3);
                double[] size = Numbers(info, "Pixel Size");
                Assert.Equal(per, size[0], 6);
                // The pixel height is negative because rows run southward.
                Assert.Equal(-per, size[1], 6);
            }

            // Global pixel (650, 300) lies in tile 2_1, at (50, 100) of the second GeoTIFF.
            int[] pixel = Run("gdallocationinfo", "-valonly " + Path.Combine(output, "1_0.tif") + " 50 100").Split('\n').Where(l => l != "").Select(int.Parse).ToArray();
            Color expected = TileColor(2, 1);
            // JPEG compression shifts the colours slightly, hence the ±4 window. A fourth band is
            // expected to read 255.
            Assert.InRange(pixel[0], expected.R - 4, expected.R + 4);
            Assert.InRange(pixel[1], expected.G - 4, expected.G + 4);
            Assert.InRange(pixel[2], expected.B - 4, expected.B + 4);
            Assert.Equal(255, pixel[3]);
            // The missing tile 3_2 stays empty, at global pixel (950, 600).
            Assert.Equal("0\n0\n0\n255\n", Run("gdallocationinfo", "-valonly " + Path.Combine(output, "2_0.tif") + " 50 400"));

            // Copied tiles are named layer_zoom_x_y.jpg, so s_3_3_2.jpg is the one tile of the box
            // absent at zoom 3.
            Assert.Contains("s_3_3_2.jpg", File.ReadAllText(Path.Combine(output, "稻歌拼图日志.txt"), Encoding.GetEncoding("gb2312")));
            Assert.Empty(Directory.GetFiles(output, "*.png"));
            // With YesorNo set to no, the temp folder ends up empty.
            Assert.Empty(Directory.GetFiles(Path.Combine(this.Work, "daoglemap")));
        }

        [Fact]
        public void CacheCopyTakesOnlyTheLayerZoomAndBoxAsked()
        {
            // Box x 5..6, y 5..6 at zoom 1; tile 6_6 is cached only at zoom 12 and in layer m.
            string cache = Path.Combine(this.Work, "cache");
            string temp = Directory.CreateDirectory(Path.Combine(this.Work, "tiles")).FullName;
            // Four of these seven zoom-1 tiles lie just outside the box, at x 4 and 7 or y 4 and
            // 7.
            foreach (int[] t in new[] { new[] { 5, 5 }, new[] { 6, 5 }, new[] { 5, 6 }, new[] { 4, 5 }, new[] { 7, 5 }, new[] { 5, 4 }, new[] { 5, 7 } })
            {
                CacheTile(cache, "s", t[0], t[1], 1);
            }
            CacheTile(cache, "s", 6, 6, 12);
            CacheTile(cache, "m", 6, 6, 1);
            // The scan takes the file system's order: short names go in until one comes before a
            // tile of the box.
            string[] wanted = { "s_1_5_5.jpg", "s_1_5_6.jpg", "s_1_6_5.jpg" };
            // Adds empty files named 0, 1, 2 … until, in the order GetFiles returns, a name
            // shorter than four characters comes before a wanted tile. The loop may add nothing if
            // that already holds.
            for (int n = 0; !new DirectoryInfo(cache).GetFiles().Select(f => f.Name).SkipWhile(f => f.Length >= 4).Any(f => f.StartsWith("lyrs=s") && f.EndsWith("&z=1&s=Ga[1].jpg") && (f.Contains("x=5&y=5") || f.Contains("x=6&y=5") || f.Contains("x=5&y=6"))); n++)
            {
                File.WriteAllText(Path.Combine(cache, n.ToString()), "");
            }
            WriteSettings("no", temp, 2, 10000, 10000, cache);
            mainFrm frm = this.StartProgram();
            // Set by hand, because this test skips the step2 navigation that fills zoom.
            Set(frm, "zoom", 1);

            // The cache path carries its trailing backslash. 1, 5, 5, 2, 2 give zoom 1 and the
            // two-by-two box from tile 5_5 that the wanted list expects.
            frm.CopyPicFileFromIeCache(cache + @"\", 1, 5, 5, 2, 2, temp, "卫星");

            // Tile 6_6 is cached only at the wrong zoom and in the wrong layer, so exactly three
            // files result.
            Assert.Equal(wanted, Directory.GetFiles(temp).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
