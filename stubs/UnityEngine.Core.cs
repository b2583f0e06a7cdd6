// Stand-in for the engine's core object model (UnityEngine Object, GameObject, components, Transform): not the real engine.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public enum Space
    {
        World = 0, Self = 1
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0, DontRequireReceiver = 1
    }

    public class Object
    {
        static int lastId;
        internal int instanceId = NextId();
        internal string objName = "";
        internal bool destroyed;

        // A component's name is its GameObject's.
        Object Named => this is Component c && c.go != null ? c.go : this;

        public string name { get => Named.objName; set => Named.objName = value; }

        internal static int NextId() => Interlocked.Increment(ref lastId);
        static bool IsDead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsDead(o);

        // Like the engine: a destroyed object compares equal to null, two live objects by reference.
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return IsDead(a) && IsDead(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => (other == null || other is Object) && this == (other as Object);
        public override int GetHashCode() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        internal Object ShallowCopy() => (Object)MemberwiseClone();
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity);

        // Inside a frame the object goes at the end of the frame (or after t seconds); outside a frame at once.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsDead(obj) && (t > 0f || EngineLoop.inFrame))
            {
                EngineLoop.ScheduleDestroy(obj, t);
            }
            else
            {
                EngineLoop.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // Unity applies DontDestroyOnLoad only to root objects and logs a warning for a
                // child, while this stub marks the root of the given object's hierarchy, so a
                // child keeps its whole tree across scenes.
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        // Components (or GameObjects) on live GameObjects that are active in the hierarchy.
        public static T[] FindObjectsOfType<T>() where T : Object
            => EngineLoop.objects.Where(g => g.Running).SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool dontDestroyOnLoad;
        internal bool isPrefab;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            objName = name;
            // Every new object gets a RectTransform here, so GetComponent<RectTransform>() finds
            // one on any object, while Unity gives a plain Transform to objects that are not UI.
            Attach(new RectTransform());
            EngineLoop.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is taken as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = value; }
        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy => activeSelfValue && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

        // Part of the scene (not destroyed, not inside a prefab asset).
        internal bool InScene => !destroyed && !transform.root.gameObject.isPrefab;

        // In the scene and active: gets engine messages and is found by the Find functions.
        internal bool Running => InScene && activeInHierarchy;

        public void SetActive(bool value)
        {
            activeSelfValue = value;
            EngineLoop.Refresh(this);
        }

        public bool CompareTag(string tag) => tagValue == tag;

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                EngineLoop.behaviours.Add(mb);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                {
                    AddComponent(req.m_Type0);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            (c as MonoBehaviour)?.UpdateState();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(includeInactive).ToArray();

        IEnumerable<T> Collect<T>(bool includeInactive) => !includeInactive && !activeInHierarchy ? Enumerable.Empty<T>()
            : components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.Collect<T>(includeInactive)));

        /// <summary>
        /// This searches parents whether they are active or not, unlike Unity's
        /// GetComponentInParent without includeInactive, which finds only components on active
        /// GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            T c = GetComponent<T>();
            return c != null || transform.parentT == null ? c : transform.parentT.gameObject.GetComponentInParent<T>();
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.objects.Where(g => g.Running && g.tagValue == tag).ToArray();

        // Calls the named method (public or private, with no parameter or one) on every script of this object.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            MonoBehaviour[] receivers = Running ? components.OfType<MonoBehaviour>().Where(mb => Messages.Find(mb.GetType(), methodName) != null).ToArray() : new MonoBehaviour[0];
            foreach (MonoBehaviour mb in receivers)
            {
                Messages.Call(mb, methodName, value);
            }
            if (receivers.Length == 0 && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                enabledValue = value;
                (this as MonoBehaviour)?.UpdateState();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, isOn, started, startQueued;
        public static void print(object message) => Debug.Log(message);

        // Brings Awake / OnEnable / OnDisable in line with the object's state, as the engine does.
        internal void UpdateState()
        {
            if (destroyed || EngineLoop.suspend > 0)
            {
                return;
            }
            if (!awoken && go.Running)
            {
                // The Start slot is taken on activation, before Awake, so a scene's scripts start
                // before the objects their Awake creates.
                if (enabledValue && !started && !startQueued)
                {
                    startQueued = true;
                    EngineLoop.startQueue.Add(this);
                }
                awoken = true;
                Messages.Call(this, "Awake");
                if (destroyed || EngineLoop.suspend > 0)
                {
                    return;
                }
            }
            bool on = awoken && enabledValue && go.Running;
            if (on && !isOn)
            {
                isOn = true;
                if (!started && !startQueued)
                {
                    startQueued = true;
                    EngineLoop.startQueue.Add(this);
                }
                Messages.Call(this, "OnEnable");
            }
            else if (!on && isOn)
            {
                isOn = false;
                Messages.Call(this, "OnDisable");
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.Running)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parentT == null ? local : parentT.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, DivideScale(Vector3.one, localScale))
                    * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(localRotation), Vector3.one)
                    * Matrix4x4.TRS(-localPosition, Quaternion.identity, Vector3.one);
                return parentT == null ? local : local * parentT.worldToLocalMatrix;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentT == null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentT == null ? point : parentT.InverseTransformPoint(point);
            return DivideScale(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        static Vector3 DivideScale(Vector3 v, Vector3 s) => new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * Quaternion.Euler(eulers);
            }
            else
            {
                rotation = Quaternion.Euler(eulers) * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void Translate(Vector3 translation, Space relativeTo = Space.Self) => position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT == null ? this : parentT.root;
        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            for (Transform t = newParent; t != null; t = t.parentT)
            {
                if (t == (object)this)
                {
                    Debug.LogError("Cannot make '" + name + "' a child of itself or of its own child.");
                    return;
                }
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentT?.children.Remove(this);
            parentT = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = newParent == null ? scale : DivideScale(scale, newParent.lossyScale);
            }
            EngineLoop.Refresh(gameObject);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        // Path of child names separated by '/', e.g. "FL/Collider".
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);

        public void SetAsLastSibling()
        {
            if (parentT != null)
            {
                parentT.children.Remove(this);
                parentT.children.Add(this);
            }
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    // Every GameObject's transform is a RectTransform; anchoredPosition is the local x, y.
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Unity measures anchoredPosition from the anchors, so it equals the local x, y only when
        /// the anchors sit at the parent's pivot; this stub has no anchors and always uses the
        /// local x, y.
        /// </summary>
        public Vector2 anchoredPosition { get => new Vector2(localPosition.x, localPosition.y); set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This only constructs the object, while Unity's CreateInstance also calls the new
        /// object's Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    // Instantiate: copies a hierarchy (or a plain asset) the way the engine's serializer would.
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.ShallowCopy();
                copy.instanceId = Object.NextId();
                copy.objName = original.objName + "(Clone)";
                map[original] = copy;
                // Every field of a plain asset, serialized or not, is deep-copied on top of the
                // shallow copy, while Unity's Instantiate carries over only serialized fields.
                CopyFields(original, copy, original.GetType(), typeof(Object), true, map);
                return copy;
            }
            GameObject root;
            var pairs = new List<(Component from, Component to)>();
            EngineLoop.suspend++;
            try
            {
                root = CloneTree(source, map, pairs);
                foreach (var (from, to) in pairs)
                {
                    if (from is Behaviour b)
                    {
                        ((Behaviour)to).enabledValue = b.enabledValue;
                    }
                    CopyFields(from, to, from.GetType(), typeof(Behaviour), false, map);
                }
                root.objName = source.objName + "(Clone)";
                if (parent != null)
                {
                    root.transform.SetParent(parent, false);
                }
                if (placed || parent == null)
                {
                    root.transform.position = placed ? position : source.transform.position;
                    root.transform.rotation = placed ? rotation : source.transform.rotation;
                }
            }
            finally
            {
                EngineLoop.suspend--;
            }
            EngineLoop.Refresh(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.objName) { activeSelfValue = src.activeSelfValue };
            go.tag = src.tag;
            Transform st = src.transform, t = go.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (st is RectTransform srt && t is RectTransform rt)
            {
                rt.sizeDelta = srt.sizeDelta;
                rt.pivot = srt.pivot;
            }
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in st.children)
            {
                Transform ct = CloneTree(child.gameObject, map, pairs).transform;
                ct.parentT = t;
                t.children.Add(ct);
            }
            return go;
        }

        // Copies the serialized fields (public or [SerializeField]; all fields for plain assets) from one object to another.
        static void CopyFields(object from, object to, Type type, Type stop, bool allFields, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != stop && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = allFields || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType) && Copyable(f.FieldType));
                    if (serialized && !f.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                    }
                }
            }
        }

        static bool Copyable(Type t)
        {
            if (t.IsArray)
            {
                // An array or List whose elements are arrays or Lists counts as copyable here, so
                // nested collections reach the clone, while Unity's serializer does not handle
                // nested collections and leaves such fields out of the copy.
                return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Copyable(t.GetGenericArguments()[0]);
            }
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsPlainSerializable(t);
        }

        static readonly ConcurrentDictionary<Type, bool> plainData = new ConcurrentDictionary<Type, bool>();

        // Primitives, enums and structs made only of those: copied by value as they are.
        static bool IsPlainData(Type t) => t.IsPrimitive || t.IsEnum || (t.IsValueType && plainData.GetOrAdd(t,
            k => k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType != k && IsPlainData(f.FieldType))));

        static bool IsPlainSerializable(Type t)
        {
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
        }

        // Objects inside the cloned hierarchy map to their clones; arrays, lists and [Serializable] classes are copied.
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            // A null [Serializable] class field stays null in the clone here, while Unity's
            // serializer does not keep null for such fields and gives the clone a new instance.
            if (v == null || v is string)
            {
                return v;
            }
            Type t = v.GetType();
            if (IsPlainData(t))
            {
                return v;
            }
            if (map.TryGetValue(v, out object done))
            {
                return done;
            }
            if (v is Object)
            {
                return v;
            }
            if (v is Array a && a.Rank == 1)
            {
                if (IsPlainData(t.GetElementType()))
                {
                    return map[v] = a.Clone();
                }
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++)
                {
                    na.SetValue(CopyValue(a.GetValue(i), map), i);
                }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (object item in (IList)v)
                {
                    nl.Add(CopyValue(item, map));
                }
                return nl;
            }
            if (v is Delegate d)
            {
                Delegate result = null;
                foreach (Delegate part in d.GetInvocationList())
                {
                    object target = null;
                    bool remap = part.Target is Object && map.TryGetValue(part.Target, out target);
                    result = Delegate.Combine(result, remap ? Delegate.CreateDelegate(t, target, part.Method) : part);
                }
                return result;
            }
            if (t.IsValueType && t.Assembly != typeof(object).Assembly)
            {
                CopyFields(v, v, t, typeof(ValueType), true, map);
                return v;
            }
            if (IsPlainSerializable(t))
            {
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                // Through the map, two fields holding one [Serializable] instance share one copy
                // and a cycle ends at the copy already made, while Unity's serializer copies such
                // values per field, so the clone gets separate instances.
                map[v] = copy;
                CopyFields(v, copy, t, typeof(object), true, map);
                return copy;
            }
            return v;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header) => this.header = header;
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public readonly float height;

        public SpaceAttribute() : this(8f)
        {
        }

        public SpaceAttribute(float height) => this.height = height;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// This takes a single required type and AddComponent reads only this one, while Unity's
        /// RequireComponent also accepts two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;

        public ContextMenu(string itemName) => menuItem = itemName;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;

        public string oldName { get; }
    }
}
