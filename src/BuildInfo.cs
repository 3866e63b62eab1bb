/*
 * What kind of build is running: the platform (from Application.platform and Application.isEditor)
 * and, from Debug.isDebugBuild (the host's development-build setting), whether the debug menu and
 * web logging are on and whether this is a release build.
 */
using UnityEngine;

namespace Titan
{
	public static class BuildInfo
	{
		public static bool IsAndroid()
		{
			return Application.platform == RuntimePlatform.Android;
		}

		public static bool IsIos()
		{
			return Application.platform == RuntimePlatform.IPhonePlayer;
		}

		public static bool IsEditor()
		{
			return Application.isEditor;
		}

		public static bool IsRelease()
		{
			return !Debug.isDebugBuild;
		}

		public static bool IsDebugMenuEnabled()
		{
			return Debug.isDebugBuild;
		}

		public static bool IsLoggingEnabled()
		{
			return Debug.isDebugBuild;
		}
	}
}
