/*
 * Injects synthetic keyboard and mouse events into Windows through SendInput, and rewrites the
 * calling thread's keyboard state table for modifier keys. Each send builds one INPUT record and
 * passes it with a count of 1. For the eight left and right modifier keys, static flags record
 * whether the last event sent was a down, so a repeated down is dropped while an up is always
 * sent. The Set*Key methods and ReleaseAllModifiers only change the 256-byte table read by
 * GetKeyboardState and write it back; they send no events.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velravan.RemoteControl.Common
{
    public class InputControl
    {
        /// <summary>
        /// Each flag is true after a down for that key has been sent and false after an up.
        /// SendKeyboardInput reads it to drop a second down while the key is held, and
        /// ReleaseAllModifiers leaves it unchanged.
        /// </summary>
        private static bool RShift = false;
        private static bool LShift = false;
        private static bool RCtrl = false;
        private static bool LCtrl = false;
        private static bool RAlt = false;
        private static bool LAlt = false;
        private static bool RWin = false;
        private static bool LWin = false;
        
        /// <summary>
        /// Keys sent with the extended-key flag, which Windows uses to tell these navigation keys
        /// apart from the same scan codes on the numeric keypad.
        /// </summary>
        private static Keys[] ExtendedKeys = new Keys[]{
        Keys.Up, 
        Keys.Down, 
        Keys.Left, 
        Keys.Right, 
        Keys.Home, 
        Keys.End, 
        Keys.Prior, 
        Keys.Next, 
        Keys.Insert, 
        Keys.Delete
    };

        /// <summary>
        /// None is never tested for: SendKeyboardInput treats it like Down, and the two-argument
        /// MouseClick treats it like Up.
        /// </summary>
        public enum ButtonAction
        {
            None = 0,
            Down = 1,
            Up = 2
        }

        public static void SendKeyboardInput(Keys virtualKey, ButtonAction flags)
        {
            Native.INPUT[] input = new Native.INPUT[1];
            input[0] = new Native.INPUT();

            input[0].type = (int)Native.InputType.Keyboard;
            input[0].ki.wVk = (short)virtualKey;
            // Mapping type 0 turns the virtual key into its hardware scan code, which is sent
            // along with the virtual key.
            input[0].ki.wScan = (short)Native.MapVirtualKey((uint)virtualKey, 0);
            // Only Up sets the key-up flag, so Down and None both produce a press.
            input[0].ki.dwFlags = flags == ButtonAction.Up ? (int)Native.KeyboardEventTFlags.KeyUp : (int)Native.KeyboardEventTFlags.None;
            input[0].ki.dwFlags |= Array.IndexOf<Keys>(ExtendedKeys, virtualKey) > -1 ? (int)Native.KeyboardEventTFlags.ExtendedKey : (int)Native.KeyboardEventTFlags.None;
            // No modifier is in ExtendedKeys, so for these cases dwFlags equal to None means a
            // press. A press is sent only when the matching flag is clear. Example: two pad
            // buttons both bound to LShiftKey; the second press sends nothing, and the first
            // release sends the up and clears LShift.
            switch (virtualKey)
            {
                case Keys.RWin:
                    // The state table is written before the event is sent: the right Win entry
                    // takes the new pressed state and the left entry keeps LWin.
                    InputControl.SetWinKey(LWin, input[0].ki.dwFlags == (int)Native.KeyboardEventTFlags.None);
                    if (input[0].ki.dwFlags != (int)Native.KeyboardEventTFlags.None || !RWin)
                    {
                        Native.SendInput(1, input, Marshal.SizeOf(input[0]));
                    }
                    RWin = input[0].ki.dwFlags == (int)Native.KeyboardEventTFlags.None;
                    break;
                case Keys.LWin:
                    // Mirrors the RWin case with the sides swapped.
                    InputControl.SetWinKey(input[0].ki.dwFlags == (int)Native.KeyboardEventTFlags.None, RWin);
                    if (input[0].ki.dwFlags != (int)Native.KeyboardEventTFlags.None || !LWin)
                    {
                        Native.SendInput(1, input, Marshal.SizeOf(input[0]));
                    }
                    LWin = input[0].ki.dwFlags == (int)Native.KeyboardEventTFlags.None;
                    break;
                case Keys.RControlKey:
                    if (input[0].ki.dwFlags != (int)Native.KeyboardEventTFlags.None || !RCtrl)
                    {
                        Native.SendInput(1, input, Marshal.SizeOf(input[0]));
                    }
                    RCtrl = input[0].ki.dwFlags == (int)Native.KeyboardEventTFlags.None;
                    break;
                case Keys.LControlKey:
                    if (input[0].ki.dwFlags != (int)Native.KeyboardEventTFlags.None || !LCtrl)
                    {
                        Native.SendInput(1, input, Marshal.SizeOf(input[0]));
                    }
                    LCtrl = input[0].ki.dwFlags == (int)Native.KeyboardEventTFlags.None;
                    break;
                case Keys.LMenu:
                    if (input[0].ki.dwFlags != (int)Native.KeyboardEventTFlags.None || !LAlt)
                    {
                        Native.SendInput(1, input, Marshal.SizeOf(input[0]));
                    }
                    LAlt = input[0].ki.dwFlags == (int)Native.KeyboardEventTFlags.None;
                    break;
                case Keys.RMenu:
                    if (input[0].ki.dwFlags != (int)Native.KeyboardEventTFlags.None || !RAlt)
                    {
                        Native.SendInput(1, input, Marshal.SizeOf(input[0]));
                    }
                    RAlt = input[0].ki.dwFlags == (int)Native.KeyboardEventTFlags.None;
                    break;
                case Keys.RShiftKey:
                    if (input[0].ki.dwFlags != (int)Native.KeyboardEventTFlags.None || !RShift)
                    {
                        Native.SendInput(1, input, Marshal.SizeOf(input[0]));
                    }
                    RShift = input[0].ki.dwFlags == (int)Native.KeyboardEventTFlags.None;
                    break;
                case Keys.LShiftKey:
                    if (input[0].ki.dwFlags != (int)Native.KeyboardEventTFlags.None || !LShift)
                    {
                        Native.SendInput(1, input, Marshal.SizeOf(input[0]));
                    }
                    LShift = input[0].ki.dwFlags == (int)Native.KeyboardEventTFlags.None;
                    break;

                // Other keys are sent as given with no tracking, so repeated downs all reach
                // Windows.
                default:
                    Native.SendInput(1, input, Marshal.SizeOf(input[0]));
                    break;
            }                       
        }

        /// <summary>
        /// Matches MouseMove except that a non-zero deltaWheel is sent with the horizontal-wheel
        /// flag. The Move flag is always set, so zero deltas still post a move event.
        /// </summary>
        public static void MouseMoveHorizontalWheel(int deltaX, int deltaY, int deltaWheel, bool absolute)
        {
            Native.INPUT[] input = new Native.INPUT[1];
            input[0] = new Native.INPUT();

            input[0].type = (int)Native.InputType.Mouse;
            input[0].mi.dx = deltaX;
            input[0].mi.dy = deltaY;
            input[0].mi.mouseData = deltaWheel;

            Native.MouseEventTFlags e = absolute ? Native.MouseEventTFlags.Absolute | Native.MouseEventTFlags.Move : Native.MouseEventTFlags.Move;

            input[0].mi.dwFlags = input[0].mi.mouseData == 0 ? (int)e : (int)e | (int)Native.MouseEventTFlags.Horizontal;

            Native.SendInput(1, input, Marshal.SizeOf(input[0]));
        }

        /// <summary>
        /// Returns false without writing if the read fails, otherwise the result of
        /// SetKeyboardState. Only the table changes; no key-up events are sent.
        /// </summary>
        public static bool ReleaseAllModifiers()
        {
            byte[] keys = new byte[256];

            if (Native.GetKeyboardState(keys))
            {
                //Release neutral, left and right keys for shift, alt, ctrl and win
                keys[(int)Keys.ShiftKey] = 0;
                keys[(int)Keys.LShiftKey] = 0;
                keys[(int)Keys.RShiftKey] = 0;
                keys[(int)Keys.ControlKey] = 0;
                keys[(int)Keys.LControlKey] = 0;
                keys[(int)Keys.RControlKey] = 0;
                keys[(int)Keys.Menu] = 0;
                keys[(int)Keys.LMenu] = 0;
                keys[(int)Keys.RMenu] = 0;
                keys[(int)Keys.LWin] = 0;
                keys[(int)Keys.RWin] = 0;

                return Native.SetKeyboardState(keys);
            }
            return false;
        }

        /// <summary>
        /// The high bit 0x80 marks a key as down in the table. The neutral entry is set when either
        /// side is down; for example, left true and right false gives ShiftKey and LShiftKey 0x80
        /// and RShiftKey 0. All other entries are written back as they were read.
        /// </summary>
        public static bool SetShift(bool left, bool right)
        {
            byte[] keys = new byte[256];

            if (Native.GetKeyboardState(keys))
            {
                keys[(int)Keys.ShiftKey] = left || right ? (byte)0x80 : (byte)0;
                keys[(int)Keys.LShiftKey] = left ? (byte)0x80 : (byte)0;
                keys[(int)Keys.RShiftKey] = right ? (byte)0x80 : (byte)0;

                return Native.SetKeyboardState(keys);
            }

            return false;
        }

        /// <summary>
        /// Same pattern as SetShift, applied to the Control entries.
        /// </summary>
        public static bool SetCtrlKey(bool left, bool right)
        {
            byte[] keys = new byte[256];

            if (Native.GetKeyboardState(keys))
            {
                keys[(int)Keys.ControlKey] = left || right ? (byte)0x80 : (byte)0;
                keys[(int)Keys.LControlKey] = left ? (byte)0x80 : (byte)0;
                keys[(int)Keys.RControlKey] = right ? (byte)0x80 : (byte)0;

                return Native.SetKeyboardState(keys);
            }

            return false;
        }

        /// <summary>
        /// Same pattern for Alt, whose virtual keys are named Menu.
        /// </summary>
        public static bool SetAltKey(bool left, bool right)
        {
            byte[] keys = new byte[256];

            if (Native.GetKeyboardState(keys))
            {
                keys[(int)Keys.Menu] = left || right ? (byte)0x80 : (byte)0;
                keys[(int)Keys.LMenu] = left ? (byte)0x80 : (byte)0;
                keys[(int)Keys.RMenu] = right ? (byte)0x80 : (byte)0;

                return Native.SetKeyboardState(keys);
            }

            return false;
        }

        /// <summary>
        /// Only the left and right entries are written, because Win has no neutral virtual key.
        /// SendKeyboardInput calls this before each Win key event.
        /// </summary>
        public static bool SetWinKey(bool left, bool right)
        {
            byte[] keys = new byte[256];

            if (Native.GetKeyboardState(keys))
            {
                keys[(int)Keys.LWin] = left ? (byte)0x80 : (byte)0;
                keys[(int)Keys.RWin] = right ? (byte)0x80 : (byte)0;

                return Native.SetKeyboardState(keys);
            }

            return false;
        }

        /// <summary>
        /// A non-zero deltaWheel adds the vertical-wheel flag, so mouseData is read as wheel
        /// travel. When it is zero, the event is a plain move.
        /// </summary>
        public static void MouseMove(int deltaX, int deltaY, int deltaWheel, bool absolute)
        {
            Native.INPUT[] input = new Native.INPUT[1];
            input[0] = new Native.INPUT();

            input[0].type = (int)Native.InputType.Mouse;
            input[0].mi.dx = deltaX;
            input[0].mi.dy = deltaY;
            input[0].mi.mouseData = deltaWheel;
            
            Native.MouseEventTFlags e = absolute ? Native.MouseEventTFlags.Absolute | Native.MouseEventTFlags.Move : Native.MouseEventTFlags.Move;

            input[0].mi.dwFlags = input[0].mi.mouseData == 0 ? (int)e : (int)e | (int)Native.MouseEventTFlags.Wheel;

            Native.SendInput(1, input, Marshal.SizeOf(input[0]));
        }

        /// <summary>
        /// Sends a press followed at once by a release, with no delay between them.
        /// </summary>
        public static void MouseClick(MouseButtons button)
        {
            InputControl.MouseClick(button, ButtonAction.Down);
            InputControl.MouseClick(button, ButtonAction.Up);
        }

        /// <summary>
        /// Any action other than Down sends the release flag. A button other than Left, Right or
        /// Middle leaves dwFlags at zero, so the event carries no button flag.
        /// </summary>
        public static void MouseClick(MouseButtons button, ButtonAction action)
        {
            uint dwSuccess;

            Native.INPUT[] input = new Native.INPUT[1];
            input[0] = new Native.INPUT();

            input[0].type = (int)Native.InputType.Mouse;
            input[0].mi.dx = 0;
            input[0].mi.dy = 0;
            
            switch(button)
            {
                case MouseButtons.Left:
                    input[0].mi.dwFlags = action == ButtonAction.Down ? (int)Native.MouseEventTFlags.LeftDown : (int)Native.MouseEventTFlags.LeftUp;
                    break;
                case MouseButtons.Right:
                    input[0].mi.dwFlags = action == ButtonAction.Down ? (int)Native.MouseEventTFlags.RightDown : (int)Native.MouseEventTFlags.RightUp;
                    break;
                case MouseButtons.Middle:
                    input[0].mi.dwFlags = action == ButtonAction.Down ? (int)Native.MouseEventTFlags.MiddleDown : (int)Native.MouseEventTFlags.MiddleUp;
                    break;
            }

            // SendInput returns the number of events inserted, and 0 when input is blocked. The
            // send is retried up to 50 times with a 1 ms pause, then dropped without any report.
            for (int i = 0; i < 50; i++)
            {
                dwSuccess = Native.SendInput(1, input, Marshal.SizeOf(input[0]));
                if (dwSuccess != 0)
                {
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(1);
                }
            }
        }
    }
}
