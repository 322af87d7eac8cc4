// A plain stand-in for the Unity engine, not the engine: objects, components and the hierarchy.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies the object, its components and its children, and places the copy last under the parent.
        /// </summary>
        public static GameObject Instantiate(GameObject _original, Transform _parent) {
            GameObject copy = new GameObject(_original.name + "(Clone)");
            copy.activeSelf = _original.activeSelf;
            copy.transform.localPosition = _original.transform.localPosition;
            copy.transform.localEulerAngles = _original.transform.localEulerAngles;
            copy.transform.localScale = _original.transform.localScale;
            copy.transform.SetParent(_parent);
            foreach (Component component in _original.components) {
                copy.Attach(component.Copy());
            }
            for (int i = 0; i < _original.transform.childCount; i++) {
                Instantiate(_original.transform.GetChild(i).gameObject, copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Destroying is done at the end of the frame.
        /// </summary>
        public static void Destroy(GameObject _object) {
            Engine.destroyed.Add(_object);
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class GameObject : Object
    {
        public Transform transform;
        public bool activeSelf { get; internal set; } = true;
        internal List<Component> components = new List<Component>();

        public GameObject(string _name = "GameObject") {
            name = _name;
            transform = new Transform();
            transform.gameObject = this;
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes in this stub. Unity also sends OnDisable or OnEnable to the
        /// object's enabled scripts when it is deactivated or activated.
        /// </summary>
        public void SetActive(bool _value) {
            activeSelf = _value;
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            Attach(component);
            return component;
        }

        /// <summary>
        /// This stub sends Awake and OnEnable even to an inactive object. Unity waits until the
        /// object is first active.
        /// </summary>
        internal void Attach(Component _component) {
            _component.gameObject = this;
            components.Add(_component);
            _component.Send("Awake");
            _component.Send("OnEnable");
        }

        public T GetComponent<T>() where T : Component {
            foreach (Component component in components) {
                if (component is T found) {
                    return found;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Looks on this object first, then down its children.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++) {
                found = transform.GetChild(i).GetComponentInChildren<T>();
            }
            return found;
        }

        internal virtual Component Copy() {
            // A shallow copy: references to objects inside the copied hierarchy still point at the
            // original's objects. Unity remaps such references to the copies.
            return (Component)MemberwiseClone();
        }

        /// <summary>
        /// Calls a message such as Update by name, private or not, as Unity does.
        /// </summary>
        internal void Send(string _message) {
            GetType().GetMethod(_message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(this, null);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override Component Copy() {
            MonoBehaviour copy = (MonoBehaviour)base.Copy();
            copy.started = false;
            return copy;
        }

        public void InvokeRepeating(string _methodName, float _time, float _repeatRate) {
            Engine.invokes.Add(new Engine.Invocation { target = this, method = _methodName, next = Engine.time + _time, rate = _repeatRate });
        }

        public void CancelInvoke(string _methodName) {
            Engine.invokes.RemoveAll(invocation => invocation.target == this && invocation.method == _methodName);
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent { get; private set; }
        private List<Transform> children = new List<Transform>();

        /// <summary>
        /// The parent's position plus the local one: scale is left to the scripts.
        /// </summary>
        public Vector3 position {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public int childCount => children.Count;

        public Transform GetChild(int _index) {
            return children[_index];
        }

        public int GetSiblingIndex() {
            return parent == null ? 0 : parent.children.IndexOf(this);
        }

        public void SetParent(Transform _parent) {
            parent?.children.Remove(this);
            parent = _parent;
            parent?.children.Add(this);
        }
    }
}
