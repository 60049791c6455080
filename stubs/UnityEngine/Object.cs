// Stand-in for the Unity engine's scene graph: UnityEngine.Object, GameObject, Component, Behaviour, Transform,
// MonoBehaviour and the coroutine yield instructions. The life cycle itself runs in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_Asset; // loaded by Resources: Destroy leaves it alone, as Unity refuses to destroy assets

        internal Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_Asset = false;
            return copy;
        }

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }

        public static implicit operator bool(Object o) { return Alive(o); }

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null))
                return !Alive(b);
            if (ReferenceEquals(b, null))
                return !Alive(a);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object ? this == (Object)other : (other == null && !Alive(this)); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// Uses the short type name, so a GameObject named Player shows as "Player (GameObject)",
        /// where Unity prints the full name, "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Engine.DestroyLater(obj); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null);
            if (go != null)
                go.transform.root.gameObject.m_KeepOnLoad = true;
        }

        public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_Template; // a prefab template from Resources: never part of the scene
        internal bool m_KeepOnLoad;
        private Transform m_Transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Template = Engine.s_LoadingTemplate;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!m_Template)
                Engine.s_Objects.Add(this);
            foreach (Type t in components)
                AddComponent(t);
        }

        /// <summary>
        /// Any string is stored here, while Unity throws when the tag is not defined in its tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf)
                return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            if (!m_Template && wasActive != activeInHierarchy)
                Engine.ActivationChanged(this, !wasActive);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in m_Components)
                if (c is T && !c.m_Destroyed)
                    return (T)(object)c;
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        internal void Collect<T>(List<T> found) where T : class
        {
            if (!(m_ActiveSelf && !m_Destroyed) || (!m_Template && !activeInHierarchy))
                return;
            foreach (Component c in m_Components)
                if (c is T && !c.m_Destroyed)
                    found.Add((T)(object)c);
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.gameObject.Collect(found);
        }

        public void SendMessage(string methodName) { Engine.SendMessage(this, methodName, null, false); }
        public void SendMessage(string methodName, object value) { Engine.SendMessage(this, methodName, value, true); }

        /// <summary>
        /// Compares the whole name only, so "a/b" finds nothing here, unlike Unity, which reads a
        /// slash as a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.s_Objects)
                if (go.name == name && !go.m_Destroyed && go.activeInHierarchy)
                    return go;
            return null;
        }

        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }
        public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal HashSet<string> m_SetPrivate; // private fields a prefab set: Instantiate copies them like public ones

        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public T GetComponent<T>() where T : class { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() where T : class { return m_GameObject.GetComponentsInChildren<T>(); }
        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }

        public Animation animation { get { return m_GameObject.animation; } }
        public AudioSource audio { get { return m_GameObject.audio; } }
        public GUIText guiText { get { return m_GameObject.guiText; } }
        public GUITexture guiTexture { get { return m_GameObject.guiTexture; } }
        public Renderer renderer { get { return m_GameObject.renderer; } }

        // a copy of this component's own state for Instantiate (references are remapped by the caller): the engine's
        // own fields, and of a script what Unity serialises: public (or prefab-set) fields of value types, strings,
        // engine objects, arrays/lists of those, and [Serializable] classes of the game
        internal virtual void CopyFrom(Component source, Func<object, object> remap)
        {
            for (Type t = GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool engineType = t.Assembly == typeof(Component).Assembly && t.Namespace == "UnityEngine";
                    // A private field is copied only when a prefab set it, while Unity also copies
                    // private fields marked [SerializeField], which this stub never checks.
                    bool serialised = (f.IsPublic && !f.IsNotSerialized && !f.IsInitOnly && Serialisable(f.FieldType))
                        || (source.m_SetPrivate != null && source.m_SetPrivate.Contains(f.Name));
                    if (engineType || serialised)
                        f.SetValue(this, remap(f.GetValue(source)));
                }
            m_SetPrivate = source.m_SetPrivate;
        }

        private static bool Serialisable(Type t)
        {
            if (t.IsArray)
                return Serialisable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Serialisable(t.GetGenericArguments()[0]);
            // Any value type passes here, and arrays or lists nest to any depth, while Unity needs
            // [Serializable] on the game's own structs and does not serialise an array or list
            // whose elements are themselves arrays or lists.
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"));
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (this is MonoBehaviour)
                    Engine.EnabledChanged((MonoBehaviour)this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_OnEnableCalled;
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, routine); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }
        public void Invoke(string methodName, float time) { Engine.Invoke(this, methodName, time); }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            m_Awoken = m_OnEnableCalled = m_Started = false;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = Normalised(value); } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = Normalised(m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value); }
        }

        internal Vector3 lossyScale
        {
            // Multiplies the scales component by component and ignores rotation, while Unity's
            // lossyScale takes rotated parents into account, so under a rotated parent with uneven
            // scale the two give different results.
            get { return m_Parent == null ? m_LocalScale : Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = m_LocalPosition + m_LocalRotation * Scale(m_LocalScale, p);
            return m_Parent == null ? inParent : m_Parent.TransformPoint(inParent);
        }

        internal Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 inParent = m_Parent == null ? world : m_Parent.InverseTransformPoint(world);
            Vector3 p = Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition);
            return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
        }

        // Unity keeps rotations normalised; an all-zero quaternion (new Quaternion()) acts as the identity
        private static Quaternion Normalised(Quaternion q)
        {
            float n = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return n < 1E-06f ? Quaternion.identity : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        private static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        // like Unity, re-parenting keeps the world position, rotation and (as far as it can) scale
        public Transform parent
        {
            get { return m_Parent; }
            set
            {
                if (value == m_Parent)
                    return;
                Vector3 pos = position, scale = lossyScale;
                Quaternion rot = rotation;
                bool wasActive = gameObject.activeInHierarchy;
                SetParentRaw(value);
                position = pos;
                rotation = rot;
                Vector3 ps = m_Parent == null ? new Vector3(1f, 1f, 1f) : m_Parent.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                if (!gameObject.m_Template && wasActive != gameObject.activeInHierarchy)
                    Engine.ActivationChanged(gameObject, !wasActive);
            }
        }

        internal void SetParentRaw(Transform value)
        {
            if (m_Parent != null)
                m_Parent.m_Children.Remove(this);
            m_Parent = value;
            if (value != null)
                value.m_Children.Add(this);
        }

        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
        public int childCount { get { return m_Children.Count; } }
        public int GetChildCount() { return m_Children.Count; }
        public Transform GetChild(int index) { return m_Children[index]; }
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        // a direct child by name; "a/b" walks down a path, as in Unity
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                    if (child.gameObject.name == part && !child.m_Destroyed)
                    {
                        next = child;
                        break;
                    }
                if (next == null)
                    return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name) { return Find(name); }

        public void Rotate(Vector3 axis, float angle)
        {
            m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            var t = (Transform)source;
            m_LocalPosition = t.m_LocalPosition;
            m_LocalRotation = t.m_LocalRotation;
            m_LocalScale = t.m_LocalScale;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Resources.UnloadUnusedAssets's answer: already done
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
    }
}
