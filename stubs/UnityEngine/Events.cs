// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners and the
// listeners the editor's inspector sets (a target object, a public method and its one argument). Those are serialized,
// so Instantiate keeps them with the target pointed at the clone, and they run before the runtime listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_HasArgument;

        internal void Invoke()
        {
            if (m_Target == null) return;
            MethodInfo method = m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .First(m => m.Name == m_MethodName && m.GetParameters().Length == (m_HasArgument ? 1 : 0));
            Type type = method.GetParameters().FirstOrDefault()?.ParameterType;
            object argument = type == null ? null : typeof(Object).IsAssignableFrom(type) ? m_ObjectArgument
                : type.IsEnum ? Enum.Parse(type, m_StringArgument) : Convert.ChangeType(m_StringArgument, type, CultureInfo.InvariantCulture);
            method.Invoke(m_Target, type == null ? null : new[] { argument });
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal readonly List<Delegate> calls = new List<Delegate>();

        // What the inspector sets: the target's public method, with no argument or one (an Object or a value).
        public void AddPersistentListener(Object target, string methodName, object argument = null) => m_PersistentCalls.Add(new PersistentCall
        {
            m_Target = target, m_MethodName = methodName, m_ObjectArgument = argument as Object,
            m_HasArgument = argument != null,
            m_StringArgument = argument is Object || argument == null ? "" : Convert.ToString(argument, CultureInfo.InvariantCulture),
        });
        protected void InvokePersistent()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke();
        }
        protected void Add(Delegate call) => calls.Add(call);
        protected void Remove(Delegate call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        protected Delegate[] Calls() => calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in Calls()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent();
            foreach (UnityAction<T0> call in Calls()) call(arg0);
        }
    }
}
