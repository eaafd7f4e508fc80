using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test: a fresh engine, its own PlayerPrefs folder and the game's static modes at their defaults.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "road-tests", Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
		Engine.Reset();
		Scenes.Register();
		GameManager.SetGameMode(GameMode.ONE_WAY);
		GameManager.SetControlMode(ControlMode.CONTROLBTN);
		GameManager.SetEnvironmentIndex(0);
	}

	/// <summary>Runs commands as the start reads them.</summary>
	protected static void Play(params string[] commands) => Array.ForEach(commands, Program.Run);

	/// <summary>Loads the game scene; the GameManager's fields may be set before it starts.</summary>
	protected static GameManager StartRun(float seconds = 0.5f, params (string field, object value)[] config)
	{
		Engine.LoadScene(Scenes.Gameplay);
		foreach (var (field, value) in config)
		{
			GameManager.Instance.Set(field, value);
		}
		Engine.Run(seconds);
		return GameManager.Instance;
	}

	protected static readonly (string, object) NoTraffic = ("vehicleFrequency", 0f);

	protected static T Field<T>(object target, string name) => target.Get<T>(name);

	protected static T UI<T>(string name) => GameplayUIManager.Instance.Get<T>(name);

	/// <summary>An intact vehicle on the car: they touch in the next frame.</summary>
	protected static void Crash()
	{
		GameManager.Instance.CreateVehicle(PlayerController.Instance.transform.position);
		Engine.Step();
	}

	/// <summary>What the stand-ins print while the commands run.</summary>
	protected static string Output(params string[] commands)
	{
		var console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			Play(commands);
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}

	public void Dispose()
	{
		Engine.Reset();
		Directory.Delete(dataPath, true);
	}
}
