// Stand-in for Unity's scene core (UnityEngine.Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour): the members this project calls, behaving as Unity does. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Destroy acts at once in this stub, unlike Unity, which defers destruction until after the
    /// current frame's update loop; here the object compares equal to null straight after the call.
    /// </summary>
    public class Object
    {
        internal bool m_bDestroyed;
        public string name = "";
        public HideFlags hideFlags;

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.m_bDestroyed;

        // A destroyed object compares equal to null and tests false, as in Unity.
        public static implicit operator bool(Object obj) => !IsNull(obj);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        protected virtual Object Clone() => (Object)MemberwiseClone();

        internal virtual void DestroyNow() { m_bDestroyed = true; }

        public static Object Instantiate(Object original)
        {
            Object copy = original.Clone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static void Destroy(Object obj)
        {
            if (obj) obj.DestroyNow();
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_bActive = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => m_bActive;
        public bool activeInHierarchy => m_bActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag here; Unity also calls OnEnable or OnDisable on the object's
        /// behaviours when the active state changes.
        /// </summary>
        public void SetActive(bool value) { m_bActive = value; }

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }

        // Awake then OnEnable, as Unity does.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            if (component is MonoBehaviour behaviour)
            {
                UnityHost.s_behaviours.Add(behaviour);
                behaviour.Call("Awake");
                behaviour.Call("OnEnable");
            }
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_components.Where(c => c).OfType<T>().ToArray();

        /// <summary>
        /// Copies only the name, the active state and the children; Unity's Instantiate also copies
        /// every component, which this clone leaves out.
        /// </summary>
        protected override Object Clone()
        {
            GameObject copy = new GameObject(name);
            copy.m_bActive = m_bActive;
            foreach (Transform child in transform)
            {
                Instantiate(child.gameObject).transform.parent = copy.transform;
            }
            return copy;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.DestroyNow();
            }
            transform.parent = null;
            foreach (Component component in m_components.ToArray())
            {
                component.DestroyNow();
            }
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform trans = transform; trans != null; trans = trans.parent)
            {
                T component = trans.GetComponent<T>();
                if (component != null) return component;
            }
            return default;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            gameObject.m_components.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform m_parent;
        private readonly List<Transform> m_children = new List<Transform>();
        public Vector3 position;

        public Transform parent
        {
            get => m_parent;
            set
            {
                m_parent?.m_children.Remove(this);
                m_parent = value;
                value?.m_children.Add(this);
            }
        }

        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so setting it runs no OnEnable or OnDisable, as Unity's property
        /// does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private class InvokeCall
        {
            public string m_strMethod;
            public float m_fDueTime;
            public float m_fRepeatRate;
        }

        internal bool m_bStarted;
        private readonly List<InvokeCall> m_invokes = new List<InvokeCall>();
        // Each routine with the frame of its last step.
        private readonly Dictionary<IEnumerator, int> m_coroutines = new Dictionary<IEnumerator, int>();

        // Unity finds its messages by name, private ones included, on the most derived type first.
        internal void Call(string strMethod)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(strMethod, BindingFlags.DeclaredOnly | BindingFlags.Instance
                    | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }

        /// <summary>
        /// Calls OnDestroy but not OnDisable, which Unity calls first on an enabled behaviour that
        /// is being destroyed.
        /// </summary>
        internal override void DestroyNow()
        {
            if (m_bDestroyed) return;
            Call("OnDestroy");
            UnityHost.s_behaviours.Remove(this);
            base.DestroyNow();
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1);

        /// <summary>
        /// Due times use real time here, while Unity's Invoke follows scaled game time.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add(new InvokeCall { m_strMethod = methodName, m_fDueTime = Time.realtimeSinceStartup + time, m_fRepeatRate = repeatRate });
        }

        public void CancelInvoke() => m_invokes.Clear();
        public void CancelInvoke(string methodName) => m_invokes.RemoveAll(call => call.m_strMethod == methodName);

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) m_coroutines[routine] = UnityHost.s_iFrame;
        }

        internal void RunInvokes()
        {
            foreach (InvokeCall call in m_invokes.ToArray())
            {
                if (!this || !m_invokes.Contains(call) || call.m_fDueTime > Time.realtimeSinceStartup) continue;
                if (call.m_fRepeatRate < 0) m_invokes.Remove(call);
                else call.m_fDueTime = Time.realtimeSinceStartup + call.m_fRepeatRate;
                Call(call.m_strMethod);
            }
        }

        // One step of each coroutine that yielded in an earlier frame; a yielded WWW waits until it
        // is done.
        internal void RunCoroutines()
        {
            foreach (IEnumerator routine in m_coroutines.Keys.ToArray())
            {
                if (!this) return;
                if (m_coroutines[routine] == UnityHost.s_iFrame || routine.Current is WWW www && !www.isDone) continue;
                if (routine.MoveNext()) m_coroutines[routine] = UnityHost.s_iFrame;
                else m_coroutines.Remove(routine);
            }
        }
    }

    /// <summary>
    /// The host's part of Unity's player loop: nothing else drives the scripts.
    /// </summary>
    public static class UnityHost
    {
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static int s_iFrame;

        private static void ForEachLive(Action<MonoBehaviour> step)
        {
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (!behaviour || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy) continue;
                try
                {
                    step(behaviour);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.InnerException ?? e);
                }
            }
        }

        /// <summary>
        /// One frame: Start once, Update, due invokes, one coroutine step, LateUpdate.
        /// </summary>
        public static void StepFrame()
        {
            s_iFrame++;
            ForEachLive(b => { if (!b.m_bStarted) { b.m_bStarted = true; b.Call("Start"); } });
            ForEachLive(b => b.Call("Update"));
            ForEachLive(b => b.RunInvokes());
            ForEachLive(b => b.RunCoroutines());
            ForEachLive(b => b.Call("LateUpdate"));
        }
    }
}
