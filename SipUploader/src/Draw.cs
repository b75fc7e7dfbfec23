/*
 * Draws two pictures onto a Graphics supplied by the caller. The first is a small two-cell table
 * that marks whether each of two waveform attachments is absent, failed to copy, or is attached.
 * The second is a line chart of two series from a project, with settlement (m) on the y axis
 * against acceleration (gal) on the x axis. Each class stores the Graphics from its public Draw in
 * a field that its private helpers draw with. DrawGraph builds its data-to-pixel mappings first,
 * then paints the background, grid and labels, frame and series in that order, so later layers
 * cover earlier ones.
 */
using System;

namespace SipUploader
{
    //ファイル添付アイコンを描画する
    public class DrawFile
    {
        /// <summary>
        /// Fixed table layout: the whole table is 72 + 2*100 = 272 px wide and 2*20 = 40 px tall,
        /// with the top row for the title and the bottom row for the two status cells.
        /// </summary>
        private const float ROWHEADER_W = 72f;  //行ヘッダ幅
        private const float CELL_W = 100f;      //セル幅
        private const float CELL_H = 20f;       //セル高さ

        /// <summary>
        /// Only valid after Draw has assigned it; drawFrame draws through it.
        /// </summary>
        private System.Drawing.Graphics m_grp;

        System.Drawing.Color m_colHeader = System.Drawing.Color.FromArgb(0xff, 0xe6, 0xff, 0xe6);
        System.Drawing.Color m_colCell = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff, 0xe6);

        //結果区分
        public enum EattachFile
        {
            None,       //なし
            /// <summary>
            /// Shown as a red hollow circle, so a failed copy stands out from the black symbols.
            /// </summary>
            Copy,       //コピーエラー
            Attached    //添付済み
        }

        public DrawFile() { }

        /// <summary>
        /// flgK is drawn in the left cell and flgN in the right cell of the bottom row.
        /// </summary>
        public void Draw(System.Drawing.Graphics grp, EattachFile flgK, EattachFile flgN)
        {
            m_grp = grp;

            drawFrame(flgK, flgN);
        }

        //初期状態枠線描画
        private void drawFrame(EattachFile flgK, EattachFile flgN)
        {
            //ヘッダー
            var colHeader = new System.Drawing.SolidBrush(m_colHeader);
            // Paints the entire table in the header colour first; the next fill repaints only the
            // two bottom-right cells (x 72..272, y 20..40), which leaves the row header and title
            // row in header colour.
            m_grp.FillRectangle(colHeader, 0f, 0, ROWHEADER_W + (CELL_W * 2), CELL_H * 2);
            colHeader.Dispose();

            //セル
            var colCell = new System.Drawing.SolidBrush(m_colCell);
            m_grp.FillRectangle(colCell, ROWHEADER_W, CELL_H, CELL_W * 2, CELL_H);
            colCell.Dispose();

            float left = ROWHEADER_W;
            // Vertical rules fall at x = 72, 172 and 272. The middle one spans only the bottom
            // row, so the title row reads as one cell across both columns.
            m_grp.DrawLine(System.Drawing.Pens.Gray, left, 0, left, CELL_H * 2);
            left += CELL_W;
            m_grp.DrawLine(System.Drawing.Pens.LightGray, left, CELL_H, left, CELL_H * 2);
            left += CELL_W;
            m_grp.DrawLine(System.Drawing.Pens.Black, left, 0, left, CELL_H * 2);

            m_grp.DrawLine(System.Drawing.Pens.Gray, 0, CELL_H, ROWHEADER_W + (CELL_W * 2), CELL_H);

            m_grp.DrawRectangle(System.Drawing.Pens.Black, 0, 0, ROWHEADER_W + CELL_W * 2, CELL_H * 2);

            //タイトル文字列
            System.Drawing.Font f = new System.Drawing.Font("MS UI Gothic", 10);
            // The title starts at x = 142 (72 + 70), inside the merged top row; the row label goes
            // into the header column of the bottom row.
            m_grp.DrawString("添付有無", f, System.Drawing.Brushes.Black, ROWHEADER_W + 70, 4);
            m_grp.DrawString("波形ファイル", f, System.Drawing.Brushes.Black, 2, 24);

            System.Drawing.Brush brush;
            string snap;
            // Any value outside the three enum members, for example an int cast to the enum, falls
            // to a green question mark instead of failing.
            switch (flgK)
            {
                case EattachFile.None:
                    snap = "－";
                    brush = System.Drawing.Brushes.Black;
                    break;
                case EattachFile.Copy:
                    snap = "○";
                    brush = System.Drawing.Brushes.Red;
                    break;
                case EattachFile.Attached:
                    snap = "●";
                    brush = System.Drawing.Brushes.Black;
                    break;
                default:
                    snap = "？";
                    brush = System.Drawing.Brushes.Green;
                    break;
            }
            // x = 72 + 50 - 6 = 116, which roughly centres a single glyph in the left cell.
            m_grp.DrawString(snap, f, brush, ROWHEADER_W + CELL_W / 2 - 6, 24);

            switch (flgN)
            {
                case EattachFile.None:
                    snap = "－";
                    brush = System.Drawing.Brushes.Black;
                    break;
                case EattachFile.Copy:
                    snap = "○";
                    brush = System.Drawing.Brushes.Red;
                    break;
                case EattachFile.Attached:
                    snap = "●";
                    brush = System.Drawing.Brushes.Black;
                    break;
                default:
                    snap = "？";
                    brush = System.Drawing.Brushes.Green;
                    break;
            }
            // x = 72 + 100 + 50 - 6 = 216, the same offset applied to the right cell.
            m_grp.DrawString(snap, f, brush, ROWHEADER_W + CELL_W + CELL_W / 2 - 6, 24);
            f.Dispose();
        }
    }

    //グラフを描画する
    public class DrawGraph
    {
        /// <summary>
        /// The series to plot; m_source may be null, and then no point is treated as interpolated.
        /// </summary>
        private data.Project m_project;         //波形編集中データ
        private data.Project m_source;         //比較用の元データ

        private System.Drawing.Graphics m_grp;

        /// <summary>
        /// Linear maps from data values to pixels, rebuilt on every Draw call before any helper
        /// uses them.
        /// </summary>
        private ff.fnc.MapLinearDF m_fncX = new ff.fnc.MapLinearDF();
        private ff.fnc.MapLinearDF m_fncY = new ff.fnc.MapLinearDF();


        private System.Drawing.Color m_colorK = System.Drawing.Color.FromArgb(0xff, 0x00, 0x00, 0x00);
        private System.Drawing.Color m_colorN = System.Drawing.Color.FromArgb(0xff, 0x32, 0x32, 0xff);
        /// <summary>
        /// Paler variants for segments and markers that involve interpolated points.
        /// </summary>
        private System.Drawing.Color m_colorKinter = System.Drawing.Color.FromArgb(0xff, 0xd2, 0xd2, 0xdc);
        private System.Drawing.Color m_colorNinter = System.Drawing.Color.FromArgb(0xff, 0xd2, 0xd2, 0xff);

        public DrawGraph() { }

        public void Draw(System.Drawing.Graphics grp, data.Project prj, int width, int height, data.Project src)
        {
            m_grp = grp;
            m_project = prj;
            m_source = src;

            // The y axis tops out at 110% of the largest level, with a floor of 0.1 so the axis
            // never collapses. For example, 0.5 becomes 0.55, while 0.05 becomes 0.055 and is then
            // raised to 0.1.
            double maxLevelM = m_project.MaxLevel() * 1.1;
            if (maxLevelM < 0.1) {
                maxLevelM = 0.1;
            }
            // The plot area takes 75% of the width and 80% of the height and is centred. A width
            // of 400 gives w = 300, left = 50, and an x range of 50..350.
            int w = (int)(width * 0.75);
            int left = (width - w) / 2;
            int h = (int)(height * 0.8);
            int top = (height - h) / 2;

            //座標変換関数を作る
            m_fncX.Set(new ff.gm.RangeD(0, 1000), new ff.gm.RangeF(left, width - left));
            // The y range is inverted because pixel y grows downward, and both ends sit 4 px
            // higher. With height 300, top = 30, so level 0 maps to 266 and the maximum maps to
            // 26.
            m_fncY.Set(new ff.gm.RangeD(0, maxLevelM), new ff.gm.RangeF(height - top - 4, top - 4));

            m_grp.FillRectangle(System.Drawing.Brushes.White, 0, 0, width - 1, height - 1);
            // The x axis is fixed at 0..1000 gal with a 200 gal step, regardless of the data.
            drawScale(1000, maxLevelM, 200);
            drawFrame(1000, maxLevelM);
            drawLevel(200);
        }

        private void drawFrame(double maxgal, double maxlvl)
        {
            float left = m_fncX.Map(0);     //左端
            float right = m_fncX.Map(maxgal);     //右端
            float top = m_fncY.Map(maxlvl);  //上端
            float bottom = m_fncY.Map(0);  //下端

            // Math.Abs keeps the width and height positive whichever way the mapped ranges run.
            float width = Math.Abs(right - left);
            float height = Math.Abs(bottom - top);
            System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(0xa0, 0xe6, 0xff));
            m_grp.DrawRectangle(pen, left, top, width, height);
            pen.Dispose();
        }

        private void drawScale(double maxgal, double maxlvl, double galStep)
        {
            System.Drawing.Font f = new System.Drawing.Font("MS UI Gothic", 9);
            System.Drawing.Font f2 = new System.Drawing.Font("MS UI Gothic", 8);
            System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(0xde, 0xf2, 0xff));
            
            // Interior grid lines only (200, 400, 600, 800); the lines at 0 and 1000 would
            // coincide with the frame edges.
            for (double val = galStep; val < maxgal; val += galStep) {
                m_grp.DrawLine(pen, m_fncX.Map(val), m_fncY.Map(0), m_fncX.Map(val), m_fncY.Map(maxlvl));
            }

            int x = 0;
            int y = 0;
            System.Drawing.StringFormat stf = new System.Drawing.StringFormat();
            // Labels 0..1000 inclusive, each centred in a 60 px box starting 4 px below the x
            // axis.
            for (double val = 0; val <= maxgal; val += galStep) {
                x = (int)m_fncX.Map(val);
                y = (int)m_fncY.Map(0) + 4;
                stf.Alignment = System.Drawing.StringAlignment.Center;
                m_grp.DrawString(val.ToString(), f, System.Drawing.Brushes.Black, new System.Drawing.Rectangle(x - 30, y, 60, 20), stf);
            }
            // x and y still hold the position of the last label (1000), so the axis title sits
            // under the right end of the axis.
            m_grp.DrawString("加速度(gal)", f2, System.Drawing.Brushes.Black, x - 18, y + 14);

            // One step, derived from maxlvl and 7, drives both the horizontal grid lines and the y
            // labels, so labels line up with the grid.
            double lvlStep = ff.ValueD.DecSplitWidth(maxlvl, 7);    //適当に目盛間隔
            double v2 = lvlStep;
            while (v2 < maxlvl) {
                m_grp.DrawLine(pen, m_fncX.Map(0), m_fncY.Map(v2), m_fncX.Map(maxgal), m_fncY.Map(v2));
                v2 += lvlStep;
            }
            double lvl = 0;
            // Because maxlvl is at least 0.1, the label at 0 is always drawn. Labels are
            // right-aligned in a 52 px box just left of the y axis and vertically centred on their
            // grid line.
            while (lvl <= maxlvl) {
                x = (int)m_fncX.Map(0);
                y = (int)m_fncY.Map(lvl);
                stf.Alignment = System.Drawing.StringAlignment.Far;
                stf.LineAlignment = System.Drawing.StringAlignment.Center;
                m_grp.DrawString(lvl.ToString(), f, System.Drawing.Brushes.Black, new System.Drawing.Rectangle(x - 52, y - 10, 52, 24), stf);
                lvl += lvlStep;
            }
            stf.Alignment = System.Drawing.StringAlignment.Center;
            stf.LineAlignment = System.Drawing.StringAlignment.Near;
            // x still holds the mapped x of 0 from the loop above, so the y-axis title is centred
            // over the axis and placed 20 px above its top.
            m_grp.DrawString("沈下量(m)", f2, System.Drawing.Brushes.Black, new System.Drawing.Rectangle(x - 50, (int)m_fncY.Map(maxlvl) - 20, 100, 20), stf);
            pen.Dispose();
            f.Dispose();
            f2.Dispose();
            stf.Dispose();
        }

        //グラフ本体描画 galStepは横軸刻みgal
        private void drawLevel(double galStep)
        {
            using (System.Drawing.Font f2 = new System.Drawing.Font("MS UI Gothic", 8)) {
                using (System.Drawing.SolidBrush colK = new System.Drawing.SolidBrush(m_colorK)) {
                    using (System.Drawing.SolidBrush colN = new System.Drawing.SolidBrush(m_colorN)) {
                        using (System.Drawing.Pen penK = new System.Drawing.Pen(m_colorK)) {
                            using (System.Drawing.Pen penN = new System.Drawing.Pen(m_colorN)) {
                                using (System.Drawing.Pen penKInter = new System.Drawing.Pen(m_colorKinter)) {        //補間用
                                    using (System.Drawing.Pen penNInter = new System.Drawing.Pen(m_colorNinter)) {        //補間用

                                        // Two series: i = 0 uses the K colours and is labelled 海溝型
                                        // (trench-type), and i = 1 uses the N colours and is
                                        // labelled 内陸型 (inland-type).
                                        for (int i = 0; i <= 1; i++) {
                                            float X = 0, Y = 0;
                                            var data = m_project.GetLevelPos(i, galStep);
                                            // The polyline starts at the pixel for (0, 0), and the
                                            // loop starts at index 1. The first segment therefore
                                            // runs from the origin to data[1], and data[0] appears
                                            // only as a marker.
                                            float x0 = m_fncX.Map(0);
                                            float y0 = m_fncY.Map(0);
                                            bool isPrevInterpolation = false;
                                            bool isNowInterpolation = false;
                                            for (int ii = 1; ii < data.Count; ii++) {
                                                var val = data[ii];
                                                X = m_fncX.Map(val.X);
                                                isNowInterpolation = isInterpolationData(i, ii);
                                                // A Y of double.MinValue marks a missing point. No
                                                // segment is drawn into it, and setting y0 to
                                                // float.MinValue suppresses the segment out of it as
                                                // well. Values a, missing, c give a gap on both
                                                // sides of the missing point, and the line resumes
                                                // after c.
                                                if (val.Y != double.MinValue) {
                                                    Y = m_fncY.Map(val.Y);
                                                    if (y0 != float.MinValue) {

                                                        System.Drawing.Pen pen;
                                                        if (i == 0) {
                                                            // A segment is pale if either of its endpoints is
                                                            // interpolated.
                                                            pen = isNowInterpolation || isPrevInterpolation ? penKInter : penK;
                                                        } else {
                                                            pen = isNowInterpolation || isPrevInterpolation ? penNInter : penN;
                                                        }
                                                        m_grp.DrawLine(pen, x0, y0, X, Y);

                                                    }
                                                    x0 = X;
                                                    y0 = Y;
                                                } else {
                                                    x0 = X;
                                                    y0 = float.MinValue;
                                                }
                                                isPrevInterpolation = isNowInterpolation;
                                            }

                                            // Makes sure the outline pens used for hollow markers
                                            // below draw solid.
                                            penK.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                                            penN.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                                            // Markers are 8 px circles centred on each valid
                                            // point, including index 0. Interpolated points get a
                                            // white fill with a coloured outline, and the others
                                            // are filled solid.
                                            for (int ii = 0; ii < data.Count; ii++) {
                                                var val = data[ii];
                                                if(val.Y != double.MinValue) {
                                                    X = m_fncX.Map(val.X);
                                                    Y = m_fncY.Map(val.Y);
                                                    if (!isInterpolationData(i, ii)) {
                                                        m_grp.FillEllipse(i == 0 ? colK : colN, X - 4, Y - 4, 8, 8);
                                                    }else {
                                                        m_grp.FillEllipse(System.Drawing.Brushes.White, X - 4, Y - 4, 8, 8);
                                                        m_grp.DrawEllipse(i == 0 ? penK : penN, X - 4, Y - 4, 8, 8);
                                                    }
                                                }
                                            }
                                            // X and Y hold the position last set in the marker
                                            // loop, so the series name appears 4 px right of and 4
                                            // px above that point.
                                            m_grp.DrawString(i == 0 ? "海溝型" : "内陸型", f2, i == 0 ? colK : colN, X + 4, Y - 4);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        //補間データか！
        private bool isInterpolationData(int col, int index)
        {
            // Point indices run one ahead of the source arrays: point ii is checked against source
            // index ii - 1, so ii = 3 reads LevelK[2]. Index 0 has no source entry and is never
            // interpolated.
            if (index == 0) {
                return false;
            }
            if(m_source == null) {
                return false;
            }
            if(col == 0) {
                // A point counts as interpolated when its value is missing in the source project
                // (double.MinValue), because the edited project then holds a value the source
                // lacked.
                return m_source.LevelK[index - 1] == double.MinValue;
            } else {
                return m_source.LevelN[index - 1] == double.MinValue;
            }
        }
    }
}
