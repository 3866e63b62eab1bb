/* Stand-in for UnityEngine's Ping and AndroidJavaClass/AndroidJavaObject, UnityEngine.SceneManagement, UnityEngine.Rendering and UnityEngine.Assertions: the few members the game names. */
using System;
using System.Threading.Tasks;

namespace UnityEngine
{
	/* Pings the address given by the host (PingAddress, default 127.0.0.1) whatever address the game names. */
	public sealed class Ping
	{
		public static string PingAddress = "127.0.0.1";
		volatile int result = -1;
		volatile bool finished;

		public Ping(string address)
		{
			Task.Run(() =>
			{
				try
				{
					System.Net.NetworkInformation.PingReply r = new System.Net.NetworkInformation.Ping().Send(PingAddress, 2000);
					if (r.Status == System.Net.NetworkInformation.IPStatus.Success)
						result = Math.Max(1, (int)r.RoundtripTime);
				}
				catch (Exception)
				{
				}
				finished = true;
			});
		}

		public bool isDone { get { return finished; } }
		public int time { get { return result; } }
	}

	/* No Java here: every call throws, as on a machine without the Android runtime. */
	public class AndroidJavaObject
	{
		internal AndroidJavaObject(string className) { throw new Exception("No Android Java runtime: " + className); }
		public T Call<T>(string methodName, params object[] args) { throw new Exception("No Android Java runtime"); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
		public T GetStatic<T>(string fieldName) { throw new Exception("No Android Java runtime"); }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager { }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.Assertions
{
	public static class Assert { }
}
