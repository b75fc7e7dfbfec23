/*
 * Holds the two rows of five settlement levels and loads them from a two-line comma-separated
 * file. It fills gaps with straight lines from the origin or the last known level, and gives the
 * graph its maximum and its point lists. double.MinValue marks a missing level throughout:
 * parseLevels writes it for blank fields, interpolate only replaces it between known values, and
 * MaxLevel skips it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SipUploader.data
{
    //沈下量データ (200, 400, 600, 800, 1000 gal の沈下量 m。値のない所は double.MinValue)
    public class Project
    {
        public double[] LevelK = new double[5];     //海溝型
        public double[] LevelN = new double[5];     //内陸型

        //レベルデータファイルを読む: 1行目が海溝型、2行目が内陸型、各5個のカンマ区切り (空欄は値なし)
        public static Project Load(string path)
        {
            // Lines after the second are ignored.
            var lines = File.ReadAllLines(path);
            if (lines.Length < 2)
            {
                throw new FormatException("海溝型と内陸型の2行が必要です");
            }
            return new Project { LevelK = parseLevels(lines[0]), LevelN = parseLevels(lines[1]) };
        }

        private static double[] parseLevels(string line)
        {
            // Exactly five fields are needed, so "1,2,3,4" or a sixth comma throws. Blank or
            // whitespace-only fields become double.MinValue. Invariant culture reads "0.05" the
            // same under any locale, while a word such as "abc" throws FormatException.
            var fields = line.Split(',');
            if (fields.Length != 5)
            {
                throw new FormatException("1行に5個の値が必要です: " + line);
            }
            return fields.Select(s => string.IsNullOrWhiteSpace(s) ? double.MinValue : double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }

        public double MaxLevel()
        {
            // With every level missing this returns 0, not double.MinValue.
            return LevelK.Concat(LevelN).Where(v => v != double.MinValue).DefaultIfEmpty(0).Max();
        }

        //col 0は海溝型、1は内陸型。0番目は原点
        public List<ff.gm.PointD> GetLevelPos(int col, double galStep)
        {
            // Any col but 0 picks LevelN. The result has six points: the origin, then n * galStep
            // for n = 1 to 5, so galStep 200 gives x 0, 200, ..., 1000; missing levels keep
            // double.MinValue as Y.
            var level = col == 0 ? LevelK : LevelN;
            var pos = new List<ff.gm.PointD> { new ff.gm.PointD(0, 0) };
            for (int n = 1; n <= level.Length; n++)
            {
                pos.Add(new ff.gm.PointD(n * galStep, level[n - 1]));
            }
            return pos;
        }

        //値のある点 (原点を含む) に挟まれた値のない所を線形補間したコピー
        public Project Interpolate()
        {
            return new Project { LevelK = interpolate(LevelK), LevelN = interpolate(LevelN) };
        }

        private static double[] interpolate(double[] level)
        {
            // Works on a clone, so the source arrays are unchanged.
            var ret = (double[])level.Clone();
            int prev = -1;          //-1は原点
            double prevVal = 0;
            for (int i = 0; i < ret.Length; i++)
            {
                if (ret[i] == double.MinValue)
                {
                    continue;
                }
                for (int j = prev + 1; j < i; j++)
                {
                    // Example {0.05, -, 0.21, 0.30, -}: at i = 2 prev is 0, so slot 1 gets 0.05 +
                    // 0.16 * 1 / 2 = 0.13; the last slot has no known value after it and stays
                    // missing. With prev = -1 the origin acts as a known 0, so {-, 0.2, ...} fills
                    // slot 0 with 0.1.
                    ret[j] = prevVal + (ret[i] - prevVal) * (j - prev) / (i - prev);
                }
                prev = i;
                prevVal = ret[i];
            }
            return ret;
        }
    }
}
