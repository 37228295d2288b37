using System.Collections.Generic;
using UnityEngine;

// Shows the latest log messages on screen, over the game (LogTopics' "Show logs on screen").
public class GUILog : MonoBehaviour
{
	private const int MaxLines = 30;

	private static GUILog Current;

	private readonly Queue<string> Lines = new Queue<string>();

	public static void Create()
	{
		if (Current != null)
		{
			return;
		}
		var gameObject = new GameObject(typeof(GUILog).Name);
		DontDestroyOnLoad(gameObject);
		Current = gameObject.AddComponent<GUILog>();
	}

	public static void Destroy()
	{
		if (Current == null)
		{
			return;
		}
		Destroy(Current.gameObject);
		Current = null;
	}

	private void OnEnable()
	{
		Application.logMessageReceived += OnLogMessage;
	}

	private void OnDisable()
	{
		Application.logMessageReceived -= OnLogMessage;
	}

	private void OnLogMessage(string message, string stackTrace, LogType type)
	{
		Lines.Enqueue(type == LogType.Log ? message : "{0}: {1}".Args(type, message));
		while (Lines.Count > MaxLines)
		{
			Lines.Dequeue();
		}
	}

	private void OnGUI()
	{
		foreach (var line in Lines)
		{
			GUILayout.Label(line);
		}
	}
}
