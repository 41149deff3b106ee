// Stand-in for Unity's MonoBehaviour: the game's scripts. The frame loop (Engine.cs) calls their
// Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy by name; coroutines and Invoke run on it.
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Hands coroutines and Invoke to Engine with this behaviour as owner; a Coroutine handle stops
	/// only when this behaviour started it.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Engine.CallRoutine(this, methodName, value);
			return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName, null); }

		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, null, routine); }

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine._owner == this) routine.Stop();
		}

		public void StopAllCoroutines() { Engine.StopCoroutines(this, null, null); }

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }
	}
}
