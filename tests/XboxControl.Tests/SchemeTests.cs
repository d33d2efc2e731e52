/*
 * xUnit checks of XboxControlSchemes. Pads are set through InputTests, and each tick runs
 * Input.Update and then the scheme's Update. The events are compared through InputControlTests'
 * trace. The tests cover the shipped program end to end, pointer acceleration, the wheel rate,
 * bound buttons with the idle count, and reading and writing XML.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Xna.Framework.Input;
using Xunit;
using XboxControlForm;
using Keys = System.Windows.Forms.Keys;

namespace XboxControl.Tests
{
    /// <summary>
    /// Input.Update, then the scheme's Update, once a tick, as the program's timer calls them.
    /// </summary>
    public class SchemeTests
    {
        static void Tick(XboxControlSchemes scheme, string pads)
        {
            // The order matters: the scheme acts on the state this Update has just read.
            InputTests.Tick(pads);
            scheme.Update();
        }

        [Fact]
        public void TheProgramStartsWithTheShippedScheme()
        {
            InputTests.SetPads("One Start LeftStick=1,0");
            InputControlTests.StartTrace();
            // Runs the built form under mono, so it loads its own Scheme.xml and its timer acts on
            // the pad file set above.
            using (Process program = Process.Start("mono", "\"" + typeof(MainForm).Assembly.Location + "\""))
            {
                // Waits up to 300 × 100 ms, 30 seconds, for two trace lines before the program is
                // killed.
                for (int i = 0; i < 300 && InputControlTests.Trace().Length < 2; i++)
                {
                    Thread.Sleep(100);
                }
                program.Kill();
            }
            string[] trace = InputControlTests.Trace();
            // With Start held and the stick full right, the shipped scheme is expected to move by
            // 10 and press Return.
            Assert.Equal(new[] { "mouse dx=10 dy=0 data=0 flags=0x1", InputControlTests.Key(Keys.Return, 0) }, new[] { trace[0], trace[1] });
        }

        [Fact]
        public void LeftStickMovesThePointerWithAcceleration()
        {
            XboxControlSchemes scheme = new XboxControlSchemes();
            // A rest tick before the trace starts, so the first tilt begins from rest.
            Tick(scheme, "One");
            InputControlTests.StartTrace();
            Tick(scheme, "One LeftStick=1,0");
            Tick(scheme, "One LeftStick=1,0");
            Tick(scheme, "One LeftStick=1,0");
            Tick(scheme, "One LeftStick=0,1 RightTrigger=0.5");
            Tick(scheme, "One");
            Tick(scheme, "One LeftStick=-1,0");
            // Holding full right gives dx 10, then 11, then 12. An upward tilt with RightTrigger
            // at 0.5 gives dy -5, half of 10 with Y flipped for the screen. The rest tick sends
            // nothing, and the left tilt starts again at -10.
            Assert.Equal(new[] { "mouse dx=10 dy=0 data=0 flags=0x1", "mouse dx=11 dy=0 data=0 flags=0x1", "mouse dx=12 dy=0 data=0 flags=0x1",
                "mouse dx=0 dy=-5 data=0 flags=0x1", "mouse dx=-10 dy=0 data=0 flags=0x1" }, InputControlTests.Trace());
        }

        [Fact]
        public void RightStickTurnsTheWheelAtTheRateOfItsTilt()
        {
            XboxControlSchemes scheme = new XboxControlSchemes();
            InputControlTests.StartTrace();
            for (int i = 0; i < 4; i++)
            {
                // Four ticks at half tilt send nothing, and the fifth sends one notch of 120.
                Tick(scheme, "One RightStick=0,0.5");
            }
            Assert.Empty(InputControlTests.Trace());
            Tick(scheme, "One RightStick=0,0.5");
            // Full tilt turns a notch at once, and the left stick's move goes in the same event.
            Tick(scheme, "One LeftStick=1,0 RightStick=0,-1");
            Tick(scheme, "One RightStick=-1,0");
            Assert.Equal(new[] { "mouse dx=0 dy=0 data=120 flags=0x801", "mouse dx=10 dy=0 data=-120 flags=0x801",
                "mouse dx=0 dy=0 data=-120 flags=0x1001" }, InputControlTests.Trace());
        }

        [Fact]
        public void BoundButtonsSendPressAndReleaseAndIdleIsCounted()
        {
            XboxControlSchemes scheme = new XboxControlSchemes();
            // One button can hold both a key bind and a mouse bind.
            scheme.AddBind(Buttons.A, Keys.Return);
            scheme.AddBind(Buttons.A, MouseButtons.Left);
            Tick(scheme, "One");
            Tick(scheme, "One");
            // Each tick with no input counts as idle, two so far.
            Assert.Equal(2, scheme.IdleUpdates());
            InputControlTests.StartTrace();
            Tick(scheme, "One A");
            Assert.Equal(0, scheme.IdleUpdates());
            Tick(scheme, "One A");
            Assert.Equal(1, scheme.IdleUpdates());
            Tick(scheme, "One");
            // The key and then the mouse for the press, and again for the release. The second held
            // tick sends nothing.
            Assert.Equal(new[] { InputControlTests.Key(Keys.Return, 0), "mouse dx=0 dy=0 data=0 flags=0x2",
                InputControlTests.Key(Keys.Return, 2), "mouse dx=0 dy=0 data=0 flags=0x4" }, InputControlTests.Trace());
            Tick(scheme, "One");
            // TriggerLastMove sets the idle count back to 0.
            scheme.TriggerLastMove();
            Assert.Equal(0, scheme.IdleUpdates());
        }

        [Fact]
        public void SchemeToAndFromXml()
        {
            XboxControlSchemes scheme = new XboxControlSchemes();
            scheme.MouseSpeed = 7.5f;
            scheme.AddBind(Buttons.Start, Keys.Return);
            scheme.AddBind(Buttons.B, MouseButtons.Right);
            XboxControlSchemes copy = new XboxControlSchemes();
            copy.FromXml(scheme.ToXml(new XmlDocument()));
            Assert.Equal(7.5f, copy.MouseSpeed);
            Assert.Equal(scheme.ButtonToKeyboard, copy.ButtonToKeyboard);
            Assert.Equal(scheme.ButtonToMouse, copy.ButtonToMouse);

            XmlDocument doc = new XmlDocument();
            // 'fast' and the empty wheel speed don't parse, so they give 10 and 120 rather than
            // keeping 7.5. MouseAcceleration is absent and stays 3. The bind with the unknown
            // button Turbo is dropped, and with no ButtonToMouse element the earlier mouse binds
            // remain.
            doc.LoadXml("<Scheme MouseSpeed='fast' MouseWheelSpeed=''><ButtonToKeyboard><Bind Button='Back' Key='Escape' /><Bind Button='Turbo' Key='A' /></ButtonToKeyboard></Scheme>");
            copy.MouseAcceleration = 3;
            copy.FromXml(doc.DocumentElement);
            Assert.Equal(new[] { 3f, 10f, 120f }, new[] { copy.MouseAcceleration, copy.MouseSpeed, copy.MouseWheelSpeed });
            Assert.Equal(Buttons.Back, copy.ButtonToKeyboard[0].Key);
            Assert.Equal(Keys.Escape, copy.ButtonToKeyboard[0].Value);
            Assert.Single(copy.ButtonToKeyboard);
            Assert.Equal(scheme.ButtonToMouse, copy.ButtonToMouse);
        }
    }
}
