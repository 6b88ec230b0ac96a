using GfxStatusIndicator.CdfModules;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GfxStatusIndicator
{
    public partial class DrawableVirtualDisplayLayoutView : VirtualDisplayLayoutView
    {
        private Point mouseLocation;
        private SplitSnapper splitSnapper;
        private float splitFraction;

        /**
         * Monitors' regions with few pixels causes display corruption.
         * Hence, ensuring a minimal rectangle region to avoid those issues.
         * Considering that an atleast 640x480 resolution monitor can be connected
         * without any issue we restricting the minimum size of a monitor.
         */
        private readonly Size minMonitorSize = new Size(640, 480);

        /**
         * This minimum split fraction ensures that the monitor regions resulting from
         * split operation are not too small - atleast minimal fraction - and there by
         * conforming to the minimal monitor size.
        */
        private readonly float minMonitorFraction = 0.2f;

        // A valid split line is identified when mouse is moved within the display rectangle.
        // SplittedDisplay is a display rectangle identified by the SplitLine.
        // splitOrientation is whether to split horizontally or vertically.
        private bool canSplit = false;
        private VirtualDisplay splittedVirtualDisplay = new VirtualDisplay();

        // The normalized layout rectangles resulting from the split operation.
        private RectangleF ulLayoutRect = new RectangleF();
        private RectangleF brLayoutRect = new RectangleF();

        private Orientation splitOrientation = Orientation.Horizontal;

        // Displays a DPI settings dialog for all virtualDisplays in virtualDisplay collection
        private List<DpiSettingsDialog> dpiSettingsDialog = new List<DpiSettingsDialog>();

        public DrawableVirtualDisplayLayoutView()
        {                    
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::DrawableVirtualDisplayLayoutView : Entry");
            RectangleF monLayout = new RectangleF(0.0f, 0.0f, 1.0f, 1.0f);
            // Creating the Graphics forces the window handle to be created here, before
            // InitializeComponent runs.
            float dpiX = Graphics.FromHwnd(this.Handle).DpiX;

            //When a new monitor is created, drawLayout needs to be called.
            //Because of this drawlayout is not called during initialization but instead splitmonitor is called when user split for the first time
            virtualDisplays.Add(new VirtualDisplay(monLayout, dpiX));
            // Index into virtualDisplays; every path that rebuilds the list must reset it so it
            // stays in range.
            primaryMonitor = 0;

            InitializeComponent();
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::DrawableVirtualDisplayLayoutView : Exit");
        }

        internal void loadDPIDialogs()
        {
            // Dialogs are indexed in step with virtualDisplays, so the old set is removed first
            // and rebuilt in list order.
            clearDPIDialogs();
            for (int index = 0; index < virtualDisplays.Count(); index++)
            {
                addDPIDialog(index);
            }
        }

        /// <summary>
        /// Removes each dialog from Controls before disposing it, so no disposed control stays in
        /// the control tree.
        /// </summary>
        internal void clearDPIDialogs()
        {
            dpiSettingsDialog.ForEach(delegate (DpiSettingsDialog dialog)
            {
                Controls.Remove(dialog);
                dialog.Dispose();
            });
            dpiSettingsDialog.Clear();
        }

        /// <summary>
        /// Resets to one full-size display with DPI 100 only when a layout has been set; otherwise
        /// it does nothing.
        /// </summary>
        internal void Clear()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::Clear : Entry");
            if (this.SetLayout == true)
            {
                float dpiX = 100.0f;
                // The displays and dialogs are cleared together so dialog index i keeps matching
                // display i.
                virtualDisplays.Clear();
                clearDPIDialogs();

                RectangleF monLayout = new RectangleF(0.0f, 0.0f, 1.0f, 1.0f);
                virtualDisplays.Add(new VirtualDisplay(monLayout, dpiX));

                primaryMonitor = 0;

                // With primaryMonitor at 0 this adds the dialog for the single remaining display.
                addDPIDialog(primaryMonitor);                
                this.OnVirtualDisplayLayoutChanged();
                this.SetLayout = false;                
                Invalidate();
            }            
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::Clear : Exit");
        }

        internal void SetSplitOrientation(Orientation splitOrientation)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::SetSplitOrientation : Entry");
            this.splitOrientation = splitOrientation;
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::SetSplitOrientation : Exit");
        }

        private void OnVirtualDisplayLayoutChanged()
        {
            LayoutChanged = true;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::OnMouseLeave : Entry");
            canSplit = false;
            Invalidate();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::OnMouseLeave : Exit");
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::OnMouseMove : Entry");
            mouseLocation = e.Location;
            if (ClientRectangle.Contains(e.Location))
            {
                updateSplitState();
                Invalidate();
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::OnMouseMove : Exit");
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::OnMouseDown : Entry");
            switch (e.Button)
            {
                case MouseButtons.Left: onMouseDownLeftButton(e); break;
                case MouseButtons.Right: onMouseDownRightButton(e); break;
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::OnMouseDown : Exit");
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::DrawableMonitorLayoutView_Paint : Entry");
            Graphics graphics = e.Graphics;

            drawLayout(graphics);
            // Draw a dashed black line if the canSplit==true - Mouse control within display rectangle
            if (canSplit)
            {
                Pen pen = new Pen(Color.Black, 1.0F);
                pen.DashPattern = new float[] { 4, 2, 4, 2 };
                drawSplitLine(graphics, pen, new SplitLine(brLayoutRect.Location, new PointF(ulLayoutRect.Right, ulLayoutRect.Bottom)));
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::DrawableMonitorLayoutView_Paint : Exit");
        }

        /* To identify whether to split the display rectangle horizontally or vertically
         * the split fraction - which is the location of the mouse is identified and snapped
         * with predefined snap points: [0.0, 0.1, 0.2, 0.25, 0.3, 0.4, 0.5, 0.6, 0.7, 0.75, 0.8 0.9, 1.0]
         * Condition to split:  
         * Based on the split fraction both the split regions need to be atleast the minimum monitor fraction.
         * Always split from the existing split regions thus avoiding any adjacency issues.
        */
        private void updateSplitState()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::updateSplitState : Entry");
            VirtualDisplay virtualDisplay;
            RectangleF layout;
            Rectangle denormalizedRect;

            Screen screen;

            float pivot, snapToPoint;
            float[] snapPoints;

            try
            {
                // First() throws when no display contains the mouse; the layouts are traced and
                // the exception is rethrown to the caller.
                virtualDisplay = virtualDisplays.Where(mon => denormalize(mon.LayoutRect).Contains(mouseLocation)).First();
            }
            catch (Exception)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("No layout rectangle contains the mouse location - MouseLocation.X={0} MouseLocation.Y={1} ", mouseLocation.X, mouseLocation.Y);
                foreach (VirtualDisplay mon in virtualDisplays)
                    GfxStatusIndicatorTracer.Cdf.TraceErr("Monitor Layout Denormalized {0} Monitor Layout {1}", denormalize(mon.LayoutRect), mon.LayoutRect);
                throw;
            }
            layout = virtualDisplay.LayoutRect;
            denormalizedRect = denormalize(layout);
            splittedVirtualDisplay = virtualDisplay;
            screen = Screen.PrimaryScreen;
            // The midpoint value is discarded because pivot is overwritten by the snapped mouse Y
            // below.
            pivot = this.splitOrientation == Orientation.Horizontal ? (splittedVirtualDisplay.LayoutRect.Top + splittedVirtualDisplay.LayoutRect.Bottom) / 2 : (splittedVirtualDisplay.LayoutRect.Left + splittedVirtualDisplay.LayoutRect.Right) / 2; 

            /* Snapping is required to avoid pixel level glitches, snapping location(mouseMove),
               splittingFraction could avoid it.
              */
            snapPoints = new float[] { 0.0F, 0.1F, 0.2F, 0.25F, 0.3F, 0.4F, 0.5F, 0.6F, 0.7F, 0.75F, 0.8F, 0.9F, 1.0F };
            splitSnapper = new SplitSnapper(snapPoints);

            // Snap the mouseMove location (in fraction) to various predefined snap points
            snapToPoint = splitSnapper.snap((float)mouseLocation.X / Width);
            pivot = splitSnapper.snap((float)mouseLocation.Y / Height);

            // Identify Split state
            if (this.splitOrientation == Orientation.Horizontal)
            {
                // Snapped line minus the region top gives the upper part's height in normalized
                // units. Example: top 0.5, pivot 0.75 gives 0.25 above and 0.25 below.
                float height = pivot - layout.Y;

                splitFraction = pivot;
                ulLayoutRect = new RectangleF(layout.X, layout.Y, layout.Width, height);
                brLayoutRect = new RectangleF(layout.X, layout.Y + height, layout.Width, layout.Height - height);
                // do not split if either of the regions is smaller than the pre-defined minimum fraction
                canSplit = (float)Math.Round((double)Math.Min(height, layout.Height - height), 2) >= minMonitorFraction ? true : false;
            }
            else
            {
                float width = snapToPoint - layout.X;

                splitFraction = snapToPoint;
                ulLayoutRect = new RectangleF(layout.X, layout.Y, width, layout.Height);
                brLayoutRect = new RectangleF(layout.X + width, layout.Y, layout.Width - width, layout.Height);
                // do not split if either of the regions is smaller than the pre-defined minimum fraction
                canSplit = (float)Math.Round((double)Math.Min(width, layout.Width - width), 2) >= minMonitorFraction ? true : false;
            }

            // Restricting number of virtual displays to 8 for niche wall display scenarios 
            if (virtualDisplays.Count == 8)
            {
                canSplit = false;
            }
            else
            {
                GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::updateSplitState : Exit");
            }
        }

        /// <summary>
        /// Replaces the hovered display with its two halves, which are appended at the end of the
        /// list, so later indices shift down.
        /// </summary>
        private void split()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::split : Entry");
            // The primary is captured before the removal because removal changes indices.
            VirtualDisplay primary = virtualDisplays[primaryMonitor];
            virtualDisplays.Remove(splittedVirtualDisplay);
            virtualDisplays.Add(new VirtualDisplay(ulLayoutRect, splittedVirtualDisplay.DPI));
            virtualDisplays.Add(new VirtualDisplay(brLayoutRect, splittedVirtualDisplay.DPI));

            // splittedDisplay is the PrimaryDisplay, set the newly added first monitor as Primary
            if (splittedVirtualDisplay.LayoutRect.Location == primary.LayoutRect.Location)
            {
                primaryMonitor = virtualDisplays.Count - 2;
            }
            // Preserve the primary display location based on old LayoutRect
            else
            {
                primaryMonitor = virtualDisplays.IndexOf(primary);
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::split : Exit");
        }

        /// <summary>
        /// Treats splittedVirtualDisplay, the display last found under the mouse, as the new
        /// primary; the mouseLocation argument is not read.
        /// </summary>
        private bool changePrimaryMonitor(Point mouseLocation)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::choosePrimaryWindow : Entry");
            bool primaryChanged;
            VirtualDisplay primary;

            PointF splittedMonitorLocation = splittedVirtualDisplay.LayoutRect.Location;
            primary = virtualDisplays[primaryMonitor];
            // Returns true only when the primary actually moves to another display, so a right
            // click on the current primary leaves the layout unchanged.
            primaryChanged = splittedMonitorLocation != primary.LayoutRect.Location;
            primaryMonitor = virtualDisplays.IndexOf(splittedVirtualDisplay);
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::choosePrimaryWindow : Exit");
            return primaryChanged;
        }

        /// <summary>
        /// Assumes monIndex equals the dialog list's Count, so that Add puts the new dialog at
        /// dpiSettingsDialog[monIndex].
        /// </summary>
        private void addDPIDialog(int monIndex)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::addDPIDialog : Entry");
            int margin;
            VirtualDisplay monitor = virtualDisplays[monIndex];
            //Adding and initializing the DPIsettingsDialog  
            dpiSettingsDialog.Add(new DpiSettingsDialog(monitor.DPI));
            var monitorRect = denormalize(monitor.LayoutRect);
            PointF dialogDisplayLocation = monitor.LayoutRect.Location;
            // 2% of height is the margin distance from left and up of the monitor co ordinate
            margin = (int)(0.02f * this.Height);
            dpiSettingsDialog[monIndex].Location = new Point(monitorRect.X + margin, monitorRect.Y + margin);
            dpiSettingsDialog[monIndex].DpiSet += (sender, e) =>
            {
                GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::addDPIDialog Event Handler : Entry");

                // Updates the display this dialog was created for, found by its layout location.
                int splittedVirtualDisplayIndex = virtualDisplays.FindIndex(mon => mon.LayoutRect.Location == dialogDisplayLocation);
                var toBeUpdatedMonitor = virtualDisplays[splittedVirtualDisplayIndex];
                // Builds a new VirtualDisplay with the chosen DPI in place of the old one.
                toBeUpdatedMonitor = new VirtualDisplay(toBeUpdatedMonitor.LayoutRect, (sender as DpiSettingsDialog).DPI);
                virtualDisplays[splittedVirtualDisplayIndex] = toBeUpdatedMonitor;
                SetLayout = true;                
                OnVirtualDisplayLayoutChanged();

                GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::addDPIDialog Event Handler : Exit");
            };
            Controls.Add(dpiSettingsDialog[monIndex]);
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::addDPIDialog : Exit");
        }

        private void onMouseDownLeftButton(MouseEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::OnMouseUpLeftButton : Entry");
            if (canSplit)
            {
                this.SetLayout = true;
                // Split first, then recompute the split state against the new list before adding
                // the dialog for the last appended display.
                split();
                updateSplitState();
                int gfxoutputindex = virtualDisplays.Count() - 1;
                addDPIDialog(gfxoutputindex);
                this.OnVirtualDisplayLayoutChanged();
                Invalidate();
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::OnMouseUpLeftButton : Exit");
        }

        /* Makes the virtual display under the mouse the primary monitor.
         */
        private void onMouseDownRightButton(MouseEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::OnMouseUpRightButton : Entry");            
            if (changePrimaryMonitor(e.Location))
            {
                this.SetLayout = true;
                this.OnVirtualDisplayLayoutChanged();
                Invalidate();
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("DrawableVirtualDisplayLayoutView::OnMouseUpRightButton : Exit");
        }
    }
}
