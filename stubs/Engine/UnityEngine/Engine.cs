// Stand-in for Unity's player loop: a frame loop (Engine.Tick) that runs Awake, Start, Update, LateUpdate,
// coroutines, Invoke/InvokeRepeating, scene loads, SyncVar hooks and the deferred Destroy, with game time
// advanced by a fixed step each frame. Engine.Reset clears all state between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> allObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static int suspendAwake;
        internal static int buildingAsset;

        /// <summary>Game time that one frame advances.</summary>
        public static float step = 0.05f;

        public static int frameCount { get; private set; }

        public static void Reset()
        {
            foreach (GameObject go in allObjects) go.destroyed = true;
            allObjects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            suspendAwake = 0;
            buildingAsset = 0;
            frameCount = 0;
            Time.time = 0f;
            Time.deltaTime = step;
            Input.Reset();
            Debug.history.Clear();
            SceneManagement.SceneManager.Reset();
            Mirror.NetworkServer.Reset();
            Mirror.NetworkClient.Reset();
            Dissonance.DissonanceComms.Reset();
            Networking.UnityWebRequest.Reset();
        }

        /// <summary>Runs one frame.</summary>
        public static void Tick()
        {
            frameCount++;
            // Each frame advances game time by the fixed step, while Unity's Time.deltaTime is the
            // measured length of the last frame. With step 0.05, twenty ticks after Reset bring
            // Time.time to about 1.0.
            Time.deltaTime = step;
            Time.time += step;
            SceneManagement.SceneManager.ProcessLoads();
            foreach (MonoBehaviour mb in Snapshot())
            {
                if (mb.awoken && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    CallMessage(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in Snapshot())
            {
                if (mb.started && mb.isActiveAndEnabled) CallMessage(mb, "Update");
            }
            // OnMouseDown is sent here after every Update has run. Unity sends its OnMouse events
            // before Update in the same frame.
            Input.SendMouseEvents();
            foreach (MonoBehaviour mb in Snapshot())
            {
                foreach (Coroutine co in mb.coroutines.ToList())
                {
                    if (mb.destroyed) break;
                    if (co.Ready()) co.Step();
                }
                mb.coroutines.RemoveAll(c => c.finished);
                RunInvokes(mb);
            }
            foreach (MonoBehaviour mb in Snapshot())
            {
                if (mb.started && mb.isActiveAndEnabled) CallMessage(mb, "LateUpdate");
            }
            Mirror.NetworkBehaviour.CheckSyncVarHooks();
            foreach (var entry in destroyQueue.ToList())
            {
                if (entry.Value <= Time.time)
                {
                    destroyQueue.Remove(entry);
                    DestroyNow(entry.Key);
                }
            }
            Input.EndFrame();
        }

        /// <summary>Runs frames until the given game time has passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds - step / 2f;
            while (Time.time < end) Tick();
        }

        static List<MonoBehaviour> Snapshot()
        {
            return behaviours.Where(b => !b.destroyed && !b.gameObject.isAsset).ToList();
        }

        static void RunInvokes(MonoBehaviour mb)
        {
            foreach (Invocation inv in mb.invokes.ToList())
            {
                if (mb.destroyed || inv.due > Time.time) continue;
                if (inv.rate >= 0f) inv.due += Math.Max(inv.rate, step);
                else mb.invokes.Remove(inv);
                CallMessage(mb, inv.method);
            }
        }

        internal class Invocation
        {
            public string method;
            public float due;
            public float rate;
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return allObjects.Where(go => !go.destroyed && !go.isAsset).ToList();
        }

        internal static void Created(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c is Mirror.NetworkBehaviour nb) nb.SeeSyncVars();
        }

        internal static void AwakeComponent(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.awoken) return;
            mb.awoken = true;
            CallMessage(mb, "Awake");
            if (mb.enabled && !mb.destroyed) CallMessage(mb, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            if (suspendAwake > 0 || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (!mb.awoken) AwakeComponent(mb);
                else if (mb.enabled) CallMessage(mb, "OnEnable");
            }
            foreach (Transform child in go.transform) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                mb.StopAllCoroutines();
                if (mb.awoken && mb.enabled) CallMessage(mb, "OnDisable");
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            if (methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            }
            methods[key] = m;
            return m;
        }

        internal static void CallMessage(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, null);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void ScheduleDestroy(Object obj, float when)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, when));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyComponent(c);
                if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
                go.destroyed = true;
                allObjects.Remove(go);
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) DestroyNow(comp.gameObject);
                else
                {
                    DestroyComponent(comp);
                    comp.gameObject.components.Remove(comp);
                }
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.invokes.Clear();
                if (mb.awoken)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnDisable");
                    CallMessage(mb, "OnDestroy");
                }
                behaviours.Remove(mb);
            }
            if (c is Mirror.NetworkIdentity id) Mirror.NetworkServer.Forget(id);
            c.destroyed = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.05f;
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    /// <summary>A running coroutine: stepped by the frame loop when what it waits for is done.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool finished;
        object waitingFor;
        int yieldFrame;
        float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Stop()
        {
            finished = true;
            if (waitingFor is Coroutine nested && nested.owner == owner) nested.Stop();
        }

        internal bool Ready()
        {
            if (finished) return false;
            switch (waitingFor)
            {
                case null: return Engine.frameCount > yieldFrame;
                case WaitForSeconds _: return Time.time >= resumeTime - 0.0001f;
                case Coroutine nested: return nested.finished;
                case AsyncOperation op: return op.isDone && Engine.frameCount > yieldFrame;
                case IEnumerator custom: return !custom.MoveNext();
                default: return Engine.frameCount > yieldFrame;
            }
        }

        internal void Step()
        {
            if (finished) return;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                finished = true;
                return;
            }
            waitingFor = routine.Current;
            yieldFrame = Engine.frameCount;
            if (waitingFor is WaitForSeconds w) resumeTime = Time.time + w.seconds;
            if (waitingFor is IEnumerator nested && !(waitingFor is CustomYieldInstruction))
            {
                waitingFor = owner.StartCoroutine(nested);
            }
            if (waitingFor is CustomYieldInstruction custom && !custom.keepWaiting) waitingFor = null;
        }
    }

    /// <summary>Instantiate: clones a hierarchy with its components, copies their serialized fields (of their events
    /// the inspector's listeners, not those added at run time) and remaps references that point inside the original
    /// to the clone.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation,
            bool worldPositionStays = false)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            Engine.suspendAwake++;
            GameObject copy;
            try
            {
                copy = CloneObject(source, map, pairs);
                copy.name = source.name + "(Clone)";
                foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
                foreach (var pair in pairs)
                {
                    if (pair.Value is Mirror.NetworkBehaviour nb) nb.SeeSyncVars();
                }
                if (parent != null) copy.transform.SetParent(parent, false);
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            }
            finally
            {
                Engine.suspendAwake--;
            }
            Engine.Activate(copy);
            return original is Component ? map[original] : copy;
        }

        static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map,
            List<KeyValuePair<Component, Component>> pairs)
        {
            int asset = Engine.buildingAsset;
            Engine.buildingAsset = 0;
            var copy = new GameObject(source.name);
            Engine.buildingAsset = asset;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            pairs.Add(new KeyValuePair<Component, Component>(source.transform, copy.transform));
            foreach (Component c in source.components.Skip(1))
            {
                Component cc = copy.Add(c.GetType());
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
                if (c is Behaviour b) ((Behaviour)cc).EnabledSilently(b.enabled);
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = CloneObject(child.gameObject, map, pairs);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), f.GetValue(to), map, 0));
                }
            }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.DeclaringType.Assembly == typeof(Engine).Assembly) return true;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static object CopyValue(object value, object fresh, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType) return value;
            if (depth > 8) return fresh;
            if (value is Events.UnityEvent calls)
            {
                // persistent listeners are copied, pointed at the clone where their target lies inside it
                var copy = (Events.UnityEvent)Activator.CreateInstance(t);
                foreach (Events.UnityAction call in calls.persistent)
                {
                    copy.persistent.Add((Events.UnityAction)Delegate.CreateDelegate(typeof(Events.UnityAction), CopyValue(call.Target, null, map, depth), call.Method));
                }
                return copy;
            }
            if (value is Events.UnityEventBase) return Activator.CreateInstance(t);
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), null, map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(CopyValue(item, null, map, depth + 1));
                return list;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(t);
                CopyFields(value, copy, map);
                return copy;
            }
            return fresh;
        }
    }
}
