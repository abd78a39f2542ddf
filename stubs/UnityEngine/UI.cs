// Stand-in for Unity's UI and event types (UnityEngine.UI, UnityEngine.Events), not Unity itself:
// plain state with the members the game's scripts and the host call; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Only listeners added through AddListener are kept here. Unity's UnityEvent also calls
    /// persistent listeners set up in the Inspector, which this stub has no way to hold.
    /// </summary>
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (var call in listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : Behaviour
    {
        string value = string.Empty;

        public string text
        {
            get { return value; }
            set { this.value = value ?? string.Empty; }
        }
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
        public bool interactable { get; set; } = true;
    }

    /// <summary>Setting isOn to a new value raises onValueChanged.</summary>
    public class Toggle : Behaviour
    {
        bool on;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    /// <summary>Setting value to a new option raises onValueChanged; with no options it is ignored.</summary>
    public class Dropdown : Behaviour
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        int selected;

        public List<OptionData> options { get; } = new List<OptionData>();
        public Text captionText { get; set; }
        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        public int value
        {
            get { return selected; }
            set
            {
                if (value == selected || options.Count == 0)
                {
                    return;
                }
                selected = Mathf.Clamp(value, 0, options.Count - 1);
                // Only the caption text is refreshed here. Unity's Dropdown also shows the
                // option's image in captionImage, which this stub and its OptionData lack.
                if (captionText)
                {
                    captionText.text = options[selected].text;
                }
                onValueChanged.Invoke(selected);
            }
        }
    }
}
