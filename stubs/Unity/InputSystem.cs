// Stand-in for the Input System package (keyboard, mouse and their controls), fed by the same key
// and mouse state as UnityEngine.Input; not the package.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Escape, Backspace, LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftArrow, RightArrow, UpArrow, DownArrow, NumpadEnter, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9
    }

    public class InputControl
    {
        public InputDevice device { get; internal set; }
        public string name { get; internal set; } = "";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class InputDevice : InputControl { }

    public class Keyboard : InputDevice
    {
        private static Keyboard instance;
        public static Keyboard current => instance ??= new Keyboard();
        private readonly Dictionary<Key, KeyControl> controls = new Dictionary<Key, KeyControl>();
        public KeyControl this[Key key] => controls.TryGetValue(key, out var c) ? c : controls[key] = new KeyControl(this, key);
        public KeyControl aKey => this[Key.A];
        public KeyControl bKey => this[Key.B];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl gKey => this[Key.G];
        public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I];
        public KeyControl jKey => this[Key.J];
        public KeyControl kKey => this[Key.K];
        public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M];
        public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y];
        public KeyControl zKey => this[Key.Z];
        public KeyControl digit0Key => this[Key.Digit0];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7];
        public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public ButtonControl anyKey => new ButtonControl(this, "anyKey", Input.held.Count > 0, Input.down.Count > 0, Input.up.Count > 0);
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position => new Vector2Control(this, "position", () => Input.mousePosition);
        public Vector2Control delta => new Vector2Control(this, "delta", () => Input.mouseDelta);
    }

    public class Mouse : Pointer
    {
        private static Mouse instance;
        public static Mouse current => instance ??= new Mouse();
        public Vector2Control scroll => new Vector2Control(this, "scroll", () => Input.scroll * 120f);
        public ButtonControl leftButton => Button("leftButton", KeyCode.Mouse0);
        public ButtonControl rightButton => Button("rightButton", KeyCode.Mouse1);
        public ButtonControl middleButton => Button("middleButton", KeyCode.Mouse2);
        private ButtonControl Button(string n, KeyCode k) =>
            new ButtonControl(this, n, Input.held.Contains(k), Input.down.Contains(k), Input.up.Contains(k));
    }

    /// <summary>No gamepad is connected for code that asks for the current one; bindings to
    /// &lt;Gamepad&gt; controls read the old Input's joystick buttons (south 0, left stick 8).</summary>
    public class Gamepad : InputDevice
    {
        public static Gamepad current => null;
        internal static readonly Gamepad pad = new Gamepad();
        public ButtonControl buttonSouth => Button("buttonSouth", KeyCode.JoystickButton0);
        public ButtonControl leftStickButton => Button("leftStickPress", KeyCode.JoystickButton8);
        private ButtonControl Button(string n, KeyCode k) =>
            new ButtonControl(this, n, Input.held.Contains(k), Input.down.Contains(k), Input.up.Contains(k));
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        private readonly Func<bool> pressed, pressedThisFrame, releasedThisFrame;
        internal ButtonControl(InputDevice device, string name, Func<bool> pressed, Func<bool> pressedThisFrame, Func<bool> releasedThisFrame)
        {
            this.device = device;
            this.name = name;
            this.pressed = pressed;
            this.pressedThisFrame = pressedThisFrame;
            this.releasedThisFrame = releasedThisFrame;
        }
        internal ButtonControl(InputDevice device, string name, bool p, bool d, bool u) : this(device, name, () => p, () => d, () => u) { }
        public bool isPressed => pressed();
        public bool wasPressedThisFrame => pressedThisFrame();
        public bool wasReleasedThisFrame => releasedThisFrame();
        public override float ReadValue() => isPressed ? 1f : 0f;
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; }
        internal KeyControl(InputDevice device, Key key) : this(device, key, ToKeyCode(key)) { }
        private KeyControl(InputDevice device, Key key, KeyCode k)
            : base(device, key.ToString(), () => Input.held.Contains(k), () => Input.down.Contains(k), () => Input.up.Contains(k))
        {
            keyCode = key;
        }

        private static KeyCode ToKeyCode(Key key)
        {
            string n = key.ToString();
            if (n.StartsWith("Digit")) return KeyCode.Alpha0 + (n[5] - '0');
            switch (key)
            {
                case Key.Enter: return KeyCode.Return;
                case Key.LeftCtrl: return KeyCode.LeftControl;
                case Key.RightCtrl: return KeyCode.RightControl;
                case Key.NumpadEnter: return KeyCode.KeypadEnter;
                default: return Enum.TryParse(n, out KeyCode k) ? k : KeyCode.None;
            }
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        private readonly Func<Vector2> read;
        internal Vector2Control(InputDevice device, string name, Func<Vector2> read) { this.device = device; this.name = name; this.read = read; }
        public override Vector2 ReadValue() => read();
    }
}
