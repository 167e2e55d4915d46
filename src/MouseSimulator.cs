/*
 * Injects synthetic mouse input into Windows through the user32 SendInput call. Each public method
 * fills INPUT records whose managed layout mirrors the native one and passes them to SendInput one
 * record per call. A click is therefore two separate calls, press then release. No state is kept
 * between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace ZaltaLia
{
    public class MouseSimulator
    {
        /// <summary>
        /// The implicit values 0, 1 and 2 become the INPUT type tag, so reordering these members
        /// would change which kind of input Windows reads.
        /// </summary>
        enum SendInputEventType : int
        {
            InputMouse,
            InputKeyboard,
            InputHardware
        }
        /// <summary>
        /// These bit values go straight into the native dwFlags field, and [Flags] lets them be
        /// combined with | if several actions are sent in one record.
        /// </summary>
        [Flags]
        enum MouseEventFlags : uint
        {
            MOUSEEVENTF_MOVE = 0x0001,
            MOUSEEVENTF_LEFTDOWN = 0x0002,
            MOUSEEVENTF_LEFTUP = 0x0004,
            MOUSEEVENTF_RIGHTDOWN = 0x0008,
            MOUSEEVENTF_RIGHTUP = 0x0010,
            MOUSEEVENTF_MIDDLEDOWN = 0x0020,
            MOUSEEVENTF_MIDDLEUP = 0x0040,
            MOUSEEVENTF_XDOWN = 0x0080,
            MOUSEEVENTF_XUP = 0x0100,
            MOUSEEVENTF_WHEEL = 0x0800,
            MOUSEEVENTF_VIRTUALDESK = 0x4000,
            MOUSEEVENTF_ABSOLUTE = 0x8000
        }
        /// <summary>
        /// Field order and types follow the native mouse record, so reordering or retyping a field
        /// would shift the layout that SendInput reads.
        /// </summary>
        struct MouseInputData
        {
            public int dx;
            public int dy;
            public uint mouseData;
            public MouseEventFlags dwFlags;
            public uint time;
            public IntPtr dwExtraInfo;
        }
        struct KEYBDINPUT
        {
            public ushort wVk;
            public ushort wScan;
            public uint dwFlags;
            public uint time;
            public IntPtr dwExtraInfo;
        }
        struct HARDWAREINPUT
        {
            public int uMsg;
            public short wParamL;
            public short wParamH;
        };
        /// <summary>
        /// All three members start at offset 0, so the union takes the size of its largest member
        /// and INPUT gets the size Windows expects, even when only the mouse member is filled.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct MouseKeybdhardwareInputUnion
        {
            [FieldOffset(0)]
            public MouseInputData mi;

            [FieldOffset(0)]
            public KEYBDINPUT ki;

            [FieldOffset(0)]
            public HARDWAREINPUT hi;
        }
        struct INPUT
        {
            public SendInputEventType type;
            public MouseKeybdhardwareInputUnion mkhi;
        }

        /// <summary>
        /// SetLastError keeps the Win32 error code for Marshal.GetLastWin32Error after a call that
        /// fails.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern uint SendInput(uint nInputs, ref INPUT pInputs, int cbSize);
        /// <summary>
        /// Without MOUSEEVENTF_ABSOLUTE the values are a relative move from the current pointer
        /// position, so (10, -5) moves right 10 and up 5 before any pointer speed settings Windows
        /// applies.
        /// </summary>
        public static void MoveMouse(int x, int y)
        {
            var mouseMoveInput = new INPUT();
            mouseMoveInput.type = SendInputEventType.InputMouse;
            mouseMoveInput.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_MOVE;
            mouseMoveInput.mkhi.mi.dx = x;
            mouseMoveInput.mkhi.mi.dy = y;
            mouseMoveInput.mkhi.mi.mouseData = 0;
            mouseMoveInput.mkhi.mi.time = 0;
            mouseMoveInput.mkhi.mi.dwExtraInfo = IntPtr.Zero;
            // cbSize must equal the native INPUT size or Windows rejects the call, which is why it
            // is measured from the marshalled struct.
            SendInput(1, ref mouseMoveInput, Marshal.SizeOf(new INPUT()));
        }
        /// <summary>
        /// Clicks at wherever the pointer already is, because dx and dy stay zero from new INPUT()
        /// and no move flag is set.
        /// </summary>
        public static void ClickLeftMouseButton()
        {
            var mouseDownInput = new INPUT();
            mouseDownInput.type = SendInputEventType.InputMouse;
            mouseDownInput.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_LEFTDOWN;
            SendInput(1, ref mouseDownInput, Marshal.SizeOf(new INPUT()));

            var mouseUpInput = new INPUT();
            mouseUpInput.type = SendInputEventType.InputMouse;
            mouseUpInput.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_LEFTUP;
            SendInput(1, ref mouseUpInput, Marshal.SizeOf(new INPUT()));
        }
        /// <summary>
        /// Same press-then-release order as the left click, using the right-button flags.
        /// </summary>
        public static void ClickRightMouseButton()
        {
            var mouseDownInput = new INPUT();
            mouseDownInput.type = SendInputEventType.InputMouse;
            mouseDownInput.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_RIGHTDOWN;
            SendInput(1, ref mouseDownInput, Marshal.SizeOf(new INPUT()));

            var mouseUpInput = new INPUT();
            mouseUpInput.type = SendInputEventType.InputMouse;
            mouseUpInput.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_RIGHTUP;
            SendInput(1, ref mouseUpInput, Marshal.SizeOf(new INPUT()));
        }
    }
}
