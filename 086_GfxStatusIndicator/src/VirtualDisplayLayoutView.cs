/*
 * Draws a preview of a monitor layout, where each virtual display's LayoutRect is a rectangle in
 * fractions of the control (0 to 1) that denormalize scales to pixels at paint time. LoadLayout
 * stores the displays and the index of the one to highlight, and OnPaint passes the work to
 * drawLayout. drawLayout fills the highlighted display, then gathers every inner rectangle edge
 * into groups by orientation and position through addRectToSplitLines. It joins touching segments
 * with mergeSplitLines and draws each result, with a percentage label, through drawSplitLine.
 * Edges on the outer border are never drawn, so a single full-size display shows only the
 * highlight.
 */
using GfxStatusIndicator.CdfModules;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GfxStatusIndicator
{
    public class VirtualDisplayLayoutView : UserControl
    {
        /// <summary>
        /// Displays in the order the caller supplied; primaryMonitor is an index into this list.
        /// </summary>
        protected List<VirtualDisplay> virtualDisplays = new List<VirtualDisplay>();
        /// <summary>
        /// Index of the display painted with the highlight; whenever the list is non-empty it must
        /// be a valid index, because drawLayout reads that element directly.
        /// </summary>
        protected int primaryMonitor = 0;

        internal bool SetLayout { get; set; } = false;

        /// <summary>
        /// Reset to false by every LoadLayout call.
        /// </summary>
        internal bool LayoutChanged { get; set; } = false;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualDisplayLayoutView"/> class.
        /// </summary>
        public VirtualDisplayLayoutView()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::VirtualDisplayLayoutView : Entry");

            // Sets the blue BackColor and a default size of 100 by 80 pixels before the paint
            // styles are applied.
            InitializeComponent();

            // Will hopefully reduce flicker.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::VirtualDisplayLayoutView : Exit");
        }

        internal VirtualDisplay[] VirtualDisplays
        {
            // Builds a new array on each call, so adding to or replacing entries of the result
            // does not change the list this control draws.
            get { return virtualDisplays.ToArray(); }
        }

        internal int PrimaryMonitor
        {
            get { return primaryMonitor; }
        }


        /// <summary>
        /// Stores a layout without drawing it; the control shows it the next time it paints.
        /// </summary>
        internal void LoadLayout(VirtualDisplay[] VirtualDisplays, int primaryMonitor, bool setLayout)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::LoadMonitorLayout : Entry");

            // ToList copies the array into a new list, so later changes to the caller's array do
            // not alter what is drawn.
            virtualDisplays = VirtualDisplays.ToList();
            this.primaryMonitor = primaryMonitor;

            SetLayout = setLayout;
            LayoutChanged = false;

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::LoadMonitorLayout : Exit");
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::OnPaint : Entry");

            // Fetch the output graphics.
            Graphics graphics = e.Graphics;

            // All drawing happens in drawLayout; the BackColor behind it is painted by the
            // background step before OnPaint.
            drawLayout(graphics);

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::OnPaint : Exit");
        }

        /// <summary>
        /// Fills the highlight before drawing the split lines, so the lines and labels lie on top
        /// of the highlighted area.
        /// </summary>
        protected void drawLayout(Graphics graphics)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::drawLayout : Entry");

            // Draw highlight on the active monitor rectangle.
            if (virtualDisplays.Count > 0)
            {
                var highlightBrush = new SolidBrush(Color.FromArgb(0x33, 0x99, 0xff));
                // For example, on a 100 by 80 control a LayoutRect of (0.5, 0, 0.5, 1) becomes the
                // pixel rectangle (50, 0, 50, 80).
                Rectangle activeMonitorRectangle = denormalize(virtualDisplays[primaryMonitor].LayoutRect);

                graphics.FillRectangle(highlightBrush, activeMonitorRectangle);

                highlightBrush.Dispose();
            }

            // Draw the monitor split lines.
            Dictionary<SplitLineKey, HashSet<SplitLine>> splitLines = new Dictionary<SplitLineKey, HashSet<SplitLine>>();
            // A shared edge between two displays is added from both sides, once as one display's
            // right or bottom and once as the other's left or top; mergeSplitLines later folds
            // such overlapping segments together.
            virtualDisplays
                .Select(mon => mon.LayoutRect)
                .ToList()
                .ForEach((rect) => { addRectToSplitLines(rect, splitLines); });

            // One 2-pixel black pen serves every split line and is disposed after the loop.
            Pen monitorBorderPen = new Pen(Color.Black, 2f);
            foreach (var item in splitLines)
            {
                // Each group holds segments with the same orientation and position, so merging
                // only has to join them along one axis.
                List<SplitLine> sls = mergeSplitLines(item.Value, item.Key.Orientation);
                foreach (SplitLine sl in sls)
                    drawSplitLine(graphics, monitorBorderPen, sl);
            }

            monitorBorderPen.Dispose();

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::drawLayout : Exit");
        }

        /// <summary>
        /// Draws one split line as two pieces with a small gap near its start, and writes the
        /// line's position as a percentage inside that gap.
        /// </summary>
        protected void drawSplitLine(Graphics g, Pen pen, SplitLine splitLine)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::drawSplitLine : Entry");

            PointF p1 = splitLine.Point1;
            PointF p2 = splitLine.Point2;
            // The label sits 0.1 of the width along a horizontal line or 0.16 of the height down a
            // vertical one, measured from Point1.
            PointF handlePoint = splitLine.Key.Orientation == Orientation.Horizontal ? new PointF(p1.X + 0.1f, p1.Y) : new PointF(p1.X, p1.Y + 0.16f);

            SizeF handleSize = new SizeF(0.05f, 0.05f);
            // A 0.05 by 0.05 square centred on the handle point; for a horizontal line at y = 0.5
            // starting at x = 0 it spans x 0.075 to 0.125.
            RectangleF handleRect = new RectangleF(handlePoint.X - handleSize.Width / 2, handlePoint.Y - handleSize.Height / 2, handleSize.Width, handleSize.Height);

            // The line stops at the near side of the label square and resumes at its far side, so
            // in that example it is drawn from 0 to 0.075 and from 0.125 to the end.
            PointF sP1 = splitLine.Key.Orientation == Orientation.Horizontal ? new PointF(handleRect.X, p1.Y) : new PointF(p1.X, handleRect.Y);
            PointF sP2 = splitLine.Key.Orientation == Orientation.Horizontal ? new PointF(handleRect.Right, p2.Y) : new PointF(p2.X, handleRect.Bottom);

            g.DrawLine(pen, denormalize(p1), denormalize(sP1));
            g.DrawLine(pen, denormalize(sP2), denormalize(p2));

            StringFormat fracStringFormat = new StringFormat();
            fracStringFormat.Alignment = StringAlignment.Center;
            fracStringFormat.LineAlignment = StringAlignment.Center;
            FontFamily fontFamily = new FontFamily("Consolas");
            Font font = new Font(fontFamily, 8, FontStyle.Regular);
            Brush blackBrush = new SolidBrush(Color.Black);

            // The key's Fraction is the line's position as a fraction of the control, so a value
            // of 0.5 is written as "50%".
            g.DrawString(string.Format("{0}%", splitLine.Key.Fraction * 100), font, blackBrush, denormalize(handleRect), fracStringFormat);

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::drawSplitLine : Exit");
        }

        /// <summary>
        /// Joins the segments of one group into the fewest continuous runs: after sorting, it grows
        /// a run while the next segment starts at or before the run's current end. For example,
        /// horizontal segments from x 0 to 0.5 and from 0.5 to 1 become one segment from 0 to 1. An
        /// empty set gives an empty list.
        /// </summary>
        private List<SplitLine> mergeSplitLines(HashSet<SplitLine> splitLines, Orientation orientation)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::mergeSplitLines : Entry");

            int len = splitLines.Count();
            int i = 0, j = i + 1;

            List<SplitLine> results = new List<SplitLine>();
            List<SplitLine> sls = splitLines.ToList();
            // The merge only works correctly when the sort leaves the segments in order of their
            // starting coordinate along the line.
            sls.Sort();

            while (i < len)
            {
                PointF p1 = sls[i].Point1;
                PointF p2 = sls[i].Point2;

                for (j = i + 1; j < len; ++j)
                {
                    if (orientation == Orientation.Horizontal)
                    {
                        // A gap before the next segment ends the current run; otherwise the run's
                        // end moves out to whichever end point is further along.
                        if (sls[j].Point1.X > p2.X)
                            break;
                        p2 = sls[j].Point2.X > p2.X ? sls[j].Point2 : p2;
                    }
                    else if (orientation == Orientation.Vertical)
                    {
                        if (sls[j].Point1.Y > p2.Y)
                            break;
                        p2 = sls[j].Point2.Y > p2.Y ? sls[j].Point2 : p2;
                    }
                }

                // Segments absorbed into the run are skipped, and the first one that broke the run
                // starts the next one.
                i = j;

                // The merged segment runs from the first segment's start to the furthest end
                // reached.
                results.Add(new SplitLine(p1, p2));
            }

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::mergeSplitLines : Exit");

            return results;
        }

        /// <summary>
        /// Records the inner edges of one display rectangle under keys of orientation and position,
        /// leaving out any edge lying on the border at 0 or 1.
        /// </summary>
        private void addRectToSplitLines(RectangleF rect, Dictionary<SplitLineKey, HashSet<SplitLine>> splitLines)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::addRectToSplitLines : Entry");

            // Rounding to three decimals makes edges from neighbouring displays that differ only
            // by floating-point error produce equal coordinates and keys, and lets the border
            // tests below match exactly.
            float l = (float)Math.Round(rect.Left, 3, MidpointRounding.AwayFromZero);
            float t = (float)Math.Round(rect.Top, 3, MidpointRounding.AwayFromZero);
            float r = (float)Math.Round(rect.Right, 3, MidpointRounding.AwayFromZero);
            float b = (float)Math.Round(rect.Bottom, 3, MidpointRounding.AwayFromZero);

            // Top side.
            if (t != 0.0f)
            {
                // A top edge at 0 is the control's border and is skipped; any other top edge is a
                // horizontal split line at that height.
                SplitLineKey key = new SplitLineKey(Orientation.Horizontal, t);

                if (splitLines.ContainsKey(key))
                {
                    splitLines[key].Add(new SplitLine(new PointF(l, t), new PointF(r, t)));
                }
                else
                {
                    HashSet<SplitLine> lines = new HashSet<SplitLine>();
                    lines.Add(new SplitLine(new PointF(l, t), new PointF(r, t)));
                    splitLines.Add(key, lines);
                }
            }

            // Left side.
            if (l != 0.0f)
            {
                // Likewise a left edge at 0 is the border; other left edges become vertical split
                // lines.
                SplitLineKey key = new SplitLineKey(Orientation.Vertical, l);

                if (splitLines.ContainsKey(key))
                {
                    splitLines[key].Add(new SplitLine(new PointF(l, t), new PointF(l, b)));
                }
                else
                {
                    HashSet<SplitLine> lines = new HashSet<SplitLine>();
                    lines.Add(new SplitLine(new PointF(l, t), new PointF(l, b)));
                    splitLines.Add(key, lines);
                }
            }

            // Bottom side.
            if (b != 1.0f)
            {
                // A bottom edge at 1 is the border; for example a rectangle from y 0 to 0.5 adds a
                // horizontal line at 0.5 running from its left to its right.
                SplitLineKey key = new SplitLineKey(Orientation.Horizontal, b);

                if (splitLines.ContainsKey(key))
                {
                    splitLines[key].Add(new SplitLine(new PointF(l, b), new PointF(r, b)));
                }
                else
                {
                    HashSet<SplitLine> lines = new HashSet<SplitLine>();
                    lines.Add(new SplitLine(new PointF(l, b), new PointF(r, b)));
                    splitLines.Add(key, lines);
                }
            }

            // Right side.
            if (r != 1.0f)
            {
                // A right edge at 1 is the border; a rectangle from x 0 to 0.5 adds a vertical
                // line at 0.5 from its top to its bottom.
                SplitLineKey key = new SplitLineKey(Orientation.Vertical, r);

                if (splitLines.ContainsKey(key))
                {
                    splitLines[key].Add(new SplitLine(new PointF(r, t), new PointF(r, b)));
                }
                else
                {
                    HashSet<SplitLine> lines = new HashSet<SplitLine>();
                    lines.Add(new SplitLine(new PointF(r, t), new PointF(r, b)));
                    splitLines.Add(key, lines);
                }
            }

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutView::addRectToSplitLines : Exit");
        }

        /// <summary>
        /// Position is floored and size is ceiled so the pixel rectangle covers the whole fraction:
        /// with Width 100, X 0.333 gives 33 and Width 0.334 gives 34.
        /// </summary>
        protected Rectangle denormalize(RectangleF rectF)
        {
            int l = (int)Math.Floor(rectF.X * Width);
            int t = (int)Math.Floor(rectF.Y * Height);
            int w = (int)Math.Ceiling(rectF.Width * Width);
            int h = (int)Math.Ceiling(rectF.Height * Height);

            return new Rectangle(l, t, w, h);
        }

        /// <summary>
        /// Points are rounded to the nearest pixel, so with Width 100 an X of 0.075 becomes 8.
        /// </summary>
        protected Point denormalize(PointF pointF)
        {
            int x = (int)Math.Round(pointF.X * Width, MidpointRounding.AwayFromZero);
            int y = (int)Math.Round(pointF.Y * Height, MidpointRounding.AwayFromZero);

            return new Point(x, y);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on explicit disposal; the base control then
            // frees its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // VirtualDisplayLayoutView
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(120)))), ((int)(((byte)(215)))));
            this.Name = "VirtualDisplayLayoutView";
            this.Size = new System.Drawing.Size(100, 80);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
