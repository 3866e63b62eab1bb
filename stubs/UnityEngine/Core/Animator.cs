/* Stand-in for UnityEngine's Animator: remembers the state played and the parameters set; no animation runs. */
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

		int playedState;

		/// <summary>
		/// The numbers differ from Unity's own StringToHash, so ids here only match other calls
		/// made in this stub.
		/// </summary>
		public static int StringToHash(string name)
		{
			int h = 17;
			foreach (char c in name)
				h = h * 31 + c;
			return h;
		}
		public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash, int layer, float normalizedTime) { playedState = stateNameHash; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { parameters[id] = true; }
		public void SetInteger(int id, int value) { parameters[id] = value; }
		public void SetFloat(int id, float value) { parameters[id] = value; }
	}
}
