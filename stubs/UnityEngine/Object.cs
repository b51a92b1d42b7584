// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and the scene,
// with the engine's null rule for destroyed objects, and the frame loop that the host plays.
// Plain code written from what the plugin calls; it is not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal bool kept;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            return Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            // Compares references only, so a destroyed object does not equal null here, whereas
            // Unity's Equals, like its ==, treats a destroyed object as equal to null.
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static bool Dead(Object target)
        {
            return ReferenceEquals(target, null) || target.destroyed;
        }

        /// <summary>Carried out at the end of the frame.</summary>
        public static void Destroy(Object target)
        {
            Engine.pending.Add(target);
        }

        public static void DestroyImmediate(Object target)
        {
            if (Dead(target))
            {
                return;
            }

            target.destroyed = true;
            target.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Only the given object is marked, and UnloadScene reads the mark on root GameObjects,
            // so passing a component keeps nothing in this stub; Unity keeps that component's
            // GameObject and its hierarchy.
            target.kept = true;
        }

        /// <summary>Components of type T on active objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched, so FindObjectsOfType<GameObject>() is always empty in
            // this stub, unlike Unity, which returns the active game objects.
            return GameObject.all.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, position, rotation, null);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject copy = Copy(original, parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return Engine.Awaken(copy);
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            return Instantiate(original, parent, false);
        }

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            GameObject copy = Copy(original, null);
            if (worldPositionStays)
            {
                copy.transform.localPosition = original.transform.position;
                copy.transform.localRotation = original.transform.rotation;
            }

            copy.transform.SetParent(parent, worldPositionStays);
            return Engine.Awaken(copy);
        }

        /// <summary>
        /// Copies the hierarchy and its components; fields that point into the original hierarchy
        /// are pointed at the copy, as the engine does.
        /// </summary>
        private static GameObject Copy(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = original.Clone(map);
            copy.name += "(Clone)";
            foreach (Component component in map.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Only a field that holds an Object directly is redirected to the copy;
                        // Unity also redirects such references held inside serialized lists and
                        // arrays.
                        if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                    }
                }
            }

            copy.transform.SetParent(parent, false);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] types) : this(name, true, 0)
        {
            Transform transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (Type type in types.Where(type => !typeof(Transform).IsAssignableFrom(type)))
            {
                AddComponent(type);
            }
        }

        private GameObject(string name, bool active, int layer)
        {
            this.name = name;
            activeSelf = active;
            this.layer = layer;
            all.Add(this);
        }

        public int layer;

        public bool activeSelf { get; private set; }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Transform transform => (Transform)components[0];

        public void SetActive(bool value)
        {
            // Only the flag changes here: no OnEnable or OnDisable is sent, and a behaviour first
            // made active gets Awake at the next PlayFrame, whereas Unity calls Awake and OnEnable
            // during SetActive.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                Engine.Awake(behaviour);
            }

            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }

            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        internal GameObject Clone(Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(name, activeSelf, layer);
            map[this] = copy;
            foreach (Component component in components)
            {
                map[component] = component.CloneInto(copy);
            }

            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone(map).transform.SetParent(copy.transform, false);
            }

            return copy;
        }

        internal override void OnDestroyed()
        {
            transform.parent?.children.Remove(transform);
            all.Remove(this);
            foreach (Transform child in transform.children.ToArray())
            {
                DestroyImmediate(child.gameObject);
            }

            // The transform goes last and stays in the list, so that the object keeps its place.
            foreach (Component component in components.Skip(1).ToArray())
            {
                DestroyImmediate(component);
            }

            transform.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal Component CloneInto(GameObject owner)
        {
            // MemberwiseClone copies every field as it stands, private and non-serialized ones
            // too, and a list or array field ends up as the same instance in copy and original;
            // Unity copies serialized fields deeply and starts the others afresh.
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            owner.components.Add(copy);
            copy.Fresh();
            return copy;
        }

        /// <summary>Clears what a copy must not share with its original.</summary>
        internal virtual void Fresh()
        {
        }

        internal override void OnDestroyed()
        {
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so setting it sends nothing, unlike Unity's enabled property, which calls
        /// OnEnable or OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal override void Fresh()
        {
            awoken = false;
            started = false;
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            if (awoken)
            {
                Engine.Send(this, "OnDestroy");
            }
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? local : parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(localRotation) * ((parent == null ? point : parent.InverseTransformPoint(point)) - localPosition);
            return Divide(local, localScale);
        }

        /// <summary>True for the transform itself too, as in the engine.</summary>
        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == other)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 oldPosition = position;
            Quaternion oldRotation = rotation;
            Vector3 oldScale = lossyScale;
            parent?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = oldPosition;
                rotation = oldRotation;
                localScale = parent == null ? oldScale : Divide(oldScale, parent.lossyScale);
            }
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        }

        internal override void Fresh()
        {
            parentTransform = null;
            children = new List<Transform>();
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 pivot;
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    /// <summary>
    /// Camera.main here takes the first enabled camera on an active object and ignores tags;
    /// Unity's takes the first enabled camera tagged MainCamera.
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>The enabled camera of an active object.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(camera => camera.enabled);
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> loadable = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return loadable.TryGetValue(path, out Object found) ? found as T : null;
        }

        /// <summary>Stand-in only: what a host puts under a resource path.</summary>
        public static void Add(string path, Object resource)
        {
            loadable[path] = resource;
        }
    }

    /// <summary>Stand-in only: the engine's frame loop and scene change, played by the host.</summary>
    public static class Engine
    {
        internal static readonly List<Object> pending = new List<Object>();

        /// <summary>
        /// Advances Time, then on live behaviours of active objects calls Awake (once), Start
        /// (once) and Update, then LateUpdate, then carries out the frame's Destroy calls.
        /// </summary>
        public static void PlayFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour behaviour in Live())
            {
                if (!Running(behaviour))
                {
                    continue;
                }

                // Start and Update run per behaviour in turn, so one behaviour's Update can come
                // before another's Start in the same frame; Unity calls every pending Start before
                // any Update of that frame.
                Awake(behaviour);
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }

                if (Running(behaviour))
                {
                    Send(behaviour, "Update");
                }
            }

            foreach (MonoBehaviour behaviour in Live())
            {
                if (Running(behaviour))
                {
                    Send(behaviour, "LateUpdate");
                }
            }

            while (pending.Count > 0)
            {
                Object target = pending[0];
                pending.RemoveAt(0);
                Object.DestroyImmediate(target);
            }
        }

        /// <summary>Destroys every root object that is not kept with DontDestroyOnLoad.</summary>
        public static void UnloadScene()
        {
            foreach (GameObject root in GameObject.all.Where(go => go.transform.parent == null && !go.kept).ToList())
            {
                Object.DestroyImmediate(root);
            }
        }

        private static List<MonoBehaviour> Live()
        {
            return Object.FindObjectsOfType<MonoBehaviour>().ToList();
        }

        private static bool Running(MonoBehaviour behaviour)
        {
            return behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
        }

        internal static GameObject Awaken(GameObject root)
        {
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(false))
            {
                Awake(behaviour);
            }

            return root;
        }

        internal static void Send(MonoBehaviour behaviour, string message)
        {
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(behaviour, null);
                    return;
                }
            }
        }
    }
}
