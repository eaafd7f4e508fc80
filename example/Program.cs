// The start: does the engine's part. It builds the scenes, starts at "Splash" and reads commands from
// standard input, one a line, as a player's taps and a menu's calls (see the README).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	public static void Main()
	{
		Scenes.Register();
		Engine.LoadScene("Splash");
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Run(line);
		}
		PlayerPrefs.Save();
	}

	/// <summary>Runs one command: wait S, tilt X, load NAME, screen, or Type.Member args.</summary>
	public static void Run(string line)
	{
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return;
		}
		Console.WriteLine("> " + line.Trim());
		try
		{
			switch (words[0])
			{
				case "wait":
					Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
					break;
				case "tilt":
					Input.acceleration = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), 0f, 0f);
					break;
				case "load":
					SceneManager.LoadScene(words[1]);
					Engine.Step();
					break;
				case "screen":
					PrintScreen();
					break;
				default:
					Call(words[0], words.Skip(1).ToArray());
					break;
			}
		}
		catch (TargetInvocationException e)
		{
			Debug.LogException(e.InnerException);
		}
		catch (Exception e)
		{
			Console.WriteLine("error: " + e.Message);
		}
	}

	/// <summary>Calls a public method of the component in the scene, or a static one, or sets a public property.</summary>
	static void Call(string name, string[] args)
	{
		int dot = name.LastIndexOf('.');
		var type = typeof(GameManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == name.Substring(0, Math.Max(dot, 0)))
			?? throw new ArgumentException("unknown command " + name);
		string member = name.Substring(dot + 1);
		var property = type.GetProperty(member);
		var method = property?.GetSetMethod() ?? type.GetMethods().FirstOrDefault(m => m.Name == member && m.GetParameters().Length == args.Length)
			?? throw new ArgumentException("no public " + member + " with " + args.Length + " arguments on " + type.Name);
		var target = method.IsStatic ? null : UnityEngine.Object.FindObjectOfType(type) ?? throw new InvalidOperationException("no " + type.Name + " in the scene");
		method.Invoke(target, method.GetParameters().Select((p, i) => p.ParameterType.IsEnum
			? Enum.Parse(p.ParameterType, args[i], true)
			: Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
	}

	static void PrintScreen()
	{
		Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
		if (PlayerController.Instance)
		{
			Console.WriteLine("car: " + PlayerController.Instance.transform.position);
		}
		foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.text != ""))
		{
			Console.WriteLine("  " + text.name + ": " + text.text);
		}
	}
}
