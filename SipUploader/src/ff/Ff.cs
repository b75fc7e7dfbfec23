/*
 * Value types for ranges and points, plus a linear map that turns a double range into a float
 * range to place data at pixel positions, and a helper that picks a round axis step.
 */
using System;

namespace ff
{
    namespace gm
    {
        //範囲 (始点から終点へ。終点が始点より小さくてもよい)
        public struct RangeD
        {
            public double Start;
            public double End;

            public RangeD(double start, double end)
            {
                Start = start;
                End = end;
            }
        }

        public struct RangeF
        {
            public float Start;
            public float End;

            public RangeF(float start, float end)
            {
                Start = start;
                End = end;
            }
        }

        //座標
        public struct PointD
        {
            public double X;
            public double Y;

            public PointD(double x, double y)
            {
                X = x;
                Y = y;
            }
        }
    }

    namespace fnc
    {
        //doubleの範囲からfloatの範囲への線形写像
        public class MapLinearDF
        {
            private gm.RangeD m_src;
            private gm.RangeF m_dst;

            /// <summary>
            /// Set must come before Map; the ranges start as all zero.
            /// </summary>
            public void Set(gm.RangeD src, gm.RangeF dst)
            {
                m_src = src;
                m_dst = dst;
            }

            public float Map(double val)
            {
                // Example: src 0 to 0.5 and dst 266 to 26 map 0.25 to 266 + 0.25 * -240 / 0.5 =
                // 146; a reversed dst turns larger values into smaller pixel Y.
                return (float)(m_dst.Start + (val - m_src.Start) * (m_dst.End - m_dst.Start) / (m_src.End - m_src.Start));
            }
        }
    }

    public static class ValueD
    {
        //0からmaxをおよそcount分割する切りのよい間隔 (10のべき乗の1, 2, 5倍)
        public static double DecSplitWidth(double max, int count)
        {
            // Needs a positive max and count. Example: max 0.682 with count 7 gives raw 0.0974 and
            // pow 0.01; 1, 2 and 5 times 0.01 all fall short, so the result is 0.1.
            double raw = max / count;
            double pow = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            foreach (var mul in new[] { 1, 2, 5 })
            {
                if (mul * pow >= raw)
                {
                    return mul * pow;
                }
            }
            return 10 * pow;
        }
    }
}
