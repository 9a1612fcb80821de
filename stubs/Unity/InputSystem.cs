// Stand-in for the Input System package (keyboard, mouse and their controls), fed by the same key
// and mouse state as UnityEngine.Input; not the package.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, LeftShift, LeftCtrl, NumpadEnter, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9
    }

    public class InputControl
    {
        public InputDevice device { get; internal set; }
    }

    public class InputDevice : InputControl { }

    public class Keyboard : InputDevice
    {
        private static Keyboard instance;
        public static Keyboard current => instance ??= new Keyboard();
        private readonly Dictionary<Key, KeyControl> controls = new Dictionary<Key, KeyControl>();
        public KeyControl this[Key key] => controls.TryGetValue(key, out var c) ? c : controls[key] = new KeyControl(this, key);
        public KeyControl aKey => this[Key.A];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
    }

    public class Pointer : InputDevice
    {
        public Vector2Control delta => new Vector2Control(this, () => Input.mouseDelta);
    }

    public class Mouse : Pointer
    {
        private static Mouse instance;
        public static Mouse current => instance ??= new Mouse();
        public ButtonControl leftButton => new ButtonControl(this, KeyCode.Mouse0);
        public ButtonControl rightButton => new ButtonControl(this, KeyCode.Mouse1);
        /// <summary>The wheel's turn in this frame, in notches.</summary>
        public Vector2Control scroll => new Vector2Control(this, () => Input.scroll);
    }

    /// <summary>Bindings to the &lt;Gamepad&gt; left stick press read the old Input's joystick button 8.</summary>
    public class Gamepad : InputDevice
    {
        internal static readonly Gamepad pad = new Gamepad();
        public ButtonControl leftStickButton => new ButtonControl(this, KeyCode.JoystickButton8);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl
    {
        private readonly Func<float> read;
        internal AxisControl(InputDevice device, Func<float> read) { this.device = device; this.read = read; }
        public float ReadValue() => read();
    }

    /// <summary>A button read from the key and mouse state of the old Input, by its KeyCode.</summary>
    public class ButtonControl : AxisControl
    {
        private readonly KeyCode key;
        internal ButtonControl(InputDevice device, KeyCode key) : base(device, () => Input.held.Contains(key) ? 1f : 0f) { this.key = key; }
        public bool isPressed => Input.held.Contains(key);
        public bool wasPressedThisFrame => Input.down.Contains(key);
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(InputDevice device, Key key) : base(device, ToKeyCode(key)) { }

        private static KeyCode ToKeyCode(Key key)
        {
            string n = key.ToString();
            if (n.StartsWith("Digit")) return KeyCode.Alpha0 + (n[5] - '0');
            switch (key)
            {
                case Key.Enter: return KeyCode.Return;
                case Key.LeftCtrl: return KeyCode.LeftControl;
                case Key.NumpadEnter: return KeyCode.KeypadEnter;
                default: return Enum.TryParse(n, out KeyCode k) ? k : KeyCode.None;
            }
        }
    }

    public class Vector2Control : InputControl
    {
        private readonly Func<Vector2> read;
        internal Vector2Control(InputDevice device, Func<Vector2> read) { this.device = device; this.read = read; }
        public Vector2 ReadValue() => read();
        public AxisControl y => new AxisControl(device, () => read().y);
    }
}
