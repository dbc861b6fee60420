// Stand-in for the Unity engine (UnityEngine): a plain tree of game objects and components, rect transforms,
// values, coroutines and a frame loop that the host drives. There is no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> all = new List<Object>();
        internal bool destroyed;
        string objectName = "";
        public Object() { all.Add(this); }
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => o is object && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>Destroys at once: the object leaves its parent and compares equal to null.</summary>
        public static void Destroy(Object o) => DestroyImmediate(o);
        /// <summary>
        /// Destroy comes straight here; in Unity, Destroy waits until after the current Update loop
        /// and only DestroyImmediate acts at once.
        /// </summary>
        public static void DestroyImmediate(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                g.transform.SetParent(null, false);
                // Only OnDisable is sent, through Engine.Deactivate; Unity also calls OnDestroy on
                // each behaviour that had woken.
                foreach (var t in g.GetComponentsInChildren<Transform>(true))
                    foreach (var c in t.gameObject.comps.ToArray()) { Engine.Deactivate(c); c.Kill(); }
                foreach (var t in g.GetComponentsInChildren<Transform>(true)) t.gameObject.Kill();
            }
            else if (o is Component c)
            {
                // Destroying a Transform is silently skipped here; Unity logs an error instead.
                if (c is Transform) return;
                Engine.Deactivate(c);
                c.gameObject.comps.Remove(c);
                c.Kill();
            }
            else o.Kill();
        }
        internal void Kill() { destroyed = true; all.Remove(this); }

        /// <summary>A deep copy of the object, its children and components with their field values; references
        /// into the copied tree point at the copies.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Engine.CloneTree(original, map);
            foreach (var c in map.Values.OfType<Component>()) Engine.CopyFields(c, map);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            foreach (var c in map.Values.OfType<MonoBehaviour>()) Engine.Wake(c);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal bool active = true;
        public GameObject(string name)
        {
            this.name = name;
            // Every game object gets a RectTransform here; in Unity a new game object starts with
            // a plain Transform.
            var rt = new RectTransform { go = this };
            comps.Add(rt);
        }
        public Transform transform => (Transform)comps[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            var before = Engine.ActiveBehaviours(this);
            active = value;
            Engine.Changed(this, before);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(Transform).IsAssignableFrom(typeof(T))) return transform as T;
            var c = new T { go = this };
            comps.Add(c);
            if (c is MonoBehaviour m) Engine.Wake(m);
            return c;
        }
        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T t) return t;
            return default;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        /// <summary>The first active game object of that name.</summary>
        public static GameObject Find(string name) =>
            all.OfType<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                foreach (var c in t.gameObject.comps) if (c is T x) list.Add(x);
                foreach (var k in t.kids) Walk(k);
            }
            Walk(transform);
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so changing it sends neither OnEnable nor OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class Coroutine { }

    public class MonoBehaviour : Behaviour
    {
        internal List<IEnumerator> routines = new List<IEnumerator>();
        internal bool awake;
        /// <summary>Runs the routine up to its first yield; the frame loop steps it once a frame after that.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The yielded value is never read, so every yield waits exactly one frame; Unity
            // honours values such as WaitForSeconds or a nested coroutine.
            if (routine.MoveNext()) routines.Add(routine);
            return new Coroutine();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform p;
        internal List<Transform> kids = new List<Transform>();
        public Vector3 localScale = Vector3.one;
        public Transform parent { get => p; set => SetParent(value, true); }
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];

        /// <summary>Positions come from anchors and layout here, so worldPositionStays changes nothing.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var before = Engine.ActiveBehaviours(gameObject);
            p?.kids.Remove(this);
            p = parent;
            parent?.kids.Add(this);
            Engine.Changed(gameObject, before);
        }
        public IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();
        public int GetSiblingIndex() => p == null ? 0 : p.kids.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (p == null) return;
            p.kids.Remove(this);
            p.kids.Insert(Math.Max(0, Math.Min(index, p.kids.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>A child by name, or a path of names joined by '/'; inactive children count.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.kids.FirstOrDefault(k => k.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal Vector3 LossyScale => p == null ? localScale : Vector3.Scale(p.LossyScale, localScale);
        internal virtual Vector3 WorldPosition => Vector3.zero;
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var s = LossyScale;
            var d = point - WorldPosition;
            return new Vector3(s.x != 0 ? d.x / s.x : 0, s.y != 0 ? d.y / s.y : 0, s.z != 0 ? d.z / s.z : 0);
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f);
        public Vector2 sizeDelta = new Vector2(100, 100), anchoredPosition;

        Vector2 ParentSize => p is RectTransform r ? r.rect.size : Vector2.zero;
        public Rect rect
        {
            get
            {
                var s = ParentSize;
                float w = (anchorMax.x - anchorMin.x) * s.x + sizeDelta.x, h = (anchorMax.y - anchorMin.y) * s.y + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var s = ParentSize;
            if (axis == Axis.Horizontal) sizeDelta.x = size - s.x * (anchorMax.x - anchorMin.x);
            else sizeDelta.y = size - s.y * (anchorMax.y - anchorMin.y);
        }

        /// <summary>The pivot's place in the parent's space.</summary>
        internal Vector3 LocalPosition
        {
            get
            {
                if (!(p is RectTransform r)) return anchoredPosition;
                var pr = r.rect;
                return new Vector3(pr.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * pr.width + anchoredPosition.x,
                    pr.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * pr.height + anchoredPosition.y, 0);
            }
        }
        internal override Vector3 WorldPosition => p == null ? LocalPosition : p.WorldPosition + Vector3.Scale(p.LossyScale, LocalPosition);

        /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            var s = LossyScale;
            var w = WorldPosition;
            corners[0] = w + Vector3.Scale(s, new Vector3(r.xMin, r.yMin, 0));
            corners[1] = w + Vector3.Scale(s, new Vector3(r.xMin, r.yMax, 0));
            corners[2] = w + Vector3.Scale(s, new Vector3(r.xMax, r.yMax, 0));
            corners[3] = w + Vector3.Scale(s, new Vector3(r.xMax, r.yMin, 0));
        }
    }

    public class Canvas : Behaviour
    {
        /// <summary>The outermost canvas above this one, or this one.</summary>
        public Canvas rootCanvas
        {
            get
            {
                var top = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) top = c;
                }
                return top;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true, interactable = true;
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// The rect and pivot arguments are dropped; a Unity sprite keeps them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }
    public class Material : Object { }
    public class Texture2D : Object
    {
        public readonly int width, height;
        readonly Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// Does nothing here; in Unity it uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public static class Resources
    {
        /// <summary>Every loaded object of that type that is not destroyed.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().ToArray();
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Abs(float v) => Math.Abs(v);
        public static int RoundToInt(float v) => (int)Math.Round(v, MidpointRounding.ToEven);
        public static int FloorToInt(float v) => (int)Math.Floor(v);
        public static int CeilToInt(float v) => (int)Math.Ceiling(v);
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        /// <summary>
        /// Trailing zeros are dropped here, giving (1, 2); Unity prints a fixed number of decimals.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##})");
    }

    public struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        /// <summary>
        /// Trailing zeros are dropped here too, unlike Unity's fixed three decimals.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})");
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    /// <summary>The host's side of the engine: the frame loop, the messages it sends and the copying of trees.</summary>
    public static class Engine
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>One frame: Update, then the coroutines, then LateUpdate, then the layouts marked for rebuild.</summary>
        public static void Step()
        {
            // Each frame adds a fixed sixtieth of a second; Unity's unscaledTime follows real
            // time.
            Time.unscaledTime += 1f / 60f;
            foreach (var b in Live()) Send(b, "Update");
            foreach (var b in Live())
                foreach (var r in b.routines.ToArray())
                    if (b.routines.Contains(r) && !r.MoveNext()) b.routines.Remove(r);
            foreach (var b in Live()) Send(b, "LateUpdate");
            UI.LayoutRebuilder.RebuildMarked();
        }

        /// <summary>Destroys every object, for a fresh world.</summary>
        public static void Reset()
        {
            foreach (var g in Object.all.OfType<GameObject>().Where(g => g.transform.parent == null).ToList()) Object.DestroyImmediate(g);
            foreach (var o in Object.all.ToList()) o.Kill();
        }

        static List<MonoBehaviour> Live() =>
            Object.all.OfType<MonoBehaviour>().Where(b => b.enabled && b.gameObject && b.gameObject.activeInHierarchy).ToList();

        internal static void Send(Component c, string message)
        {
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            m?.Invoke(c, null);
        }

        /// <summary>
        /// Only Awake is sent; this stub never sends OnEnable or Start, which Unity sends after
        /// Awake and before the first Update.
        /// </summary>
        internal static void Wake(MonoBehaviour m)
        {
            if (m.awake || !m.gameObject.activeInHierarchy) return;
            m.awake = true;
            Send(m, "Awake");
        }

        internal static void Deactivate(Component c)
        {
            // The enabled flag is not checked, so a disabled behaviour still gets OnDisable; Unity
            // sends it only to behaviours that are both enabled and active.
            if (c is MonoBehaviour m && c.gameObject.activeInHierarchy) { m.routines.Clear(); Send(m, "OnDisable"); }
        }

        internal static HashSet<MonoBehaviour> ActiveBehaviours(GameObject g) =>
            new HashSet<MonoBehaviour>(g.GetComponentsInChildren<MonoBehaviour>(false));

        /// <summary>After a change of activity: behaviours that went inactive stop their coroutines and get OnDisable,
        /// those that became active for the first time get Awake.</summary>
        internal static void Changed(GameObject g, HashSet<MonoBehaviour> before)
        {
            var now = ActiveBehaviours(g);
            foreach (var m in before) if (!now.Contains(m)) { m.routines.Clear(); Send(m, "OnDisable"); }
            foreach (var m in now) if (!before.Contains(m)) Wake(m);
        }

        static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map)
        {
            var copy = (GameObject)clone.Invoke(g, null);
            Object.all.Add(copy);
            map[g] = copy;
            copy.comps = new List<Component>();
            foreach (var c in g.comps)
            {
                var cc = (Component)clone.Invoke(c, null);
                Object.all.Add(cc);
                map[c] = cc;
                cc.go = copy;
                if (cc is MonoBehaviour m) { m.routines = new List<IEnumerator>(); m.awake = false; }
                copy.comps.Add(cc);
            }
            var t = copy.transform;
            t.p = null;
            t.kids = new List<Transform>();
            foreach (var k in g.transform.kids)
            {
                var kc = CloneTree(k.gameObject, map).transform;
                kc.p = t;
                t.kids.Add(kc);
            }
            return copy;
        }

        internal static void CopyFields(object o, Dictionary<Object, Object> map)
        {
            for (var t = o.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && f.DeclaringType != typeof(Transform) && f.DeclaringType != typeof(MonoBehaviour))
                        f.SetValue(o, Copy(f.GetValue(o), map));
        }

        // Unity copies what it serializes: objects inside the copied tree are remapped, lists, arrays and plain
        // data classes are copied, and listeners added at run time are not.
        static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: case Delegate _: return v;
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Copy(x, map));
                    return nl;
            }
            var type = v.GetType();
            if (type.IsValueType || type.Namespace != null && type.Namespace.StartsWith("System")) return v;
            var copy = clone.Invoke(v, null);
            CopyFields(copy, map);
            return copy;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}
