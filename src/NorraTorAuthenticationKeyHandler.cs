/*
 * Filters keystrokes in the embedded CefSharp browser before the page receives them, swallowing
 * Alt-only combinations and Ctrl+P while passing every other key on.
 */
using CefSharp;

namespace ZaltaLia
{
    /// <summary>
    /// This class represent the keyboard handler for the browser
    /// </summary>
    public class NorraTorAuthenticationKeyHandler : IKeyboardHandler
    {
        /// <summary>
        /// Returning false leaves the key to CEF's default handling.
        /// </summary>
        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int 
            nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }

        /// <summary>
        /// Returning true marks the key as handled so it is not delivered to the page. The checks
        /// use equality, so Alt or Ctrl combined with another modifier, such as Alt+Shift, passes
        /// through.
        /// </summary>
        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int 
            nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            if (modifiers == CefEventFlags.AltDown)
            {
                return true;
            }
            if (modifiers == CefEventFlags.ControlDown && 
                windowsKeyCode == (int)System.Windows.Forms.Keys.P)
            {
                return true;
            }
            return false;
        }
    }
}
