// Stand-in for Unity's UnityEngine.Events: UnityAction and UnityEvent with run-time listeners (nothing here raises a
// UnityEvent<T0>, so it keeps none).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) => listeners.Add(call);
		public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0>
	{
		public void AddListener(UnityAction<T0> call) { }
		public void RemoveListener(UnityAction<T0> call) { }
	}
}
