// Stand-in for the Unity engine: the base of every engine object, with the registry of live
// objects, cloning (Instantiate) and destruction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        // Live objects in creation order; Resources and Physics answer from this list.
        internal static readonly List<Object> Live = new List<Object>();
        private static int s_nextId;

        private string _name = "";
        private int _id;
        private bool _destroyed;

        public Object()
        {
            Register();
        }

        public string name
        {
            get { return NameCore; }
            set { NameCore = value; }
        }

        internal virtual string NameCore
        {
            get { return _name; }
            set { _name = value; }
        }

        internal bool IsDestroyed
        {
            get { return _destroyed; }
        }

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.Register();
            return copy;
        }

        internal void Register()
        {
            _id = ++s_nextId;
            _destroyed = false;
            Live.Add(this);
        }

        // Marks the object dead; GameObject and Component first take their parts down.
        internal virtual void Teardown()
        {
            _destroyed = true;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null;
            bool yNull = (object)y == null;
            if (xNull && yNull)
            {
                return true;
            }
            // As in Unity, a destroyed object equals null while two live references compare by
            // identity.
            if (yNull)
            {
                return x._destroyed;
            }
            if (xNull)
            {
                return y._destroyed;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && _destroyed;
        }

        public override int GetHashCode()
        {
            return _id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // There are no scenes to unload, so every object already lives on.
        }

        // Destruction is immediate, so a destroyed object equals null as soon as the call returns.
        public static void Destroy(Object obj)
        {
            DestroyImmediate(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            // Unity refuses to destroy a Transform on its own; its GameObject has to go.
            if (obj == null || obj is Transform)
            {
                return;
            }
            obj.Teardown();
            Live.RemoveAll(o => o._destroyed);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, t =>
            {
                Transform source = SourceTransform(original);
                t.localPosition = source.position;
                t.localRotation = source.rotation;
            });
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return Clone(original, t =>
            {
                if (worldPositionStays)
                {
                    Transform source = SourceTransform(original);
                    t.localPosition = source.position;
                    t.localRotation = source.rotation;
                }
                t.Attach(parent, worldPositionStays);
            });
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clone(original, t =>
            {
                t.position = position;
                t.rotation = rotation;
            });
        }

        private static Transform SourceTransform(Object original)
        {
            return original is GameObject go ? go.transform : ((Component)original).transform;
        }

        /// <summary>
        /// Copies a GameObject tree (or the tree of a component's GameObject) with a shallow copy
        /// of every component; fields that point into the source tree are re-pointed to the copy.
        /// The copy is placed before its behaviours wake, so under an inactive parent they do not.
        /// </summary>
        private static T Clone<T>(T original, Action<Transform> place) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (T)original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = GameObject.CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            place(clone.transform);
            GameObject.RemapFields(map);
            clone.Refresh();
            return (T)map[original];
        }
    }

    public static class Resources
    {
        /// <summary>Every live (not destroyed) object of the type, active or not, in creation order.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Live.OfType<T>().ToArray();
        }
    }
}
