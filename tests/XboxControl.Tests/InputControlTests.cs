using System;
using System.IO;
using System.Windows.Forms;
using Velravan.RemoteControl.Common;
using Xunit;
using XboxControl;
using XnaMouse = Microsoft.Xna.Framework.Input.Mouse;

namespace XboxControl.Tests
{
    /// <summary>
    /// Reads what reached the user32 stand-in from its USER32_TRACE file, and the X pointer.
    /// </summary>
    public class InputControlTests
    {
        /// <summary>
        /// One fixed file in the temp folder, which SchemeTests also reads through StartTrace and
        /// Trace.
        /// </summary>
        static readonly string TracePath = Path.Combine(Path.GetTempPath(), "xboxcontrol-trace.txt");

        internal static void StartTrace()
        {
            // File.Delete does not throw when the file is absent, so after this Trace sees only
            // lines written from here on.
            File.Delete(TracePath);
            Environment.SetEnvironmentVariable("USER32_TRACE", TracePath);
        }

        internal static string[] Trace()
        {
            // A missing file means no event was logged, and it reads as an empty array rather than
            // an error.
            return File.Exists(TracePath) ? File.ReadAllLines(TracePath) : new string[0];
        }

        internal static string Key(Keys k, int flags)
        {
            // Builds the expected line for one keyboard event. The scan code comes from
            // MapVirtualKey with map type 0, so it matches the table in use. Flags 0 is press and
            // 2 is release; 1 and 3 are the same with the extended bit. Keys.A with flags 2 gives
            // vk=0x41 and flags=0x2.
            return string.Format("key vk=0x{0:x} scan=0x{1:x} flags=0x{2:x}", (int)k, Native.MapVirtualKey((uint)k, 0), flags);
        }

        static byte[] KeyState()
        {
            byte[] keys = new byte[256];
            Assert.True(Native.GetKeyboardState(keys));
            return keys;
        }

        static byte[] Modifiers()
        {
            byte[] keys = KeyState();
            // Eleven entries in a fixed order: generic, left and right Shift, the same for Control
            // and for Alt (Menu), then left and right Windows. The expected arrays below follow
            // this order.
            return new[] { keys[(int)Keys.ShiftKey], keys[(int)Keys.LShiftKey], keys[(int)Keys.RShiftKey],
                keys[(int)Keys.ControlKey], keys[(int)Keys.LControlKey], keys[(int)Keys.RControlKey],
                keys[(int)Keys.Menu], keys[(int)Keys.LMenu], keys[(int)Keys.RMenu], keys[(int)Keys.LWin], keys[(int)Keys.RWin] };
        }

        [Fact]
        public void KeyDownAndUpCarryScanCodeAndFlags()
        {
            StartTrace();
            InputControl.SendKeyboardInput(Keys.A, InputControl.ButtonAction.Down);
            InputControl.SendKeyboardInput(Keys.A, InputControl.ButtonAction.Up);
            InputControl.SendKeyboardInput(Keys.Left, InputControl.ButtonAction.Down);
            InputControl.SendKeyboardInput(Keys.Left, InputControl.ButtonAction.Up);
            // A zero scan code would make the expected lines match without testing the mapping, so
            // it is ruled out first.
            Assert.NotEqual(0u, Native.MapVirtualKey((uint)Keys.A, 0));
            Assert.Equal(new[] { Key(Keys.A, 0), Key(Keys.A, 2), Key(Keys.Left, 1), Key(Keys.Left, 3) }, Trace());
        }

        [Fact]
        public void HeldModifierIsNotPressedTwiceButAlwaysReleased()
        {
            // Releases Control first, so the test starts from an up key whatever an earlier test
            // left.
            InputControl.SendKeyboardInput(Keys.LControlKey, InputControl.ButtonAction.Up);
            StartTrace();
            InputControl.SendKeyboardInput(Keys.LControlKey, InputControl.ButtonAction.Down);
            InputControl.SendKeyboardInput(Keys.LControlKey, InputControl.ButtonAction.Down);
            InputControl.SendKeyboardInput(Keys.LControlKey, InputControl.ButtonAction.Up);
            InputControl.SendKeyboardInput(Keys.LControlKey, InputControl.ButtonAction.Up);
            // The second Down is expected to be dropped because the key is already held, while
            // both Ups are sent.
            Assert.Equal(new[] { Key(Keys.LControlKey, 0), Key(Keys.LControlKey, 2), Key(Keys.LControlKey, 2) }, Trace());

            InputControl.SendKeyboardInput(Keys.RWin, InputControl.ButtonAction.Down);
            // Pressing the right Windows key sets only its own entry to 0x80, not the left one.
            Assert.Equal(new byte[] { 0, 0x80 }, new[] { KeyState()[(int)Keys.LWin], KeyState()[(int)Keys.RWin] });
            InputControl.SendKeyboardInput(Keys.RWin, InputControl.ButtonAction.Up);
            Assert.Equal(0, KeyState()[(int)Keys.RWin]);
        }

        [Fact]
        public void MouseMoveMovesThePointerAndTurnsTheWheel()
        {
            // Puts the pointer at a known spot, so the move can be checked as its new place: 200 +
            // 30 and 200 + 20.
            XnaMouse.SetPosition(200, 200);
            StartTrace();
            InputControl.MouseMove(30, 20, 0, false);
            Assert.Equal(new[] { 230, 220 }, new[] { XnaMouse.GetState().X, XnaMouse.GetState().Y });

            InputControl.MouseMove(0, 0, -120, false);
            InputControl.MouseMoveHorizontalWheel(0, 0, 240, false);
            InputControl.MouseMoveHorizontalWheel(5, 0, 0, false);
            // Each line carries Move (0x1). A vertical wheel adds Wheel for 0x801, a horizontal
            // one adds Horizontal for 0x1001, and with no wheel amount only the plain move is
            // left.
            Assert.Equal(new[] { "mouse dx=30 dy=20 data=0 flags=0x1", "mouse dx=0 dy=0 data=-120 flags=0x801",
                "mouse dx=0 dy=0 data=240 flags=0x1001", "mouse dx=5 dy=0 data=0 flags=0x1" }, Trace());
        }

        [Fact]
        public void MouseClickSendsDownThenUp()
        {
            StartTrace();
            InputControl.MouseClick(MouseButtons.Right);
            InputControl.MouseClick(MouseButtons.XButton1, InputControl.ButtonAction.Down);
            // A right click gives RightDown 0x8 and then RightUp 0x10. The XButton1 press is
            // expected as one line with flags 0x0.
            Assert.Equal(new[] { "mouse dx=0 dy=0 data=0 flags=0x8", "mouse dx=0 dy=0 data=0 flags=0x10",
                "mouse dx=0 dy=0 data=0 flags=0x0" }, Trace());

            InputControl.MouseClick(MouseButtons.Left, InputControl.ButtonAction.Down);
            // The press must also show through Input's next Update, not only in the trace.
            Input.Update();
            Assert.True(Input.IsDown(MouseButtons.Left));
            InputControl.MouseClick(MouseButtons.Left, InputControl.ButtonAction.Up);
            Input.Update();
            Assert.True(Input.IsUp(MouseButtons.Left));
        }

        [Fact]
        public void ModifierEntriesInTheKeyStateTable()
        {
            // Each setter takes left, then right. SetShift(false, true) downs right Shift and the
            // generic Shift and leaves left Shift at 0, as the expected bytes show.
            Assert.True(InputControl.SetShift(false, true));
            Assert.True(InputControl.SetCtrlKey(true, false));
            Assert.True(InputControl.SetAltKey(true, true));
            Assert.True(InputControl.SetWinKey(false, true));
            Assert.Equal(new byte[] { 0x80, 0, 0x80, 0x80, 0x80, 0, 0x80, 0x80, 0x80, 0, 0x80 }, Modifiers());

            Assert.True(InputControl.ReleaseAllModifiers());
            // All eleven entries are back to 0.
            Assert.Equal(new byte[11], Modifiers());
        }
    }
}
