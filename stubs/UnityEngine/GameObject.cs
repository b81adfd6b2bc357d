// Stand-in for the Unity engine: GameObject, its components, activity and tree cloning.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private List<Component> _components = new List<Component>();
        private Transform _transform;
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            _transform = new Transform();
            _transform.Attach(this);
            _components.Add(_transform);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return _transform; }
        }

        /// <summary>
        /// Any int is stored in this stub, while Unity accepts only layers 0 to 31 and reports an
        /// error for any other value.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            Refresh();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // UI parts and canvases need a RectTransform, which replaces the plain Transform as in
            // Unity.
            if (componentType == typeof(RectTransform) || typeof(UIBehaviour).IsAssignableFrom(componentType) ||
                componentType == typeof(Canvas))
            {
                UseRectTransform();
                if (componentType == typeof(RectTransform))
                {
                    return _transform;
                }
            }
            // RequireComponent attributes are not read here, so no required component is added
            // first, unlike Unity, which adds them before the requested one.
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.Attach(this);
            _components.Add(component);
            (component as MonoBehaviour)?.Refresh();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default;
        }

        /// <summary>Searches this object and then its parents; inactive objects only when asked.</summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        /// <summary>This object first, then its children depth first; the list is cleared first.</summary>
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(includeInactive, result);
        }

        private void Collect<T>(bool includeInactive, List<T> result)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in _components)
            {
                if (c is T found)
                {
                    result.Add(found);
                }
            }
            foreach (Transform child in _transform.Children)
            {
                child.gameObject.Collect(includeInactive, result);
            }
        }

        /// <summary>
        /// Brings every behaviour of this tree up to date with its activity: Awake on first
        /// activation, then OnEnable or OnDisable when it starts or stops being active and enabled.
        /// </summary>
        internal void Refresh()
        {
            for (int i = 0; i < _components.Count; i++)
            {
                (_components[i] as MonoBehaviour)?.Refresh();
            }
            foreach (Transform child in _transform.Children.ToArray())
            {
                child.gameObject.Refresh();
            }
        }

        internal void RemoveComponent(Component component)
        {
            _components.Remove(component);
        }

        internal override void Teardown()
        {
            if (IsDestroyed)
            {
                return;
            }
            _transform.Attach(null, false);
            TeardownTree();
        }

        private void TeardownTree()
        {
            foreach (Component c in _components.ToArray())
            {
                c.Teardown();
            }
            foreach (Transform child in _transform.Children.ToArray())
            {
                child.gameObject.TeardownTree();
            }
            base.Teardown();
        }

        private void UseRectTransform()
        {
            if (_transform is RectTransform)
            {
                return;
            }
            Transform old = _transform;
            var rect = new RectTransform();
            rect.Attach(this);
            rect.TakeOver(old);
            _components[_components.IndexOf(old)] = rect;
            _transform = rect;
            old.Teardown();
            Live.Remove(old);
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = (GameObject)source.ShallowCopy();
            copy._components = new List<Component>();
            map[source] = copy;
            foreach (Component c in source._components)
            {
                var cc = (Component)c.ShallowCopy();
                cc.Attach(copy);
                copy._components.Add(cc);
                map[c] = cc;
            }
            copy._transform = (Transform)map[source._transform];
            foreach (Transform child in source._transform.Children)
            {
                CloneTree(child.gameObject, map).transform.Attach(copy._transform, false);
            }
            return copy;
        }

        /// <summary>
        /// Re-points component fields that refer to objects of the source tree to their copies, as
        /// Unity does when it instantiates; other fields stay shared with the source.
        /// </summary>
        internal static void RemapFields(Dictionary<Object, Object> map)
        {
            // Only fields that directly hold an engine object are re-pointed, so arrays and lists
            // of objects keep pointing into the source tree, unlike Unity, which re-points
            // references inside them too; and every field is carried over by the shallow copy,
            // serialized or not, while Unity's copy brings only serialized fields.
            foreach (Object copy in map.Values)
            {
                if (!(copy is Component) || copy is Transform)
                {
                    continue;
                }
                for (Type t = copy.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(copy) is Object value &&
                            map.TryGetValue(value, out Object mapped))
                        {
                            f.SetValue(copy, mapped);
                        }
                    }
                }
            }
        }
    }
}
