// Stand-in for Unity's UnityEngine.Events (engine, not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>Runtime listeners only; Instantiate does not copy them, as in Unity.</summary>
    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> calls = [];
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }
}
