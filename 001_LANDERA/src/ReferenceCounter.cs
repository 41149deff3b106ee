/*
 * Persistent singleton that counts references per string key and raises static events when a count
 * goes from 0 to 1 and from 1 to 0. Increase adds unknown keys at zero and returns the new count.
 * Decrease throws for unknown keys or counts already at zero. Keys stay in the dictionary at zero,
 * so a later Increase raises the allocate event again.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ReferenceCounter : MonoBehaviour
{
	static ReferenceCounter _inst;
	Dictionary<string, int> _referenceCount = new Dictionary<string, int>();

	/// <summary>
	/// 메모리에서 삭제됨을 알림
	/// </summary>
	public static event StringDelegate OnReleaseEvent;

	/// <summary>
	/// 레퍼런스 카운트가 새롭게 생김을 알림.
	/// </summary>
	public static event StringDelegate OnAllocateEvent;

	public static ReferenceCounter Inst {
		get {
			if (_inst == null) {
				GameObject go = new GameObject("[Resource Manage] Reference Counter");
				_inst = go.AddComponent<ReferenceCounter>();
			}
			return _inst;
		}
	}


	/// <summary>
	/// Returns the dictionary itself, so changes made by callers alter the counts directly.
	/// </summary>
	public Dictionary<string, int> ReferenceCount {
		get { return _referenceCount; }
	}

	void Awake()
	{
		// A scene-placed instance removes itself when an instance already exists. When Inst creates
		// it, Awake runs inside AddComponent and sets the same value.
		if (_inst != null && _inst != this) {
			Destroy(gameObject);
			return;
		}
		_inst = this;
		DontDestroyOnLoad(gameObject);
	}

	public int Increase(string targetKey)
	{
		if (!_referenceCount.ContainsKey(targetKey)) {
			_referenceCount.Add(targetKey, 0);
		}

		// Stops the increment from overflowing past int.MaxValue.
		if (_referenceCount[targetKey] >= int.MaxValue) {
			throw new System.Exception(string.Format("Out of range exception. Reference count of {0}", targetKey));
		}
		// Allocate handlers run before the increment, so during the event the key's count still
		// reads 0.
		if (_referenceCount[targetKey] == 0 && ReferenceCounter.OnAllocateEvent != null) {
			ReferenceCounter.OnAllocateEvent.Invoke(targetKey);
		}

		_referenceCount[targetKey]++;

		return _referenceCount[targetKey];
	}

	public int Decrease(string targetKey)
	{
		if (!_referenceCount.ContainsKey(targetKey)) {
			throw new System.Exception(string.Format("Not contains key : {0}", targetKey));
		}

		if (_referenceCount[targetKey] <= 0) {
			throw new System.Exception(string.Format("Out of range exception. Reference count of {0}", targetKey));
		}

		_referenceCount[targetKey]--;

		// Release handlers run after the decrement, so during the event the key is still present
		// with count 0.
		if (_referenceCount[targetKey] == 0 && ReferenceCounter.OnReleaseEvent != null) {
			ReferenceCounter.OnReleaseEvent.Invoke(targetKey);
		}

		return _referenceCount[targetKey];
	}
}
