// Stand-in for the XNA Framework (assembly Microsoft.Xna.Framework), which is Windows-only and not
// served. Only the members XboxControl calls. Pads and held keys come from the text file named by
// XNA_INPUT_FILE, read anew on each GetState: a line per connected pad, such as
// "One A LeftStick=1,0 RightStick=0,-0.5 LeftTrigger=0 RightTrigger=0.5", and one "Keyboard A LeftShift"
// line for the keys held. The mouse is this machine's X pointer.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public struct Vector2
    {
        public float X;
        public float Y;

        public static readonly Vector2 Zero = new Vector2(0, 0);

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public static float Dot(Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        public static Vector2 operator *(Vector2 v, float f)
        {
            return new Vector2(v.X * f, v.Y * f);
        }

        public static bool operator ==(Vector2 a, Vector2 b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Vector2 a, Vector2 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2 && this == (Vector2)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }

    public static class MathHelper
    {
        /// <summary>
        /// The same angle in the range -π to π.
        /// </summary>
        public static float WrapAngle(float angle)
        {
            angle = (float)Math.IEEERemainder(angle, 2 * Math.PI);
            return angle <= -Math.PI ? angle + (float)(2 * Math.PI) : angle;
        }
    }
}

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        A = 1 << 0,
        B = 1 << 1,
        X = 1 << 2,
        Y = 1 << 3,
        Start = 1 << 4,
        Back = 1 << 5,
        BigButton = 1 << 6,
        LeftShoulder = 1 << 7,
        RightShoulder = 1 << 8,
        LeftStick = 1 << 9,
        RightStick = 1 << 10,
        LeftTrigger = 1 << 11,
        RightTrigger = 1 << 12,
        DPadUp = 1 << 13,
        DPadDown = 1 << 14,
        DPadLeft = 1 << 15,
        DPadRight = 1 << 16
    }

    /// <summary>
    /// Windows' virtual-key values.
    /// </summary>
    public enum Keys
    {
        Enter = 0x0D,
        Escape = 0x1B,
        Space = 0x20,
        Left = 0x25, Up, Right, Down,
        D0 = 0x30, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 0xA0, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    public enum GamePadDeadZone
    {
        None,
        Circular
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left;
        public Vector2 Right;
    }

    public struct GamePadTriggers
    {
        public float Left;
        public float Right;
    }

    public struct GamePadState
    {
        public bool IsConnected;
        public GamePadThumbSticks ThumbSticks;
        public GamePadTriggers Triggers;
        internal Buttons Buttons;

        public bool IsButtonDown(Buttons b)
        {
            return (Buttons & b) == b;
        }

        public bool IsButtonUp(Buttons b)
        {
            return !IsButtonDown(b);
        }
    }

    public struct KeyboardState
    {
        internal Keys[] Held;

        public bool IsKeyDown(Keys k)
        {
            return Held != null && Array.IndexOf(Held, k) >= 0;
        }

        public bool IsKeyUp(Keys k)
        {
            return !IsKeyDown(k);
        }
    }

    public struct MouseState
    {
        public int X;
        public int Y;
        public ButtonState LeftButton;
        public ButtonState RightButton;
        public ButtonState MiddleButton;
        public ButtonState XButton1;
        public ButtonState XButton2;
    }

    public static class GamePad
    {
        /// <summary>
        /// The pad's line in the input file. With the circular dead zone, a stick shorter than
        /// 0.24 reads exactly Vector2.Zero.
        /// </summary>
        public static GamePadState GetState(PlayerIndex index, GamePadDeadZone deadZone)
        {
            GamePadState state = new GamePadState();
            string[] line = InputFile.Line(index.ToString());
            if (line == null)
            {
                return state;
            }
            state.IsConnected = true;
            foreach (string word in line)
            {
                string[] pair = word.Split('=');
                if (pair.Length == 1)
                {
                    state.Buttons |= (Buttons)Enum.Parse(typeof(Buttons), word);
                    continue;
                }
                string[] values = pair[1].Split(',');
                float x = float.Parse(values[0], CultureInfo.InvariantCulture);
                Vector2 stick = new Vector2(x, values.Length > 1 ? float.Parse(values[1], CultureInfo.InvariantCulture) : 0);
                if (deadZone == GamePadDeadZone.Circular && stick.Length() < 0.24f)
                {
                    stick = Vector2.Zero;
                }
                switch (pair[0])
                {
                    case "LeftStick":
                        state.ThumbSticks.Left = stick;
                        break;
                    case "RightStick":
                        state.ThumbSticks.Right = stick;
                        break;
                    case "LeftTrigger":
                        state.Triggers.Left = x;
                        break;
                    case "RightTrigger":
                        state.Triggers.Right = x;
                        break;
                }
            }
            return state;
        }
    }

    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            string[] line = InputFile.Line("Keyboard");
            KeyboardState state = new KeyboardState();
            state.Held = line == null ? new Keys[0] : Array.ConvertAll(line, w => (Keys)Enum.Parse(typeof(Keys), w));
            return state;
        }
    }

    /// <summary>
    /// The X display's pointer, through libX11. With no display, the pointer reads as at 0, 0 with
    /// no button down.
    /// </summary>
    public static class Mouse
    {
        static IntPtr display = XOpenDisplay(IntPtr.Zero);

        /// <summary>
        /// Coordinates come from the root window, so they cover the whole screen, whereas XNA gives
        /// them relative to the game window. XButton1 and XButton2 always read Released in this
        /// stub, unlike XNA, which reports them.
        /// </summary>
        public static MouseState GetState()
        {
            MouseState state = new MouseState();
            if (display == IntPtr.Zero)
            {
                return state;
            }
            IntPtr root, child;
            int winX, winY;
            uint mask;
            XQueryPointer(display, XDefaultRootWindow(display), out root, out child, out state.X, out state.Y, out winX, out winY, out mask);
            state.LeftButton = (mask & 0x100) != 0 ? ButtonState.Pressed : ButtonState.Released;
            state.MiddleButton = (mask & 0x200) != 0 ? ButtonState.Pressed : ButtonState.Released;
            state.RightButton = (mask & 0x400) != 0 ? ButtonState.Pressed : ButtonState.Released;
            return state;
        }

        /// <summary>
        /// Places the pointer in screen coordinates and does nothing with no display. XNA instead
        /// places it relative to the game window.
        /// </summary>
        public static void SetPosition(int x, int y)
        {
            if (display != IntPtr.Zero)
            {
                XWarpPointer(display, IntPtr.Zero, XDefaultRootWindow(display), 0, 0, 0, 0, x, y);
                XFlush(display);
            }
        }

        [DllImport("libX11")]
        static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")]
        static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11")]
        static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child, out int rootX, out int rootY, out int winX, out int winY, out uint mask);
        [DllImport("libX11")]
        static extern int XWarpPointer(IntPtr display, IntPtr src, IntPtr dest, int srcX, int srcY, uint srcWidth, uint srcHeight, int destX, int destY);
        [DllImport("libX11")]
        static extern int XFlush(IntPtr display);
    }

    /// <summary>
    /// The words of the input file's line that starts with the given name, after that name; null
    /// with no such line, no file or no variable.
    /// </summary>
    static class InputFile
    {
        public static string[] Line(string name)
        {
            string path = Environment.GetEnvironmentVariable("XNA_INPUT_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            foreach (string text in File.ReadAllLines(path))
            {
                string[] words = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0 && words[0] == name)
                {
                    string[] rest = new string[words.Length - 1];
                    Array.Copy(words, 1, rest, 0, rest.Length);
                    return rest;
                }
            }
            return null;
        }
    }
}
