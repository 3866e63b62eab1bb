/* The start: plays the Unity player. Makes the first scene in code, runs frames at a fixed 1/60 s and feeds
   the commands read from standard input (tap, touch, move, release, back, wait, pause, resume, screen). */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Titan.Audio;
using Titan.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
	static bool failed;

	static int Main(string[] args)
	{
		for (int i = 0; i < args.Length; i++)
		{
			string value = i + 1 < args.Length ? args[i + 1] : "";
			switch (args[i])
			{
				case "--save": Application.persistentDataPath = Path.GetFullPath(value); i++; break;
				case "--version": Application.version = value; i++; break;
				case "--release": Debug.isDebugBuild = false; break;
				case "--language" when Enum.TryParse(value, out SystemLanguage language): Application.systemLanguage = language; i++; break;
				case "--screen":
					string[] size = value.Split('x');
					Screen.width = int.Parse(size[0]);
					Screen.height = int.Parse(size[1]);
					i++;
					break;
				default:
					Console.Error.WriteLine("usage: Host [--save DIR] [--screen WxH] [--version V] [--release] [--language NAME]");
					return 2;
			}
		}
		Application.logMessageReceived += (text, stack, type) => failed |= type == LogType.Exception;

		MakeFirstScene();
		Check();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				continue;
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			try
			{
				Run(parts[0], arg);
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				Console.Error.WriteLine("bad arguments: " + line);
			}
			Check();
		}
		PlayerLoop.SendToAll("OnApplicationPause", true);
		PlayerLoop.SendToAll("OnApplicationQuit");
		return failed ? 1 : 0;
	}

	/* The first scene: the event system and the one object holding the managers, in the order their Awake needs. */
	public static void MakeFirstScene()
	{
		new GameObject("EventSystem").AddComponent<EventSystem>();
		GameObject managers = new GameObject("GameManager");
		/* The scene's shared sounds, as the editor set them on AudioManager. */
		AudioManager.GlobalAudioObjects sounds = managers.AddComponent<AudioManager>().globalAudioObjects;
		sounds.mainMenuMusicAO = Resources.Load<AudioObject>("Audio/MainMenuMusic");
		sounds.matchMusicAO = Resources.Load<AudioObject>("Audio/MatchMusic");
		sounds.coinAO = Resources.Load<AudioObject>("Audio/Coin");
		sounds.gemAO = Resources.Load<AudioObject>("Audio/Gem");
		sounds.buttonSound_Low = Resources.Load<AudioObject>("Audio/ButtonLow");
		sounds.buttonSound_High = Resources.Load<AudioObject>("Audio/ButtonHigh");
		/* On its own child, made from its data: in a release build its Awake switches its object off. */
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Managers/DebugManager"), managers.transform).name = "DebugManager";
		managers.AddComponent<VisualEffectManager>();
		managers.AddComponent<GameManager>();
	}

	static void Run(string command, string arg)
	{
		switch (command)
		{
			case "tap":
				Button button = Hierarchy().Select(h => h.go.GetComponent<Button>() is Button b && b.enabled && b.IsInteractable() && (h.go.name == arg || h.path == arg) ? b : null).FirstOrDefault(b => b != null);
				if (button == null)
				{
					Console.WriteLine("tap: no active, interactable button " + arg);
					return;
				}
				Console.WriteLine("tap " + Hierarchy().First(h => h.go == button.gameObject).path);
				try
				{
					Press(button);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				Frame();
				break;
			case "touch":
			case "move":
				float[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
				Finger(new Vector2(xy[0], xy[1]), command == "touch" || Input.touchCount == 0 ? TouchPhase.Began : TouchPhase.Moved);
				Frame();
				break;
			case "release":
				if (Input.touchCount > 0)
				{
					Finger(Input.GetTouch(0).position, TouchPhase.Ended);
					Frame();
				}
				break;
			case "back":
				Input.PressKey(KeyCode.Escape);
				Frame();
				break;
			case "wait":
				for (int n = (int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) * 60f); n > 0; n--)
					Frame();
				break;
			case "pause":
			case "resume":
				PlayerLoop.SendToAll("OnApplicationPause", command == "pause");
				break;
			case "screen":
				Show();
				break;
			default:
				Console.Error.WriteLine("unknown command: " + command + " (tap NAME|PATH, touch X Y, move X Y, release, back, wait SECONDS, pause, resume, screen)");
				break;
		}
	}

	/* A finger on the button: pointer down, up and click through the EventSystem. */
	public static void Press(Button button)
	{
		PointerEventData data = new PointerEventData(EventSystem.current) { pointerId = 0, position = button.transform.position };
		EventSystem.pointerTarget = button.gameObject;
		try
		{
			button.OnPointerDown(data);
			button.OnPointerUp(data);
			button.OnPointerClick(data);
		}
		finally
		{
			EventSystem.pointerTarget = null;
		}
	}

	static void Finger(Vector2 position, TouchPhase phase)
	{
		Input.touches = new[] { new Touch { fingerId = 0, position = position, phase = phase } };
		Input.mousePosition = position;
	}

	/* One frame; afterwards a finger that began or moved stands still, and a lifted one is gone. */
	static void Frame()
	{
		PlayerLoop.RunFrame(1f / 60f);
		if (Input.touchCount > 0)
		{
			if (Input.GetTouch(0).phase == TouchPhase.Ended)
				Input.touches = new Touch[0];
			else
				Finger(Input.GetTouch(0).position, TouchPhase.Stationary);
		}
		Check();
	}

	/* An exception logged by the engine ends the run with exit code 1 (its stack is on stderr already); Application.Quit with 0. */
	static void Check()
	{
		if (failed)
			Environment.Exit(1);
		if (Application.quitRequested)
		{
			PlayerLoop.SendToAll("OnApplicationQuit");
			Environment.Exit(failed ? 1 : 0);
		}
	}

	static void Show()
	{
		GameManager gm = GameManager.Instance;
		Console.WriteLine("state: " + (gm == null || gm.CurrentGameStateEnum == GameStateEnum.Count ? "none" : gm.CurrentGameStateEnum.ToString()));
		string dialog = gm?.CurrentDialogState == null ? "none" : gm.CurrentDialogState.thisDialogStateEnum.ToString();
		if (gm?.DialogStateStack != null && gm.DialogStateStack.Count > 0)
			dialog += " (below: " + string.Join(", ", gm.DialogStateStack.Select(d => d.thisDialogStateEnum)) + ")";
		Console.WriteLine("dialog: " + dialog);
		foreach ((GameObject go, string path) in Hierarchy())
			foreach (Text t in go.GetComponents<Text>())
				if (t.enabled)
					Console.WriteLine(path + " \"" + t.text.Replace("\n", "\\n") + "\"");
	}

	/* Every active GameObject with its path, depth first in hierarchy order; the n-th sibling of the same name is "name#n". */
	static IEnumerable<(GameObject go, string path)> Hierarchy()
	{
		return PlayerLoop.RootGameObjects().SelectMany(g => Walk(g, g.name));
	}

	static IEnumerable<(GameObject go, string path)> Walk(GameObject go, string path)
	{
		if (!go.activeSelf)
			yield break;
		yield return (go, path);
		for (int i = 0; i < go.transform.childCount; i++)
		{
			string name = go.transform.GetChild(i).name;
			int same = Enumerable.Range(0, i).Count(j => go.transform.GetChild(j).name == name);
			foreach ((GameObject, string) child in Walk(go.transform.GetChild(i).gameObject, path + "/" + name + (same > 0 ? "#" + (same + 1) : "")))
				yield return child;
		}
	}
}
