// Stand-in for Unity's UI components and events: state only, the host reads and presses them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public class UnityEvent {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) {
            listeners.Add(call);
        }

        public void Invoke() {
            foreach (UnityAction call in listeners.ToArray()) {
                call();
            }
        }

        internal UnityEvent Copy(Dictionary<Object, Object> copies) {
            var copy = new UnityEvent();
            copy.listeners.AddRange(listeners.Select(l => l.Target is Object t && copies.ContainsKey(t)
                ? (UnityAction)System.Delegate.CreateDelegate(typeof(UnityAction), copies[t], l.Method) : l));
            return copy;
        }
    }
}

namespace UnityEngine.UI {
    public class Graphic : MonoBehaviour {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Text : Graphic {
        public string text = "";
    }

    public class Image : Graphic {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour {
        public bool interactable = true;
    }

    public class Button : Selectable {
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : Selectable {
        string value = "";
        public string text { get => value; set => this.value = value ?? ""; }
    }
}
