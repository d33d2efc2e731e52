/*
 * P/Invoke declarations for user32's SendInput, MapVirtualKey and keyboard-state table. The INPUT
 * record is laid out by hand, so one array element carries either a mouse or a keyboard event, and
 * its type field (InputType) chooses which.
 */
using System;
using System.Runtime.InteropServices;

namespace Velravan.RemoteControl.Common
{
    /// <summary>
    /// The user32.dll declarations InputControl calls, with Windows' values and layout.
    /// </summary>
    public static class Native
    {
        /// <summary>
        /// The type field, then the mouse or keyboard record in one union at pointer alignment:
        /// the 64-bit layout, 40 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct INPUT
        {
            [FieldOffset(0)]
            public int type;
            /// <summary>
            /// mi and ki overlap at offset 8, so writing one overwrites the other. MOUSEINPUT is
            /// the larger at 32 bytes, with 4 bytes of padding before the pointer-sized
            /// dwExtraInfo, which gives 8 + 32 = 40.
            /// </summary>
            [FieldOffset(8)]
            public MOUSEINPUT mi;
            [FieldOffset(8)]
            public KEYBDINPUT ki;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MOUSEINPUT
        {
            /// <summary>
            /// dx and dy are relative unless Absolute is set. mouseData carries the wheel amount
            /// for Wheel or Horizontal, such as -120 for one notch.
            /// </summary>
            public int dx;
            public int dy;
            public int mouseData;
            public int dwFlags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct KEYBDINPUT
        {
            public short wVk;
            public short wScan;
            public int dwFlags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        public enum InputType
        {
            Mouse = 0,
            Keyboard = 1
        }

        /// <summary>
        /// Left arrow goes down as ExtendedKey (0x1) and up as ExtendedKey|KeyUp (0x3). A letter
        /// uses 0x0 and 0x2.
        /// </summary>
        [Flags]
        public enum KeyboardEventTFlags
        {
            None = 0x0000,
            ExtendedKey = 0x0001,
            KeyUp = 0x0002
        }

        /// <summary>
        /// The test traces expect Move with each wheel event: Wheel|Move is 0x801 and
        /// Horizontal|Move is 0x1001.
        /// </summary>
        [Flags]
        public enum MouseEventTFlags : uint
        {
            Move = 0x0001,
            LeftDown = 0x0002,
            LeftUp = 0x0004,
            RightDown = 0x0008,
            RightUp = 0x0010,
            MiddleDown = 0x0020,
            MiddleUp = 0x0040,
            Wheel = 0x0800,
            Horizontal = 0x1000,
            Absolute = 0x8000
        }

        /// <summary>
        /// cbSize is the size of one INPUT, 40 here. The result counts the events inserted, and
        /// after a 0 the error code can be read through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

        /// <summary>
        /// Map type 0 turns a virtual key into its scan code.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, uint uMapType);

        /// <summary>
        /// lpKeyState holds 256 bytes, one per virtual key. The high bit 0x80 marks a key as down.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern bool SetKeyboardState(byte[] lpKeyState);
    }
}
