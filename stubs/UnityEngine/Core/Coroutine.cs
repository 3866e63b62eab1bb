/* Stand-in for UnityEngine's Coroutine and yield instructions (WaitForSeconds scaled, WaitForSecondsRealtime, WaitUntil); a yielded IEnumerator runs nested. */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (until < 0f)
					until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < until)
					return true;
				until = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		float resumeAt = float.MinValue;
		Coroutine waitFor;
		internal bool done;
		internal int startFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		/* Runs the routine up to its next yield unless it is still waiting; false once it has ended. */
		internal bool Step()
		{
			if (done)
				return false;
			if (waitFor != null && !waitFor.done || Time.time < resumeAt)
				return true;
			waitFor = null;
			while (stack.Count > 0)
			{
				IEnumerator e = stack.Peek();
				if (!e.MoveNext())
				{
					stack.Pop();
					continue;
				}
				object y = e.Current;
				if (y is WaitForSeconds w)
					resumeAt = Time.time + w.seconds;
				else if (y is Coroutine c)
					waitFor = c;
				else if (y is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				return !done;
			}
			done = true;
			return false;
		}
	}
}
