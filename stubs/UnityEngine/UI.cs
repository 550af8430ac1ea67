// Stand-in for Unity's UI (UnityEngine.UI) and events: plain holders of their state, nothing is drawn.
// As in Unity, setting a control's value calls the listeners that the scene wired to it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public class UnityEvent {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() => listeners.ForEach(l => l());
    }

    public class UnityEvent<T0> {
        readonly List<Action<T0>> listeners = new List<Action<T0>>();
        public void AddListener(Action<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) => listeners.ForEach(l => l(arg));
    }
}

namespace UnityEngine.UI {
    using UnityEngine.Events;

    public class Graphic : Behaviour {
        public Color color = Color.white;
    }

    public class Text : Graphic {
        public string text = "";
    }

    public class Image : Graphic {
        public Sprite sprite;
    }

    public class Selectable : Behaviour {
        public bool interactable = true;
    }

    public class Button : Selectable {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool isOn { get => on; set { if (on != value) { on = value; onValueChanged.Invoke(value); } } }
    }

    public class Slider : Selectable {
        float current;
        public float minValue, maxValue = 1;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float value {
            get => current;
            set { value = Mathf.Clamp(value, minValue, maxValue); if (current != value) { current = value; onValueChanged.Invoke(value); } }
        }
    }

    public class Dropdown : Selectable {
        int current;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        /// <summary>
        /// Takes any int, unlike Unity's Dropdown, which clamps value to the range of its options
        /// list.
        /// </summary>
        public int value { get => current; set { if (current != value) { current = value; onValueChanged.Invoke(value); } } }
    }

    public class InputField : Selectable {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }
}
