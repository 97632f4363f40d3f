// The example: the game as the Unity player runs it, on the engine stand-in. Frames run in real time; Debug writes
// the log to the console. Usage: dotnet run --project example -- [seconds]   (no seconds: runs until stopped)
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 0f;
		Console.WriteLine("GAME_SERVER=" + Environment.GetEnvironmentVariable("GAME_SERVER") + ", data folder " + Engine.DataPath);
		GameSetup.Install();
		GameSetup.LoadFirstScene();
		SceneManager.instance.OnSceneChange += () => Debug.Log("Scene loaded: " + Application.loadedLevelName);
		Engine.RunRealTime(seconds);
		Engine.Quit();
	}
}
