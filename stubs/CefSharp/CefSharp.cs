// Stand-in for CefSharp, which no registry here serves: only the types that
// NorraTorAuthenticationKeyHandler, the example and the tests use, written from those callers.
using System;

namespace CefSharp
{
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
    }

    public enum KeyType
    {
        RawKeyDown
    }

    [Flags]
    public enum CefEventFlags
    {
        None = 0,
        ShiftDown = 1,
        ControlDown = 2,
        AltDown = 4
    }

    /// <summary>
    /// The browser calls OnPreKeyEvent before it handles a key and OnKeyEvent after; true from
    /// either means the handler took the key and the browser drops it.
    /// </summary>
    public interface IKeyboardHandler
    {
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode,
            CefEventFlags modifiers, bool isSystemKey);

        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode,
            CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
    }
}
