// Stand-in for Unity's coroutine types (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame,
// AsyncOperation): a coroutine is the game's enumerator, stepped by the frame loop (Engine.cs) whenever
// what it last yielded is ready: null or a number after a frame, WaitForSeconds after that much game time,
// WaitForEndOfFrame at the end of the frame, a WWW or AsyncOperation once done, a Coroutine once finished,
// an enumerator by running it nested.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float _seconds;

		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool _isDone;

		public bool isDone { get { return _isDone; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly string _methodName;
		internal readonly IEnumerator _routine;
		readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		object _wait;
		float _until;
		int _frame;
		internal bool _done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			_owner = owner;
			_routine = routine;
			_methodName = methodName;
			_stack.Push(routine);
		}

		internal void Stop() { _done = true; }

		internal bool Ready(bool endOfFrame)
		{
			if (_done || Time.frameCount <= _frame) return false;
			if (_wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (_wait is WaitForSeconds) return Time.time >= _until;
			if (_wait is WWW) return ((WWW)_wait).isDone;
			if (_wait is AsyncOperation) return ((AsyncOperation)_wait).isDone;
			if (_wait is Coroutine) return ((Coroutine)_wait)._done;
			return true;
		}

		internal void Step()
		{
			while (!_done)
			{
				IEnumerator top = _stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					_done = true;
					Debug.LogException(e);
					return;
				}
				if (_done) return;
				if (!more)
				{
					_stack.Pop();
					if (_stack.Count == 0) _done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					_stack.Push((IEnumerator)y);
					continue;
				}
				_wait = y;
				_frame = y is WaitForEndOfFrame && Engine._phase == Engine.Phase.Frame ? Time.frameCount - 1 : Time.frameCount;
				if (y is WaitForSeconds) _until = Time.time + ((WaitForSeconds)y)._seconds;
				return;
			}
		}
	}
}
