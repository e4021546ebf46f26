/*
 * Stand-in for the engine's (UnityEngine) object model: objects, game objects, components,
 * transforms and scriptable objects, with the lifecycle a scene gives them. Prefabs (content
 * placeholders and InstantiateClone results) get no lifecycle calls; scene objects get Awake when a
 * component is added to an active object, Start before their first step, then FixedUpdate, Update
 * and LateUpdate every step, and OnDestroy. World steps the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Marks a private field that Instantiate copies, as public fields are.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>Base of everything the engine owns. False, and equal to null, once destroyed.</summary>
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a;
            bool bLive = b;
            if (!aLive || !bLive)
            {
                return !aLive && !bLive;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            // Equals compares references only, so a destroyed object is == null but not
            // Equals(null) here; Unity's Equals treats destroyed objects as == does.
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            // Gives the bare name, unlike Unity, whose ToString adds the type in parentheses.
            return name;
        }

        /// <summary>A scene copy of a game object with its children, or of a component's game object, or of an asset.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            switch (original)
            {
                case GameObject gameObject:
                    return (T)(Object)World.Clone(gameObject, false);
                case Component component:
                    GameObject copy = World.Clone(component.gameObject, false);
                    return (T)(Object)copy.GetComponents<Component>()[component.gameObject.IndexOf(component)];
                default:
                    // The asset copy is a shallow MemberwiseClone, so its reference fields share
                    // objects with the original; Unity copies the asset's serialized data instead.
                    T asset = (T)original.MemberwiseClone();
                    asset.name = original.name + "(Clone)";
                    return asset;
            }
        }

        /// <summary>As Instantiate, placed at the world position and rotation under the parent.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Instantiate(original);
            Transform placed = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (placed)
            {
                placed.SetParent(parent, true);
                placed.position = position;
                placed.rotation = rotation;
            }
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        /// <summary>Destroys the object at the end of the current step.</summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                World.DestroyLater(obj);
            }
        }

        /// <summary>Destroys the object at once.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }
    }

    /// <summary>A named object in the scene or in a prefab, holding components and child objects.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        /// <summary>Set on the root of a prefab; everything under it gets no lifecycle calls.</summary>
        internal bool prefabRoot;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            World.Register(this);
        }

        public GameObject() : this("New Game Object")
        {
        }

        public Transform transform { get; }

        /// <summary>The layer that physics queries filter by mask.</summary>
        public int layer;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>True when this object belongs to a prefab rather than to the scene.</summary>
        public bool isPrefab => transform.root.gameObject.prefabRoot;

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            // Only activation has an effect here, since this stub never calls OnEnable or
            // OnDisable; Unity calls them when objects or behaviours are switched on and off, when
            // components are added and before destroying.
            if (value)
            {
                World.AwakeTree(this);
            }
        }

        /// <summary>Sets the active flag without waking anything, while a copy is being built.</summary>
        internal void SetActiveQuietly(bool value)
        {
            active = value;
        }

        internal int IndexOf(Component component)
        {
            return components.IndexOf(component);
        }

        internal void Attach(Component component)
        {
            component.attachedTo = this;
            components.Add(component);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found && component)
                {
                    return found;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c).OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        private static void Collect<T>(GameObject gameObject, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !gameObject.activeSelf)
            {
                return;
            }
            found.AddRange(gameObject.GetComponents<T>());
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds a component; on an active scene object its Awake runs at once.</summary>
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            World.AwakeComponent(component);
            return component;
        }

        internal Component AddComponentQuietly(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            return component;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component component in components.ToArray())
            {
                World.CallDestroy(component);
                component.destroyed = true;
            }
            if (transform.parent != null)
            {
                transform.parent.children.Remove(transform);
            }
            destroyed = true;
            World.Unregister(this);
        }
    }

    /// <summary>A part of a game object.</summary>
    public class Component : Object
    {
        internal GameObject attachedTo;
        internal bool awoken;
        internal bool started;

        public GameObject gameObject => attachedTo;

        public Transform transform => attachedTo.transform;

        public override string name
        {
            get => attachedTo != null ? attachedTo.name : base.name;
            set
            {
                if (attachedTo != null)
                {
                    attachedTo.name = value;
                }
            }
        }

        public T GetComponent<T>() => attachedTo.GetComponent<T>();

        public T[] GetComponents<T>() => attachedTo.GetComponents<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => attachedTo.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInChildren<T>() => attachedTo.GetComponentInChildren<T>();

        /// <summary>The first such component on this object or one of its parents.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform at = transform; at != null; at = at.parent)
            {
                // Parents are searched whether active or not; Unity's GetComponentInParent without
                // includeInactive passes over inactive objects.
                T found = at.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        internal override void DestroyNow()
        {
            // Destroying a Transform is silently ignored here, while Unity refuses it with an
            // error.
            if (this is Transform)
            {
                return;
            }
            World.CallDestroy(this);
            attachedTo.components.Remove(this);
            destroyed = true;
        }
    }

    /// <summary>A component that can be switched off; a disabled one gets no lifecycle calls.</summary>
    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>Base of script components.</summary>
    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>An asset that holds data and lives outside the scene.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T made = (T)Activator.CreateInstance(typeof(T), true);
            // Unity leaves a new ScriptableObject's name empty and calls its Awake and OnEnable;
            // this stub names it after the type and calls neither.
            made.name = typeof(T).Name;
            return made;
        }
    }

    /// <summary>Position, rotation and scale, relative to the parent.</summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>The child with that name at any depth, or null.</summary>
        public Transform FindDeep(string childName)
        {
            foreach (Transform child in children)
            {
                if (child.name == childName)
                {
                    return child;
                }
                Transform deeper = child.FindDeep(childName);
                if (deeper != null)
                {
                    return deeper;
                }
            }
            return null;
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 up => rotation * Vector3.up;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        private static float Divide(float value, float by)
        {
            return Math.Abs(by) < 1e-8f ? 0f : value / by;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform at = this; at != null; at = at.parentTransform)
            {
                if (ReferenceEquals(at, other))
                {
                    return true;
                }
            }
            return false;
        }

        internal void SetParentQuietly(Transform newParent)
        {
            parentTransform = newParent;
            newParent.children.Add(this);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasLive = gameObject.activeInHierarchy && !gameObject.isPrefab;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            if (gameObject.isPrefab)
            {
                World.UnregisterTree(gameObject);
            }
            else if (!wasLive)
            {
                World.AwakeTree(gameObject);
            }
        }
    }

    public static class Time
    {
        /// <summary>Seconds of game time since the world was last reset.</summary>
        public static float time { get; internal set; }

        public static float fixedDeltaTime => World.StepLength;

        /// <summary>
        /// Always one fixed step here, even in Update; outside FixedUpdate, Unity's deltaTime is
        /// the real length of the last frame.
        /// </summary>
        public static float deltaTime => World.StepLength;
    }

    /// <summary>
    /// The scene and its clock: every step runs the lifecycle, physics and the deferred destroys.
    /// The host and the tests drive it; the game's stand-in code never steps it itself.
    /// </summary>
    public static class World
    {
        public const float StepLength = 0.02f;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Errors thrown by components' lifecycle calls, which the step catches and logs as the engine does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>Every live scene object (not prefabs).</summary>
        public static IEnumerable<GameObject> Objects => objects.Where(o => o && !o.isPrefab).ToArray();

        internal static void Register(GameObject gameObject)
        {
            objects.Add(gameObject);
        }

        internal static void Unregister(GameObject gameObject)
        {
            objects.Remove(gameObject);
        }

        /// <summary>Turns a scene object into a prefab: it keeps its parts and gets no lifecycle calls.</summary>
        public static GameObject MakePrefab(GameObject gameObject)
        {
            gameObject.prefabRoot = true;
            UnregisterTree(gameObject);
            return gameObject;
        }

        /// <summary>Takes an object and its children off the scene's list, once they belong to a prefab.</summary>
        internal static void UnregisterTree(GameObject gameObject)
        {
            objects.Remove(gameObject);
            foreach (Transform child in gameObject.transform.children)
            {
                UnregisterTree(child.gameObject);
            }
        }

        /// <summary>A prefab copy of an object: it gets no lifecycle calls.</summary>
        public static GameObject ClonePrefab(GameObject original)
        {
            return Clone(original, true);
        }

        /// <summary>Runs one fixed step of 0.02 s.</summary>
        public static void Step()
        {
            List<Component> live = LiveComponents();
            foreach (Component component in live.Where(c => !c.started))
            {
                component.started = true;
                Call(component, "Start");
            }
            Each("FixedUpdate");
            Physics.Simulate(StepLength);
            Each("Update");
            Each("LateUpdate");
            Time.time += StepLength;
            FlushDestroys();
        }

        /// <summary>Runs as many steps as fit in the given seconds.</summary>
        public static void Run(float seconds)
        {
            int steps = (int)Math.Round(seconds / StepLength);
            for (int i = 0; i < steps; i++)
            {
                Step();
            }
        }

        /// <summary>Destroys every scene object and sets the clock back to 0.</summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (gameObject && !gameObject.isPrefab && gameObject.transform.parent == null)
                {
                    gameObject.DestroyNow();
                }
            }
            pendingDestroys.Clear();
            Errors.Clear();
            Time.time = 0f;
        }

        private static void Each(string method)
        {
            foreach (Component component in LiveComponents())
            {
                if (component.started)
                {
                    Call(component, method);
                }
            }
        }

        private static List<Component> LiveComponents()
        {
            List<Component> live = new List<Component>();
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (gameObject && gameObject.activeInHierarchy && !gameObject.isPrefab)
                {
                    live.AddRange(gameObject.components.Where(IsLive));
                }
            }
            return live;
        }

        private static bool IsLive(Component component)
        {
            return component && (!(component is Behaviour behaviour) || behaviour.enabled) && component.gameObject.activeInHierarchy;
        }

        internal static void DestroyLater(Object obj)
        {
            if (!pendingDestroys.Contains(obj))
            {
                pendingDestroys.Add(obj);
            }
        }

        private static void FlushDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object next = pendingDestroys[0];
                pendingDestroys.RemoveAt(0);
                Object.DestroyImmediate(next);
            }
        }

        internal static void AwakeComponent(Component component)
        {
            if (component.awoken || !component.gameObject.activeInHierarchy || component.gameObject.isPrefab)
            {
                return;
            }
            component.awoken = true;
            Call(component, "Awake");
        }

        internal static void AwakeTree(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy || gameObject.isPrefab)
            {
                return;
            }
            foreach (Component component in gameObject.components.ToArray())
            {
                AwakeComponent(component);
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                AwakeTree(child.gameObject);
            }
        }

        internal static void CallDestroy(Component component)
        {
            if (component.awoken)
            {
                Call(component, "OnDestroy");
            }
        }

        private static void Call(Component component, string method)
        {
            Type type = component.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type at = type; at != null && info == null; at = at.BaseType)
                {
                    info = at.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, method)] = info;
            }
            if (info == null)
            {
                return;
            }
            try
            {
                info.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Errors.Add(e.InnerException);
                Console.Error.WriteLine($"[Error: engine] {component.GetType().Name}.{method}: {e.InnerException}");
            }
        }

        /// <summary>
        /// Copies a game object with its children and components. Public and [SerializeField]
        /// fields are copied; references into the copied hierarchy point at the copies.
        /// </summary>
        internal static GameObject Clone(GameObject original, bool asPrefab)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject copy = CopyTree(original, null, map, pairs);
            copy.name = original.name + "(Clone)";
            copy.prefabRoot = asPrefab;
            if (asPrefab)
            {
                UnregisterTree(copy);
            }
            foreach ((Component from, Component to) in pairs)
            {
                CopyFields(from, to, map);
            }
            AwakeTree(copy);
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject copy = new GameObject(original.name) { layer = original.layer };
            copy.SetActiveQuietly(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.SetParentQuietly(parent);
            }
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components)
            {
                if (component is Transform || !component)
                {
                    continue;
                }
                Component made = copy.AddComponentQuietly(component.GetType());
                map[component] = made;
                pairs.Add((component, made));
            }
            foreach (Transform child in original.transform.children)
            {
                CopyTree(child.gameObject, copy.transform, map, pairs);
            }
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool copied = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (!copied || field.IsInitOnly || field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        copy.SetValue(Remap(array.GetValue(i), map), i);
                    }
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(Remap(item, map));
                    }
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Namespace != "UnityEngine")
            {
                object boxed = Activator.CreateInstance(type);
                CopyFields(value, boxed, map);
                return boxed;
            }
            // Other reference values, such as plain class instances or dictionaries, are shared
            // between original and copy here; Unity gives the copy its own instance of each
            // [Serializable] class field and leaves types it cannot serialize, such as
            // dictionaries, out.
            return value;
        }
    }

}
