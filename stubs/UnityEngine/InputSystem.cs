// Stand-in for the Unity engine's input system, written for this project: actions bound to keyboard keys, and
// the host's entries to press and release a key by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    public class InputActionMap
    {
        private readonly List<InputAction> actions = new List<InputAction>();

        /// <summary>
        /// The name is ignored here, while Unity stores it as the map's name.
        /// </summary>
        public InputActionMap(string name) { }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Button, string binding = null)
        {
            InputAction action = new InputAction(type);
            if (binding != null) action.AddBinding(binding);
            actions.Add(action);
            return action;
        }

        public void Enable()
        {
            foreach (InputAction action in actions) action.Enable();
        }

        public void Disable()
        {
            foreach (InputAction action in actions) action.Disable();
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly object value;
            internal CallbackContext(object value) { this.value = value; }
            public T ReadValue<T>() { return (T)value; }
        }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        private readonly InputActionType type;
        private readonly List<string> keys = new List<string>();
        private readonly List<Dictionary<string, string>> composites = new List<Dictionary<string, string>>();
        private Vector2 value;

        internal InputAction(InputActionType type) { this.type = type; }

        internal static string Key(string path) { return path.Substring(path.LastIndexOf('/') + 1); }

        internal void AddBinding(string path) { keys.Add(Key(path)); }

        // A 2D vector from the parts Up, Down, Left and Right.
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            Dictionary<string, string> parts = new Dictionary<string, string>();
            composites.Add(parts);
            return new CompositeSyntax(parts);
        }

        public void Enable()
        {
            if (!Keyboard.enabled.Contains(this)) Keyboard.enabled.Add(this);
        }

        public void Disable()
        {
            Keyboard.enabled.Remove(this);
        }

        // A button is performed on press; a vector when it changes to non-zero, and canceled back at zero.
        internal void KeyChanged(string key, bool down)
        {
            if (type == InputActionType.Button)
            {
                // A button never raises canceled here, while Unity raises canceled when the bound
                // key is released.
                if (down && keys.Contains(key)) performed?.Invoke(new CallbackContext(1f));
                return;
            }
            Vector2 next = Vector2.zero;
            foreach (Dictionary<string, string> parts in composites)
            {
                Vector2 v = new Vector2(Held(parts, "Right") - Held(parts, "Left"), Held(parts, "Up") - Held(parts, "Down")).normalized;
                if (v.x * v.x + v.y * v.y > next.x * next.x + next.y * next.y) next = v;
            }
            if (next == value) return;
            value = next;
            if (next == Vector2.zero) canceled?.Invoke(new CallbackContext(next));
            else performed?.Invoke(new CallbackContext(next));
        }

        private static float Held(Dictionary<string, string> parts, string part)
        {
            return parts.TryGetValue(part, out string key) && Keyboard.held.Contains(key) ? 1f : 0f;
        }
    }

    public struct CompositeSyntax
    {
        private readonly Dictionary<string, string> parts;
        internal CompositeSyntax(Dictionary<string, string> parts) { this.parts = parts; }

        public CompositeSyntax With(string part, string path)
        {
            parts[part] = InputAction.Key(path);
            return this;
        }
    }

    public static class Keyboard
    {
        internal static readonly HashSet<string> held = new HashSet<string>();
        internal static readonly List<InputAction> enabled = new List<InputAction>();

        // (host) Presses a key by name, such as "d", "space" or "leftArrow".
        public static void Press(string key)
        {
            if (held.Add(key)) Changed(key, true);
        }

        // (host) Releases a key by name.
        public static void Release(string key)
        {
            if (held.Remove(key)) Changed(key, false);
        }

        private static void Changed(string key, bool down)
        {
            foreach (InputAction action in enabled.ToArray()) action.KeyChanged(key, down);
        }

        internal static void Clear()
        {
            held.Clear();
            enabled.Clear();
        }
    }
}
