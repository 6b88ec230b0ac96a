/*
 * Draws a red frame from four borderless, top-most red forms placed along the edges of the given
 * rectangle, each shown modally on its own background thread. Each form's HandleCreated bumps a
 * shared counter under lockBorder, and the fourth one starts a polling thread that re-asserts
 * TopMost on every strip once a second while borderOn is set. Leave and GotFocus on any strip
 * re-assert TopMost at once. StopDrawBorder ends the polling, and CloseBorders stops it, posts
 * Close to each form on its own thread and joins every thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace GfxStatusIndicator
{
    class DrawRedBorder : Form
    {
        /// <summary>
        /// Thickness in pixels of every strip, shared by all instances.
        /// </summary>
        private static int borderWidth = 4;
        /// <summary>
        /// Guards borderOn and formCount, which are touched from the five threads this class
        /// starts.
        /// </summary>
        private static object lockBorder = new object();
        private Thread borderLeft;
        private Thread borderTop;
        private Thread borderRight;
        private Thread borderBottom;
        private Thread forceDrawBorder;
        private List<Form> borderForm = new List<Form>(4);
        private bool borderOn = false;
        /// <summary>
        /// Counts strip handles created so far; the fourth creation starts the polling thread.
        /// </summary>
        private int formCount = 0;

        /// <summary>
        /// Strips are indexed left 0, top 1, right 2, bottom 3. For x=100, y=50, width=800,
        /// height=600, the right strip sits at x 896 and the bottom strip at y 646, so both lie
        /// inside the rectangle.
        /// </summary>
        public DrawRedBorder(int x, int y, int width, int height)
        {
            for (int i = 0; i < 4; i++)
            {
                borderForm.Add(new Form());
                borderForm[i].BackColor = Color.Red;
                borderForm[i].ControlBox = false;
                borderForm[i].FormBorderStyle = FormBorderStyle.None;
                borderForm[i].StartPosition = FormStartPosition.Manual;
                borderForm[i].TopMost = true;
                borderForm[i].Text = string.Empty;
                borderForm[i].ShowInTaskbar = false;
                borderForm[i].HandleCreated += ForceDrawBorderOnStartMenuClick;
                borderForm[i].Leave += ForceDrawBorderOnResize;
                borderForm[i].GotFocus += ForceDrawBorderOnResize;
            }

            //Left
            borderForm[0].Size = new Size(borderWidth, height);
            borderForm[0].Location = new Point(x, y);
            borderForm[0].Load += LeftLoad;

            //Top
            borderForm[1].Size = new Size(width, borderWidth);
            borderForm[1].Location = new Point(x, y);
            borderForm[1].Load += TopLoad;

            //Right
            borderForm[2].Size = new Size(borderWidth, height);
            borderForm[2].Location = new Point(x + width - borderWidth, y);
            // The right strip shares the left strip's Load handler because both are vertical.
            borderForm[2].Load += LeftLoad;

            //Bottom
            borderForm[3].Size = new Size(width, borderWidth);
            borderForm[3].Location = new Point(x, y + height - borderWidth);
            borderForm[3].Load += TopLoad;

            // ShowDialog runs a message loop on this thread, so each strip owns its own thread and
            // later changes must reach it through BeginInvoke.
            borderLeft = new Thread(() => { borderForm[0].ShowDialog(); });
            borderLeft.IsBackground = true;
            borderLeft.Start();

            borderTop = new Thread(() => { borderForm[1].ShowDialog(); });
            borderTop.IsBackground = true;
            borderTop.Start();

            borderRight = new Thread(() => { borderForm[2].ShowDialog(); });
            borderRight.IsBackground = true;
            borderRight.Start();

            borderBottom = new Thread(() => { borderForm[3].ShowDialog(); });
            borderBottom.IsBackground = true;
            borderBottom.Start();
        }

        /// <summary>
        /// The order matters: polling is stopped and its thread joined first, so it posts no more
        /// TopMost calls to forms that are closing. Each strip's thread ends when its ShowDialog
        /// returns after the posted Close.
        /// </summary>
        public void CloseBorders()
        {
            StopDrawBorder();
            if(forceDrawBorder != null && forceDrawBorder.ThreadState != ThreadState.Unstarted)
                forceDrawBorder.Join();

            foreach(Form form in borderForm)
                if(form != null)
                {
                    // A form without a handle (e.g. closed by an earlier CloseBorders) has no loop to
                    // post to, so it is closed directly.
                    if(form.IsHandleCreated)
                        form.BeginInvoke((Action)(() => form.Close()));
                    else
                        form.Close();
                }

            if(borderLeft.ThreadState != ThreadState.Unstarted)
                borderLeft.Join();
            if(borderTop.ThreadState != ThreadState.Unstarted)
                borderTop.Join();
            if(borderRight.ThreadState != ThreadState.Unstarted)
            borderRight.Join();
            if(borderBottom.ThreadState != ThreadState.Unstarted)
                borderBottom.Join();
            if(forceDrawBorder != null)
            {
                if(forceDrawBorder.ThreadState != ThreadState.Unstarted)
                    forceDrawBorder.Join();
            }
        }

        /// <summary>
        /// Sets the height of a horizontal strip back to borderWidth once the form loads.
        /// </summary>
        private void TopLoad(object sender, EventArgs e)
        {
            Form form = (Form)sender;
            form.Height = borderWidth;
        }

        private void LeftLoad(object sender, EventArgs e)
        {
            Form form = (Form)sender;
            form.Width = borderWidth;
        }

        /// <summary>
        /// Each pass posts TopMost to every strip, sleeps one second, then rereads borderOn, so the
        /// loop can run up to about a second after StopDrawBorder.
        /// </summary>
        private void PollBorderOnTop()
        {
            bool border = true;
            while(border)
            {
                foreach(Form form in borderForm)
                {
                    if(form != null)
                        form.BeginInvoke((Action)(() => form.TopMost = true));
                }

                Thread.Sleep(1000);

                lock(lockBorder)
                {
                    border = borderOn;
                }
            }
        }

        private void ForceDrawBorderOnStartMenuClick(object sender, EventArgs e)
        {
            int tempFormCount = 0;
            lock(lockBorder)
            {
                ++formCount;
                tempFormCount = formCount;
            }

            // Only the exact fourth creation starts polling; a recreated handle pushes the count
            // to 5 or more and starts nothing.
            if(tempFormCount == 4)
            {
                borderOn = true;
                forceDrawBorder = new Thread(PollBorderOnTop);
                forceDrawBorder.IsBackground = true;
                forceDrawBorder.Start();
            }
        }

        private void ForceDrawBorderOnResize(object sender, EventArgs e)
        {
            bool drawBorder = false;
            lock(lockBorder)
            {
                drawBorder = borderOn;
            }

            // Nothing is re-asserted before all four handles exist or after StopDrawBorder.
            if(drawBorder)
            {
                foreach(Form form in borderForm)
                {
                    if(form != null)
                        form.BeginInvoke((Action)(() => form.TopMost = true));
                }
            }
        }

        public void StopDrawBorder()
        {
            lock(lockBorder)
            {
                borderOn = false;
            } 
        }
    }
}
