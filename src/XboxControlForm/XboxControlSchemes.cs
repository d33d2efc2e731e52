/*
 * Turns the gamepad snapshot held by Input into synthetic Windows input through InputControl,
 * following a configurable scheme. Each Update reads the left stick as accelerating cursor motion,
 * the right stick as wheel notches on both axes, and the binding lists as key or mouse-button
 * presses and releases on each edge. It never refreshes Input itself, so the caller must run
 * Input.Update before each call. An idle counter tracks consecutive updates without activity, and
 * ToXml and FromXml save and restore the speeds and bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.Xml;
using XboxControl;
using Keys = System.Windows.Forms.Keys;

namespace XboxControlForm
{
    public class XboxControlSchemes
    {
        /// <summary>
        /// Amount added to the extra cursor speed on each update that the stick stays pushed far in
        /// a steady direction.
        /// </summary>
        public float MouseAcceleration { get; set; }
        public float MouseSpeed { get; set; }
        /// <summary>
        /// Wheel amount sent per notch; 120 is one standard Windows wheel notch.
        /// </summary>
        public float MouseWheelSpeed { get; set; }

        /// <summary>
        /// These are lists rather than dictionaries, so one button can drive several keys or mouse
        /// buttons, and duplicates are kept.
        /// </summary>
        public List<KeyValuePair<Buttons, Keys>> ButtonToKeyboard { get; set; }
        public List<KeyValuePair<Buttons, MouseButtons>> ButtonToMouse { get; set; }

        /// <summary>
        /// Cursor offset from the previous update, after scaling; only the sign of its dot product
        /// with the new direction matters.
        /// </summary>
        private Vector2 lastMove;
        float acceleration;

        /// <summary>
        /// Updates counted toward the next notch. They are not reset when the stick centers, so a
        /// partial count carries over.
        /// </summary>
        int scrollCounter;
        int hscrollCounter;

        int idleCount;

        public XboxControlSchemes()
        {
            ButtonToKeyboard = new List<KeyValuePair<Buttons, Keys>>();
            ButtonToMouse = new List<KeyValuePair<Buttons, MouseButtons>>();
            MouseAcceleration = 1.0f;
            MouseSpeed = 10.0f;
            MouseWheelSpeed = 120.0f;
        }

        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement schemeRoot = doc.CreateElement("Scheme");
            // ToString here and float.TryParse in FromXml both use the current culture, so values
            // round-trip when written and read under the same culture.
            schemeRoot.SetAttribute("MouseAcceleration", this.MouseAcceleration.ToString());
            schemeRoot.SetAttribute("MouseSpeed", this.MouseSpeed.ToString());
            schemeRoot.SetAttribute("MouseWheelSpeed", this.MouseWheelSpeed.ToString());

            XmlElement keyBindsRoot = doc.CreateElement("ButtonToKeyboard");
            foreach (KeyValuePair<Buttons, Keys> p in ButtonToKeyboard)
            {
                XmlElement bind = doc.CreateElement("Bind");
                bind.SetAttribute("Button", p.Key.ToString());
                bind.SetAttribute("Key", p.Value.ToString());

                keyBindsRoot.AppendChild(bind);
            }
            schemeRoot.AppendChild(keyBindsRoot);

            XmlElement mouseBindsRoot = doc.CreateElement("ButtonToMouse");
            foreach (KeyValuePair<Buttons, MouseButtons> p in ButtonToMouse)
            {
                XmlElement bind = doc.CreateElement("Bind");
                bind.SetAttribute("Button", p.Key.ToString());
                bind.SetAttribute("MouseButton", p.Value.ToString());

                mouseBindsRoot.AppendChild(bind);
            }
            schemeRoot.AppendChild(mouseBindsRoot);

            return schemeRoot;
        }

        /// <summary>
        /// A missing attribute leaves the current value unchanged, and a value that cannot be
        /// parsed falls back to the given default. The Bind elements are read back as ToXml writes
        /// them.
        /// </summary>
        public void FromXml(XmlElement element)
        {
            if (element.HasAttribute("MouseAcceleration"))
            {
                this.MouseAcceleration = TryConvertFloat(element.Attributes["MouseAcceleration"].Value, 1.0f);
            }

            if (element.HasAttribute("MouseSpeed"))
            {
                this.MouseSpeed = TryConvertFloat(element.Attributes["MouseSpeed"].Value, 10.0f);
            }

            if (element.HasAttribute("MouseWheelSpeed"))
            {
                this.MouseWheelSpeed = TryConvertFloat(element.Attributes["MouseWheelSpeed"].Value, 120.0f);
            }

            // A binding list that is present replaces the current one. A Bind whose names do not
            // parse is left out.
            if (element["ButtonToKeyboard"] != null)
            {
                this.ButtonToKeyboard = new List<KeyValuePair<Buttons, Keys>>();
                foreach (XmlElement bind in element["ButtonToKeyboard"].SelectNodes("Bind"))
                {
                    Buttons b;
                    Keys k;
                    if (Enum.TryParse(bind.GetAttribute("Button"), out b) && Enum.TryParse(bind.GetAttribute("Key"), out k))
                    {
                        this.AddBind(b, k);
                    }
                }
            }

            if (element["ButtonToMouse"] != null)
            {
                this.ButtonToMouse = new List<KeyValuePair<Buttons, MouseButtons>>();
                foreach (XmlElement bind in element["ButtonToMouse"].SelectNodes("Bind"))
                {
                    Buttons b;
                    MouseButtons m;
                    if (Enum.TryParse(bind.GetAttribute("Button"), out b) && Enum.TryParse(bind.GetAttribute("MouseButton"), out m))
                    {
                        this.AddBind(b, m);
                    }
                }
            }
        }

        /// <summary>
        /// Returns defaultValue for null or unparsable text instead of throwing.
        /// </summary>
        static public float TryConvertFloat(string s, float defaultValue)
        {
            float value = 0f;

            if (!float.TryParse(s, out value))
            {
                return defaultValue;
            }

            return value;
        }

        public void Update()
        {
            Vector2 move = Input.LeftThumbStick;
            Vector2 scroll = Input.RightThumbStick;

            // Counted up first and set back to 0 by any activity below, so it reads 0 after an
            // active update.
            idleCount++;

            if (move == Vector2.Zero)
            {
                this.acceleration = 0;
            }
            else
            {
                // Stick Y grows upward while screen Y grows downward.
                move.Y *= -1;

                // Acceleration builds only while the stick is pushed past 0.9 and stays within 90
                // degrees of the last direction; anything else resets it. Example with MouseSpeed
                // 10, MouseAcceleration 1 and the stick held fully right from a centered start:
                // the moves are 10, then 11, then 12.
                if (Vector2.Dot(lastMove, move) > 0 && move.Length() > 0.9f)
                {
                    this.acceleration += MouseAcceleration;
                }
                else
                {
                    this.acceleration = 0.0f;
                }

                move *= MouseSpeed + this.acceleration;

                // The right trigger scales the cursor speed by 1 - min(t, 0.9). So t = 0.5 halves
                // it, and a full pull leaves 10 percent.
                float t = Input.RightTrigger;
                if (t > 0)
                {
                    move *= (1 - Math.Min(t, 0.9f));
                }
                idleCount = 0;
            }
            // Stored even when zero, so centering the stick ends an acceleration run.
            lastMove = move;

            int wheelMove = 0;

            if (scroll.Y != 0)
            {
                scrollCounter++;
                // Deflection sets the notch rate. With |y| = 1 the threshold is 0, so a notch
                // fires every update; with |y| = 0.5 a notch fires every fifth update.
                float ticksPerNotch = (1 - Math.Abs(scroll.Y)) * 10;
                if (scrollCounter >= ticksPerNotch)
                {
                    scrollCounter = 0;
                    wheelMove = (int)(Math.Sign(scroll.Y) * this.MouseWheelSpeed);
                }
                // A tilted scroll stick counts as activity even on updates that fire no notch.
                idleCount = 0;
            }

            if (move != Vector2.Zero || wheelMove != 0)
            {
                // Vertical wheel travel goes in the same event as the cursor motion. The int casts
                // truncate, so a component below 1 in magnitude moves nothing on that axis.
                Velravan.RemoteControl.Common.InputControl.MouseMove((int)move.X, (int)move.Y, wheelMove, false);
            }


            wheelMove = 0;
            if (scroll.X != 0)
            {
                hscrollCounter++;
                float ticksPerNotch = (1 - Math.Abs(scroll.X)) * 10;
                if (hscrollCounter >= ticksPerNotch)
                {
                    hscrollCounter = 0;
                    wheelMove = (int)(Math.Sign(scroll.X) * this.MouseWheelSpeed);
                }
                idleCount = 0;
                if (wheelMove != 0)
                {
                    // Sent as its own event because MouseMove sets only the vertical-wheel flag.
                    Velravan.RemoteControl.Common.InputControl.MouseMoveHorizontalWheel(0, 0, wheelMove, false);
                }
            }

            // Each binding sends at most one down or up per update, on the edge that Input reports
            // across all four pads.
            foreach (KeyValuePair<Buttons, Keys> p in ButtonToKeyboard)
            {
                if (Bind(p.Key, p.Value))
                {
                    idleCount = 0;
                }
            }
            foreach (KeyValuePair<Buttons, MouseButtons> p in ButtonToMouse)
            {
                if (Bind(p.Key, p.Value))
                {
                    idleCount = 0;
                }
            }
        }

        public void AddBind(Buttons b, Keys k)
        {
            this.ButtonToKeyboard.Add(new KeyValuePair<Buttons, Keys>(b, k));
        }

        public void AddBind(Buttons b, MouseButtons m)
        {
            this.ButtonToMouse.Add(new KeyValuePair<Buttons, MouseButtons>(b, m));
        }

        /// <summary>
        /// Only resets the idle counter; no input is sent.
        /// </summary>
        public void TriggerLastMove()
        {
            idleCount = 0;
        }

        public int IdleUpdates()
        {
            return idleCount;
        }

        /// <summary>
        /// Press is checked before release. Returns true when an event was sent, which Update uses
        /// to clear the idle count.
        /// </summary>
        private bool Bind(Buttons b, Keys k)
        {
            if (Input.WasPressed(b))
            {
                Velravan.RemoteControl.Common.InputControl.SendKeyboardInput(k, Velravan.RemoteControl.Common.InputControl.ButtonAction.Down);
                return true;
            }

            if (Input.WasReleased(b))
            {
                Velravan.RemoteControl.Common.InputControl.SendKeyboardInput(k, Velravan.RemoteControl.Common.InputControl.ButtonAction.Up);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Presses and releases are sent as separate events, so holding the pad button holds the
        /// mouse button.
        /// </summary>
        private bool Bind(Buttons b, MouseButtons m)
        {
            if (Input.WasPressed(b))
            {
                Velravan.RemoteControl.Common.InputControl.MouseClick(m, Velravan.RemoteControl.Common.InputControl.ButtonAction.Down);
                return true;
            }

            if (Input.WasReleased(b))
            {
                Velravan.RemoteControl.Common.InputControl.MouseClick(m, Velravan.RemoteControl.Common.InputControl.ButtonAction.Up);
                return true;
            }

            return false;
        }
    }
}
