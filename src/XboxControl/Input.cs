/*
 * Keeps per-frame snapshots of four gamepads, the keyboard and the mouse through XNA, and answers
 * queries against them. Update must run once per frame: it moves each current state into the
 * previous slot before polling. WasPressed and WasReleased compare those two snapshots, so calling
 * Update twice between checks loses an edge. Queries never poll hardware; they read what the last
 * Update stored. Gamepad queries without an index check all four pads, and only connected pads
 * count.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using MouseButtons = System.Windows.Forms.MouseButtons;

namespace XboxControl
{
    public static class Input
    {
        /// <summary>
        /// Indexed by player 0 to 3; an index outside that range throws in every per-pad method.
        /// </summary>
        static GamePadState[] oldState = new GamePadState[4];
        public static GamePadState[] CurrentState = new GamePadState[4];
        static KeyboardState oldKeyboard;
        static MouseState oldMouse;
        static KeyboardState Keyboard;
        public static MouseState Mouse;

        public static void Update()
        {
            for (int i = 0; i < 4; i++)
            {
                oldState[i] = CurrentState[i];
                // The circular dead zone reports small deflections as zero, which the stick
                // getters below rely on to skip a resting stick.
                CurrentState[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.Circular);
            }

            oldKeyboard = Keyboard;
            oldMouse = Mouse;
            Mouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
            Keyboard = Microsoft.Xna.Framework.Input.Keyboard.GetState();
        }

        /// <summary>
        /// Offsets from the mouse position stored by the last Update, not from the live cursor. Two
        /// calls between updates therefore do not add up; the second replaces the first.
        /// </summary>
        public static void MoveCursor(int x, int y)
        {
            Microsoft.Xna.Framework.Input.Mouse.SetPosition(Mouse.X + x, Mouse.Y + y);
        }

        /// <summary>
        /// True only on the Update where the key went from up to down. Keys here is the XNA enum,
        /// not the Windows Forms one.
        /// </summary>
        public static bool WasPressed(Keys k)
        {
            return (Keyboard.IsKeyDown(k) && oldKeyboard.IsKeyUp(k));
        }

        /// <summary>
        /// True if any of the four pads shows this edge.
        /// </summary>
        public static bool WasPressed(Buttons b)
        {
            for (int i = 0; i < 4; i++)
            {
                if (Input.WasPressed(i, b))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The pad must be connected in the current snapshot.
        /// </summary>
        public static bool WasPressed(int i, Buttons b)
        {
            return CurrentState[i].IsConnected && (CurrentState[i].IsButtonDown(b) && oldState[i].IsButtonUp(b));
        }
        public static bool WasPressed(PlayerIndex i, Buttons b)
        {
            return Input.WasPressed((int)i, b);
        }

        public static bool WasReleased(Keys k)
        {
            return (Keyboard.IsKeyUp(k) && oldKeyboard.IsKeyDown(k));
        }

        /// <summary>
        /// A pad that is not connected reports no edge, so a button held when its pad disconnects
        /// yields no release here.
        /// </summary>
        public static bool WasReleased(int i, Buttons b)
        {
            return CurrentState[i].IsConnected && (CurrentState[i].IsButtonUp(b) && oldState[i].IsButtonDown(b));
        }
        public static bool WasReleased(Buttons b)
        {
            for (int i = 0; i < 4; i++)
            {
                if (Input.WasReleased(i, b))
                {
                    return true;
                }
            }
            return false;
        }
        public static bool WasReleased(PlayerIndex i, Buttons b)
        {
            return Input.WasReleased((int)i, b);
        }
        public static bool IsDown(int i, Buttons b)
        {
            return CurrentState[i].IsConnected && (CurrentState[i].IsButtonDown(b));
        }
        public static bool IsDown(PlayerIndex i, Buttons b)
        {
            return Input.IsDown((int)i, b);
        }
        /// <summary>
        /// IsDown and IsUp both return false for a disconnected pad, so IsUp is not the negation of
        /// IsDown. With no pad connected, IsUp(Buttons) is false as well.
        /// </summary>
        public static bool IsUp(int i, Buttons b)
        {
            return CurrentState[i].IsConnected && (CurrentState[i].IsButtonUp(b));
        }
        public static bool IsUp(PlayerIndex i, Buttons b)
        {
            return Input.IsUp((int)i, b);
        }

        public static bool IsDown(Keys k)
        {
            return Keyboard.IsKeyDown(k);
        }

        public static bool IsUp(Keys k)
        {
            return Keyboard.IsKeyUp(k);
        }

        public static bool IsDown(Buttons b)
        {
            for (int i = 0; i < 4; i++)
            {
                if (Input.IsDown(i, b))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsDown(MouseButtons b)
        {
            return CheckState(b, ButtonState.Pressed);
        }

        public static bool IsUp(Buttons b)
        {
            for (int i = 0; i < 4; i++)
            {
                if (Input.IsUp(i, b))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsUp(MouseButtons b)
        {
            return CheckState(b, ButtonState.Released);
        }

        /// <summary>
        /// Any MouseButtons value other than these five, such as None, gives false for both IsDown
        /// and IsUp.
        /// </summary>
        private static bool CheckState(MouseButtons b, ButtonState s)
        {
            switch (b)
            {
                case MouseButtons.Left:
                    return (Mouse.LeftButton == s);
                case MouseButtons.Right:
                    return (Mouse.RightButton == s);
                case MouseButtons.Middle:
                    return (Mouse.MiddleButton == s);
                case MouseButtons.XButton1:
                    return (Mouse.XButton1 == s);
                case MouseButtons.XButton2:
                    return (Mouse.XButton2 == s);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Angle in radians of the first non-zero left stick among connected pads, measured from
        /// the positive X axis with Y up; for example, stick (0, 1) gives π/2. A centered stick
        /// returns 0, the same as a stick pushed fully right.
        /// </summary>
        public static double LeftThumbAngle
        {
            get
            {
                Vector2 v = Input.LeftThumbStick;
                if (v == Vector2.Zero)
                {
                    return 0;
                }

                return MathHelper.WrapAngle((float)Math.Atan2(v.Y, v.X));
            }
        }

        /// <summary>
        /// Same as LeftThumbAngle, for the right stick.
        /// </summary>
        public static double RightThumbAngle
        {
            get
            {
                Vector2 v = Input.RightThumbStick;
                if (v == Vector2.Zero)
                {
                    return 0;
                }

                return MathHelper.WrapAngle((float)Math.Atan2(v.Y, v.X));
            }
        }

        public static double GetLeftThumbAngle(PlayerIndex i)
        {
            return Input.GetLeftThumbAngle((int)i);
        }

        public static double GetLeftThumbAngle(int i)
        {
            Vector2 v = Input.CurrentState[i].ThumbSticks.Left;
            if (v == Vector2.Zero)
            {
                return 0;
            }

            return MathHelper.WrapAngle((float)Math.Atan2(v.Y, v.X));
        }

        public static double GetRightThumbAngle(PlayerIndex i)
        {
            return Input.GetRightThumbAngle((int)i);
        }

        /// <summary>
        /// Returns float, unlike the other angle methods; the PlayerIndex overload widens it to
        /// double.
        /// </summary>
        public static float GetRightThumbAngle(int i)
        {
            Vector2 v = Input.CurrentState[i].ThumbSticks.Right;
            if (v == Vector2.Zero)
            {
                return 0;
            }

            return MathHelper.WrapAngle((float)Math.Atan2(v.Y, v.X));
        }

        /// <summary>
        /// Returns the first connected pad in index order whose left trigger is non-zero; pads are
        /// not combined. For example, pad 0 at 0.2 and pad 1 at 1 gives 0.2.
        /// </summary>
        public static float LeftTrigger
        {
            get
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (Input.CurrentState[i].IsConnected)
                    {
                        if (Input.CurrentState[i].Triggers.Left != 0.0f)
                        {
                            return Input.CurrentState[i].Triggers.Left;
                        }
                    }
                }
                return 0.0f;
            }
        }
        /// <summary>
        /// Same search, for the right trigger.
        /// </summary>
        public static float RightTrigger
        {
            get
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (Input.CurrentState[i].IsConnected)
                    {
                        if (Input.CurrentState[i].Triggers.Right != 0.0f)
                        {
                            return Input.CurrentState[i].Triggers.Right;
                        }
                    }
                }
                return 0.0f;
            }
        }
        /// <summary>
        /// First non-zero left stick vector in index order, or zero when every pad is centered or
        /// disconnected.
        /// </summary>
        public static Vector2 LeftThumbStick
        {
            get
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (Input.CurrentState[i].IsConnected)
                    {
                        if (Input.CurrentState[i].ThumbSticks.Left != Vector2.Zero)
                        {
                            return Input.CurrentState[i].ThumbSticks.Left;
                        }
                    }
                }
                return Vector2.Zero;
            }
        }
        public static Vector2 RightThumbStick
        {
            get
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (Input.CurrentState[i].IsConnected)
                    {
                        if (Input.CurrentState[i].ThumbSticks.Right != Vector2.Zero)
                        {
                            return Input.CurrentState[i].ThumbSticks.Right;
                        }
                    }
                }
                return Vector2.Zero;
            }
        }
        /// <summary>
        /// True if at least one pad was connected at the last Update.
        /// </summary>
        public static bool ControllerConnected()
        {
            for (int i = 0; i < 4; ++i)
            {
                if (Input.CurrentState[i].IsConnected)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
