// Plays the sign-in browser's part for NorraTorAuthenticationKeyHandler: feeds it key events as the
// browser would and prints whether the browser drops each one; then moves the pointer with
// MouseSimulator and clicks the left and the right button.
using System;
using System.Windows.Forms;
using CefSharp;

namespace ZaltaLia.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            IKeyboardHandler handler = new NorraTorAuthenticationKeyHandler();
            var keys = new[]
            {
                Tuple.Create("Alt+F4", CefEventFlags.AltDown, Keys.F4),
                Tuple.Create("Ctrl+P", CefEventFlags.ControlDown, Keys.P),
                Tuple.Create("Ctrl+Shift+P", CefEventFlags.ControlDown | CefEventFlags.ShiftDown, Keys.P),
                Tuple.Create("A", CefEventFlags.None, Keys.A)
            };
            foreach (var key in keys)
            {
                var isKeyboardShortcut = false;
                // The browser drops a key that the handler takes before it handles the key or after.
                var dropped = handler.OnPreKeyEvent(null, null, KeyType.RawKeyDown, (int)key.Item3, 0, key.Item2, false, ref isKeyboardShortcut)
                    || handler.OnKeyEvent(null, null, KeyType.RawKeyDown, (int)key.Item3, 0, key.Item2, false);
                Console.WriteLine("{0}: {1}", key.Item1, dropped ? "dropped" : "passed to the page");
            }

            Console.WriteLine("Pointer at {0}", Cursor.Position);
            MouseSimulator.MoveMouse(40, 30);
            Console.WriteLine("Pointer after MoveMouse(40, 30) at {0}", Cursor.Position);
            MouseSimulator.ClickLeftMouseButton();
            MouseSimulator.ClickRightMouseButton();
            Console.WriteLine("Clicked the left and the right button");
        }
    }
}
