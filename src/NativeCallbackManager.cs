/*
 * Queues callbacks from any thread and runs them later, when UpdateNativeCallbackManager is
 * called, with a lock guarding the lists. Each parameterized callback keeps its argument in a
 * parallel list at the same index.
 */
using System;
using System.Collections.Generic;

public class NativeCallbackManager
{
	#region singleton

	private static NativeCallbackManager instance = null;
	public static NativeCallbackManager Instance
	{
		get
		{
			if (instance == null)
			{
				System.Threading.Interlocked.CompareExchange(ref instance, new NativeCallbackManager(), null);
			}
			return instance;
		}
	}

	#endregion

	private List<Action> delegateList;
	private List<Action<object>> parameterizedDelegateList;
	private List<object> parameterizedDelegateArgs;
	private object locker = new object();
	public NativeCallbackManager()
	{
		delegateList = new List<Action>(10);
		parameterizedDelegateList = new List<Action<object>>(10);
		parameterizedDelegateArgs = new List<object>(10);
	}

	public void AddMethod(Action method)
	{
		lock (locker)
		{
			delegateList.Add(method);
		}
	}

	public void AddMethod(Action<object> method, object obj)
	{
		lock (locker)
		{
			parameterizedDelegateList.Add(method);
			parameterizedDelegateArgs.Add(obj);
		}
	}

	public void UpdateNativeCallbackManager()
	{
		// The lock is held while the callbacks run. A callback that queues another on the same
		// thread re-enters the lock, and because the loop reads Count live, the new entry runs in
		// this same pass.
		lock (locker)
		{
			// execute queued functions
			if (delegateList.Count > 0)
			{
				try
				{
					for (int i = 0; i < delegateList.Count; i++)
					{
						delegateList[i]();
					}
				}
				finally
				{
					delegateList.Clear();
				}
			}
			if (parameterizedDelegateList.Count > 0)
			{
				try
				{
					for (int i = 0; i < parameterizedDelegateList.Count; i++)
					{
						parameterizedDelegateList[i](parameterizedDelegateArgs[i]);
					}
				}
				finally
				{
					parameterizedDelegateList.Clear();
					parameterizedDelegateArgs.Clear();
				}
			}
		}
	}
}
