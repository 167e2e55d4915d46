/*
 * Checks the browser key handler and MouseSimulator against live Windows Forms state. Key
 * combinations go in and drop decisions come out. The pointer position is read back through
 * Cursor.Position, and clicks are seen as MouseClick events on a shown form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using Xunit;

namespace ZaltaLia.Tests
{
    public class KeyAndMouseTests
    {
        /// <summary>
        /// Only Alt+F4 and Ctrl+P are taken before the browser handles them. Adding Shift to
        /// Ctrl+P, or pressing a key with no modifier, lets the key through.
        /// </summary>
        [Theory]
        [InlineData(CefEventFlags.AltDown, (int)Keys.F4, true)]
        [InlineData(CefEventFlags.ControlDown, (int)Keys.P, true)]
        [InlineData(CefEventFlags.ControlDown | CefEventFlags.ShiftDown, (int)Keys.P, false)]
        [InlineData(CefEventFlags.None, (int)Keys.A, false)]
        public void BrowserDropsAltAndCtrlPOnly(CefEventFlags modifiers, int windowsKeyCode, bool dropped)
        {
            var handler = new NorraTorAuthenticationKeyHandler();
            var isKeyboardShortcut = false;

            Assert.Equal(dropped, handler.OnPreKeyEvent(null, null, KeyType.RawKeyDown, windowsKeyCode, 0, modifiers, false, ref isKeyboardShortcut));
            // OnKeyEvent takes none of these keys, so the decision rests entirely on
            // OnPreKeyEvent.
            Assert.False(handler.OnKeyEvent(null, null, KeyType.RawKeyDown, windowsKeyCode, 0, modifiers, false));
        }

        [Fact]
        public void MoveMouseMovesThePointerByTheOffsets()
        {
            // The offsets are relative: from (300, 300), a move of (40, -25) ends at (340, 275).
            Cursor.Position = new Point(300, 300);

            MouseSimulator.MoveMouse(40, -25);

            Assert.Equal(new Point(340, 275), Cursor.Position);
        }

        [Fact]
        public void ClicksReachTheFormUnderThePointer()
        {
            var clicks = new List<MouseButtons>();
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(100, 100), Size = new Size(200, 200) })
            {
                form.MouseClick += (sender, e) => clicks.Add(e.Button);
                form.Show();
                // done is always false here, so this waits the full 500 ms for the form to be
                // shown and placed.
                Pump(() => false, 500);
                // The client point (50, 50) is converted to screen coordinates so that both clicks
                // land inside the 200×200 form.
                Cursor.Position = form.PointToScreen(new Point(50, 50));

                MouseSimulator.ClickLeftMouseButton();
                MouseSimulator.ClickRightMouseButton();

                Pump(() => clicks.Count == 2, 5000);
            }
            Assert.Equal(new[] { MouseButtons.Left, MouseButtons.Right }, clicks.ToArray());
        }

        /// <summary>
        /// Calls DoEvents every 10 ms until done returns true or the time runs out. On a timeout it
        /// returns silently and leaves the failure to the assertion.
        /// </summary>
        private static void Pump(Func<bool> done, int milliseconds)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
