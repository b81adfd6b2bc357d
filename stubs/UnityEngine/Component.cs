// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour with Unity's messages
// (Awake, OnEnable, OnDisable, OnDestroy) found by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject.transform; }
        }

        internal override string NameCore
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        internal virtual void Attach(GameObject owner)
        {
            _gameObject = owner;
        }

        internal override void Teardown()
        {
            _gameObject.RemoveComponent(this);
            base.Teardown();
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentInParent<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            _gameObject.GetComponentsInChildren(includeInactive, result);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                (this as MonoBehaviour)?.Refresh();
            }
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && gameObject.activeInHierarchy; }
        }
    }

    /// <summary>
    /// Unity's messages are private methods found by name on the most derived type first. Update
    /// and LateUpdate are left to the game program, which calls them on active behaviours.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages =
            new Dictionary<(Type, string), MethodInfo>();

        private bool _awoken;
        private bool _live;

        internal override void Attach(GameObject owner)
        {
            base.Attach(owner);
            _awoken = false;
            _live = false;
        }

        internal void Refresh()
        {
            if (IsDestroyed || !gameObject.activeInHierarchy && !_live)
            {
                return;
            }
            if (!_awoken)
            {
                _awoken = true;
                Send("Awake");
            }
            bool live = isActiveAndEnabled && !IsDestroyed;
            if (live != _live)
            {
                _live = live;
                Send(live ? "OnEnable" : "OnDisable");
            }
        }

        internal override void Teardown()
        {
            if (_live)
            {
                _live = false;
                Send("OnDisable");
            }
            // As in Unity, OnDestroy only reaches a behaviour that woke.
            if (_awoken)
            {
                Send("OnDestroy");
            }
            base.Teardown();
        }

        private void Send(string message)
        {
            MethodInfo method = FindMessage(GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                // A message's exception reaches the caller here, so an error in Awake, OnEnable,
                // OnDisable or OnDestroy escapes AddComponent, SetActive, enabled or Destroy;
                // Unity instead logs such exceptions and carries on.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (s_messages.TryGetValue((type, message), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                             BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            s_messages[(type, message)] = found;
            return found;
        }
    }
}
