using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using XboxControl;

namespace XboxControl.Tests
{
    /// <summary>
    /// Drives the stand-in pads through the XNA_INPUT_FILE file, one Input.Update per tick.
    /// </summary>
    public class InputTests
    {
        internal static void SetPads(string pads)
        {
            string path = Path.Combine(Path.GetTempPath(), "xboxcontrol-pad.txt");
            File.WriteAllText(path, pads);
            Environment.SetEnvironmentVariable("XNA_INPUT_FILE", path);
        }

        internal static void Tick(string pads)
        {
            SetPads(pads);
            Input.Update();
        }

        [Fact]
        public void ButtonEdgesOnAnyPadAndByIndex()
        {
            // The empty tick leaves every button up, so the next tick's A counts as a press.
            Tick("");
            Tick("Two A");
            Assert.True(Input.WasPressed(Buttons.A));
            Assert.True(Input.WasPressed(PlayerIndex.Two, Buttons.A));
            // Index 0 is player One, which is not connected, so it has no press. A disconnected
            // pad reads as neither down nor up.
            Assert.False(Input.WasPressed(0, Buttons.A));
            Assert.True(Input.IsDown(Buttons.A));
            Assert.False(Input.IsUp(Buttons.A));
            Assert.False(Input.IsDown(PlayerIndex.One, Buttons.A) || Input.IsUp(PlayerIndex.One, Buttons.A));

            Tick("Two A");
            Assert.False(Input.WasPressed(Buttons.A));

            Tick("Two");
            Assert.True(Input.WasReleased(Buttons.A));
            Assert.True(Input.WasReleased(PlayerIndex.Two, Buttons.A));
            // Index 1 is player Two.
            Assert.True(Input.IsUp(1, Buttons.A));
            Assert.True(Input.ControllerConnected());

            Tick("");
            Assert.False(Input.WasReleased(Buttons.A));
            Assert.False(Input.ControllerConnected());
        }

        [Fact]
        public void TriggersAndSticksComeFromTheLowestPadOffRest()
        {
            // Pad One's stick 0.1,0.1 is shorter than 0.24 and reads as zero, and its trigger is
            // 0. The first pad off rest is therefore Three, and Four is not used.
            Tick("One LeftStick=0.1,0.1 RightTrigger=0\nThree LeftStick=0,1 RightStick=-1,0 LeftTrigger=0.25 RightTrigger=0.5\nFour RightTrigger=1");
            Assert.Equal(new Vector2(0, 1), Input.LeftThumbStick);
            Assert.Equal(new Vector2(-1, 0), Input.RightThumbStick);
            Assert.Equal(0.25f, Input.LeftTrigger);
            Assert.Equal(0.5f, Input.RightTrigger);
            Assert.Equal(Vector2.Zero, Input.CurrentState[0].ThumbSticks.Left);
        }

        [Fact]
        public void ThumbAngles()
        {
            // The right stick at -1,-0 sits on the wrap point, so its angle is compared with π by
            // absolute value.
            Tick("One LeftStick=0,1 RightStick=-1,-0");
            Assert.Equal(Math.PI / 2, Input.LeftThumbAngle, 5);
            Assert.Equal(Math.PI, Math.Abs(Input.RightThumbAngle), 5);
            Assert.Equal(Math.PI / 2, Input.GetLeftThumbAngle(PlayerIndex.One), 5);
            // Player Two is not connected, which gives angle 0.
            Assert.Equal(0, Input.GetRightThumbAngle(PlayerIndex.Two));

            Tick("One RightStick=0,-1");
            // A centred stick gives 0, and the right stick at 0,-1 gives -π/2.
            Assert.Equal(0, Input.LeftThumbAngle);
            Assert.Equal(-Math.PI / 2, Input.GetRightThumbAngle(0), 5);
        }

        [Fact]
        public void HeldKeys()
        {
            Tick("Keyboard A LeftShift");
            Assert.True(Input.WasPressed(Keys.A));
            Assert.True(Input.IsDown(Keys.LeftShift));
            Assert.True(Input.IsUp(Keys.B));

            Tick("Keyboard LeftShift");
            Assert.True(Input.WasReleased(Keys.A));
            Assert.False(Input.WasPressed(Keys.LeftShift));
        }

        [Fact]
        public void MoveCursorOffsetsFromTheLastUpdate()
        {
            Microsoft.Xna.Framework.Input.Mouse.SetPosition(100, 100);
            Tick("");
            // Each offset counts from the position at the last Update, so the second call replaces
            // the first: 100 + 20 and 100 - 5 give 120, 95.
            Input.MoveCursor(10, 5);
            Input.MoveCursor(20, -5);
            Tick("");
            Assert.Equal(120, Input.Mouse.X);
            Assert.Equal(95, Input.Mouse.Y);
        }
    }
}
