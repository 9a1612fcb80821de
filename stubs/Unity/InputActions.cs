// Stand-in for the Input System package's actions (InputAction, InputActionReference, bindings);
// not the package. An enabled action reads its bound controls of the keyboard, mouse and gamepad
// stand-ins; it is performed (triggered, performed event) in the frame it goes past the press point.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    public class InputAction
    {
        private static readonly List<InputAction> live = new List<InputAction>();
        static InputAction()
        {
            Engine.ResetStatics += live.Clear;
            Engine.BeforeUpdate += _ => { foreach (InputAction a in live.ToList()) a.Poll(); };
        }

        // Each binding is a control path, or the Up/Down/Left/Right part paths of a 2DVector composite.
        internal readonly List<Dictionary<string, string>> bindings = new List<Dictionary<string, string>>();
        private bool wasPressed;
        private int performedFrame = -1;

        /// <summary>Every type is performed alike, when it goes past the press point.</summary>
        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            if (binding != null) this.AddBinding(binding);
        }

        private bool enabled;
        public event Action<CallbackContext> performed;

        public void Enable()
        {
            if (!enabled) live.Add(this);
            enabled = true;
        }
        public void Disable()
        {
            live.Remove(this);
            enabled = false;
            wasPressed = false;
        }

        public bool triggered => enabled && performedFrame == Time.frameCount;
        public bool IsPressed() => enabled && Strongest().actuation >= 0.5f;
        public InputControl activeControl => enabled && Strongest().actuation > 0f ? Strongest().control : null;
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 v = enabled ? Strongest().value : Vector2.zero;
            return (TValue)(typeof(TValue) == typeof(Vector2) ? (object)v : v.x);
        }

        private void Poll()
        {
            bool pressed = IsPressed();
            if (pressed && !wasPressed)
            {
                performedFrame = Time.frameCount;
                performed?.Invoke(new CallbackContext(Strongest().control));
            }
            wasPressed = pressed;
        }

        private (Vector2 value, float actuation, InputControl control) Strongest()
        {
            var best = (value: Vector2.zero, actuation: 0f, control: (InputControl)null);
            foreach (Dictionary<string, string> b in bindings)
            {
                var read = b.ContainsKey("") ? Read(Control(b[""])) : Composite(b);
                if (read.actuation > best.actuation) best = read;
            }
            return best;
        }

        private static (Vector2 value, float actuation, InputControl control) Read(InputControl c)
        {
            if (c is Vector2Control v) return (v.ReadValue(), v.ReadValue().magnitude, c);
            float f = c is AxisControl axis ? axis.ReadValue() : 0f;
            return (new Vector2(f, 0f), Mathf.Abs(f), c);
        }

        private static (Vector2 value, float actuation, InputControl control) Composite(Dictionary<string, string> parts)
        {
            float Part(string n) => parts.TryGetValue(n, out string p) && Control(p) is ButtonControl b ? b.ReadValue() : 0f;
            Vector2 v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down")).normalized;
            InputControl control = parts.Values.Select(Control).OfType<ButtonControl>().FirstOrDefault(b => b.isPressed);
            return (v, v.magnitude, control);
        }

        /// <summary>A path "&lt;Keyboard&gt;/e" (any key), "&lt;Mouse&gt;/delta", "/leftButton", "/rightButton" or
        /// "/scroll/y", or "&lt;Gamepad&gt;/leftStickPress".</summary>
        private static InputControl Control(string path)
        {
            string[] p = path.Split('/');
            string n = string.Join("/", p.Skip(1));
            switch (p[0])
            {
                case "<Keyboard>": return Enum.TryParse(n, true, out Key k) ? Keyboard.current[k] : null;
                case "<Mouse>": return MouseControl(n);
                case "<Gamepad>": return n == "leftStickPress" ? Gamepad.pad.leftStickButton : null;
                default: return null;
            }
        }

        private static InputControl MouseControl(string n)
        {
            switch (n)
            {
                case "delta": return Mouse.current.delta;
                case "leftButton": return Mouse.current.leftButton;
                case "rightButton": return Mouse.current.rightButton;
                case "scroll/y": return Mouse.current.scroll.y;
                default: return null;
            }
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputControl control) { this.control = control; }
            public InputControl control { get; }
        }
    }

    public static class InputActionSetupExtensions
    {
        public static void AddBinding(this InputAction action, string path) =>
            action.bindings.Add(new Dictionary<string, string> { [""] = path });

        /// <summary>Only "2DVector"; its parts are named Up, Down, Left and Right.</summary>
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            var parts = new Dictionary<string, string>();
            action.bindings.Add(parts);
            return new CompositeSyntax(parts);
        }

        public struct CompositeSyntax
        {
            private readonly Dictionary<string, string> parts;
            internal CompositeSyntax(Dictionary<string, string> parts) { this.parts = parts; }
            public CompositeSyntax With(string name, string binding)
            {
                parts[name.ToLowerInvariant()] = binding;
                return this;
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }
}
