// Stand-in for the Unity engine and its input system: components, game objects, and devices whose
// presses and scrolls the host's part sets for one frame.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public class GameObject
    {
        public GameObject(string name)
        {
        }

        public void SetActive(bool value)
        {
        }

        /// <summary>Creates the component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        LeftArrow,
        RightArrow,
    }

    /// <summary>A device with one button control per button, made when first asked for.</summary>
    public abstract class ButtonDevice<TButton>
    {
        private readonly Dictionary<TButton, ButtonControl> _controls = new();

        public ButtonControl this[TButton button] =>
            _controls.TryGetValue(button, out var control) ? control : _controls[button] = new ButtonControl();
    }

    public class Keyboard : ButtonDevice<Key>
    {
        public static Keyboard current { get; set; }
    }

    public class Gamepad : ButtonDevice<GamepadButton>
    {
        public static Gamepad current { get; set; }
    }

    public class Mouse
    {
        public static Mouse current { get; set; }

        public Vector2Control scroll { get; } = new();
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum GamepadButton
    {
        DpadLeft,
        DpadRight,
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool wasPressedThisFrame { get; set; }
    }

    public class Vector2Control
    {
        public Vector2 value { get; set; }

        public Vector2 ReadValue() => value;
    }
}
