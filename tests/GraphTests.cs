/*
 * Checks Project loading, gap filling and MaxLevel, the ValueD step and MapLinearDF. It also draws
 * a loaded file with DrawGraph into a 400 by 300 bitmap and tests pixel colours at mapped points.
 * Level text is written to temp files because Load takes a path.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using SipUploader;
using SipUploader.data;
using Xunit;

// Manager's listener port is fixed, and the attach tests change the working folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SipUploader.Tests
{
    public class GraphTests
    {
        /// <summary>
        /// Curve colours DrawGraph is expected to use; pixels are compared by ARGB value, so any
        /// change in those colours breaks the pixel test.
        /// </summary>
        private static readonly Color ColorK = Color.FromArgb(0, 0, 0);
        private static readonly Color ColorN = Color.FromArgb(0x32, 0x32, 0xff);

        private static Project LoadText(string text)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            try
            {
                return Project.Load(path);
            }
            finally
            {
                // Deleted in finally, so a Load that throws, as in FileWithWordIsRejected, still
                // removes the file.
                File.Delete(path);
            }
        }

        /// <summary>
        /// Inclusive scan for an exact colour match, for spots where only a region, not a single
        /// pixel, is known to hold a marker's edge.
        /// </summary>
        private static bool Has(Bitmap bmp, Color color, int x0, int y0, int x1, int y1)
        {
            for (int x = x0; x <= x1; x++)
            {
                for (int y = y0; y <= y1; y++)
                {
                    if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        [Fact]
        public void LoadedFileIsDrawnWithFilledGapsHollow()
        {
            // Rows K = {0.05, -, 0.21, 0.30, -} and N = {0.08, 0.15, -, -, 0.62}; the top level,
            // 0.62, sets the y scale.
            var loaded = LoadText("0.05,,0.21,0.30,\n0.08,0.15,,,0.62\n");
            var shown = loaded.Interpolate();
            using (var bmp = new Bitmap(400, 300))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    new DrawGraph().Draw(g, shown, 400, 300, loaded);
                }
                // 400 by 300: x from 50 (0 gal) to 350 (1000 gal); y from 266 (0 m) to 26 (0.62 * 1.1 m).
                var fx = new ff.fnc.MapLinearDF();
                fx.Set(new ff.gm.RangeD(0, 1000), new ff.gm.RangeF(50, 350));
                var fy = new ff.fnc.MapLinearDF();
                fy.Set(new ff.gm.RangeD(0, 0.62 * 1.1), new ff.gm.RangeF(266, 26));
                // The float from Map is truncated toward zero to a pixel index.
                int X(double gal) => (int)fx.Map(gal);
                int Y(double m) => (int)fy.Map(m);

                Assert.Equal(ColorK.ToArgb(), bmp.GetPixel(X(200), Y(0.05)).ToArgb());
                // 400 gal of 海溝型 is filled in (0.13): white inside, ring in the curve's colour.
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(X(400), Y(0.13)).ToArgb());
                // The band from 5 to 3 pixels above the centre, 5 pixels to either side, holds the
                // top edge of the ring.
                Assert.True(Has(bmp, ColorK, X(400) - 5, Y(0.13) - 5, X(400) + 5, Y(0.13) - 3));
                // 1000 gal of 海溝型 has no level after it: no point and no line.
                Assert.False(Has(bmp, ColorK, X(1000) - 5, 26, X(1000) + 5, 266));
                // 600 gal of 内陸型 is filled in between 0.15 at 400 gal and 0.62 at 1000 gal.
                var n600 = 0.15 + (0.62 - 0.15) / 3;
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(X(600), Y(n600)).ToArgb());
                Assert.True(Has(bmp, ColorN, X(600) - 5, Y(n600) - 5, X(600) + 5, Y(n600) - 3));
                Assert.Equal(ColorN.ToArgb(), bmp.GetPixel(X(1000), Y(0.62)).ToArgb());
            }
        }

        [Fact]
        public void FileWithWordIsRejected()
        {
            // This text still has five fields per row, but "abc" fails double.Parse.
            Assert.Throws<System.FormatException>(() => LoadText("0.05,abc,0.21,0.30,\n0.08,0.15,,,0.62\n"));
        }

        [Fact]
        public void FillingLeavesTrailingGapsAndStartsFromOrigin()
        {
            var prj = new Project
            {
                LevelK = new[] { double.MinValue, 0.2, double.MinValue, double.MinValue, double.MinValue },
                LevelN = Enumerable.Repeat(double.MinValue, 5).ToArray()
            }.Interpolate();
            // Slot 0 is filled from the origin, 0 + 0.2 * 1 / 2 = 0.1, and compared to 10 decimal
            // places.
            Assert.Equal(0.1, prj.LevelK[0], 10);
            Assert.Equal(new[] { double.MinValue, double.MinValue, double.MinValue }, prj.LevelK.Skip(2));
            Assert.All(prj.LevelN, v => Assert.Equal(double.MinValue, v));
        }

        [Fact]
        public void MaxLevelSkipsMissingValues()
        {
            var none = Enumerable.Repeat(double.MinValue, 5).ToArray();
            Assert.Equal(0, new Project { LevelK = none, LevelN = none }.MaxLevel());
            Assert.Equal(0.4, new Project { LevelK = none, LevelN = new[] { 0.1, double.MinValue, 0.4, 0.3, double.MinValue } }.MaxLevel());
        }

        /// <summary>
        /// With count 7, 0.11 gives raw 0.0157 and pow 0.01, and 2 * 0.01 is the first step to
        /// reach it. 6.6 gives raw 0.943 and pow 0.1, and even 5 * 0.1 falls short, so the result
        /// is 10 * 0.1 = 1.
        /// </summary>
        [Theory]
        [InlineData(0.11, 0.02)]
        [InlineData(0.682, 0.1)]
        [InlineData(2.75, 0.5)]
        [InlineData(6.6, 1)]
        public void DecSplitWidthIsRoundStep(double max, double step)
        {
            Assert.Equal(step, ff.ValueD.DecSplitWidth(max, 7), 10);
        }

        [Fact]
        public void MapLinearDFMapsOntoInvertedRange()
        {
            var f = new ff.fnc.MapLinearDF();
            f.Set(new ff.gm.RangeD(0, 0.5), new ff.gm.RangeF(266, 26));
            Assert.Equal(266f, f.Map(0));
            Assert.Equal(26f, f.Map(0.5));
            Assert.Equal(146f, f.Map(0.25));
        }
    }
}
