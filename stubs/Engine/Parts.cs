// Stand-in for the Unity engine (not the engine): rendering, physics, audio, input, screen, files and the UI
// components, as plain state. Nothing is drawn or heard; sizes come from the meshes that a scene gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BigGustave;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max) { }
	}

	public static class Debug
	{
		public static void LogException(Exception exception)
		{
			Engine.Errors.Add(exception);
			Console.WriteLine("Exception: " + exception);
		}
	}

	public static class Time
	{
		/// <summary>The fixed step of one frame, set by the host.</summary>
		public static float deltaTime { get; set; } = 1f / 60f;
		public static float time { get; internal set; }
	}

	public static class Application
	{
		public static int targetFrameRate { get; set; }

		/// <summary>The folder named by PERSISTENT_DATA_PATH, else a folder in the user's local data.</summary>
		public static string persistentDataPath
		{
			get
			{
				var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EndlessRoad");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}

	/// <summary>The phone's sensors, set by the host.</summary>
	public static class Input
	{
		public static Vector3 acceleration { get; set; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 360;
		public static int height { get; set; } = 640;
	}

	/// <summary>Kept in a file under Application.persistentDataPath, written by Save.</summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, string> values = new Dictionary<string, string>();
		static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		static PlayerPrefs() => Load();

		internal static void Load()
		{
			values.Clear();
			if (System.IO.File.Exists(File))
			{
				foreach (var line in System.IO.File.ReadAllLines(File).Where(l => l.Contains('=')))
				{
					values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
				}
			}
		}

		public static void Save() => System.IO.File.WriteAllLines(File, values.Select(p => p.Key + "=" + p.Value));

		public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		public static void SetInt(string key, int value) => values[key] = value.ToString(CultureInfo.InvariantCulture);
		public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		public static void SetFloat(string key, float value) => values[key] = value.ToString("R", CultureInfo.InvariantCulture);
	}

	/// <summary>A blank mesh whose size the scene gives.</summary>
	public class Mesh : Object
	{
		public Vector3 size;
	}

	public class Material : Object
	{
		public Color color = Color.white;

		public Material() { }
		public Material(Material source) { color = source.color; name = source.name; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
	}

	public class Renderer : Component
	{
		private Material shared;
		private bool ownMaterial;

		public bool isVisible { get; internal set; }

		public Material sharedMaterial { get => shared; set { shared = value; ownMaterial = false; } }

		/// <summary>The first read gives the renderer its own copy of its shared material.</summary>
		public Material material
		{
			get
			{
				if (!ownMaterial && shared != null)
				{
					shared = new Material(shared);
					ownMaterial = true;
				}
				return shared;
			}
			set => sharedMaterial = value;
		}

		/// <summary>The mesh's box, resting on the object's position.</summary>
		public Bounds bounds => Engine.BoundsOf(transform, GetComponent<MeshFilter>()?.sharedMesh);
	}

	public class MeshRenderer : Renderer { }

	/// <summary>The view whose far plane bounds what is visible ahead.</summary>
	public class Camera : Component
	{
		public float farClipPlane = 120f;

		public static Camera main => Engine.Active<Camera>().FirstOrDefault();
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		public override Bounds bounds => Engine.BoundsOf(transform, sharedMesh);
	}

	public enum ForceMode { Impulse }

	/// <summary>A body of mass 1: impulses and gravity move it while it isn't kinematic.</summary>
	public class Rigidbody : Component
	{
		private bool kinematic;
		private Vector3 velocity, angularVelocity;

		public bool isKinematic
		{
			get => kinematic;
			set
			{
				kinematic = value;
				if (value)
				{
					velocity = angularVelocity = Vector3.zero;
				}
			}
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) => velocity += force;
		public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque;

		public bool IsSleeping() => kinematic || (velocity.sqrMagnitude < 1e-4f && angularVelocity.sqrMagnitude < 1e-4f);

		internal void Move(float dt)
		{
			velocity += Physics.gravity * dt;
			transform.position += velocity * dt;
			transform.eulerAngles += angularVelocity * (180f / (float)Math.PI) * dt;
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Collider collider;
		public float distance;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		internal static void Simulate()
		{
			foreach (var body in Engine.Active<Rigidbody>().Where(b => !b.isKinematic).ToList())
			{
				body.Move(Time.deltaTime);
			}
		}

		/// <summary>The nearest enabled collider that the ray enters within maxDistance; one that holds the ray's start is not hit.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit { distance = float.MaxValue };
			foreach (var c in Engine.Active<Collider>().Where(c => c.enabled))
			{
				float enter = Entry(ray, c.bounds);
				if (enter > 0f && enter <= maxDistance && enter < hitInfo.distance)
				{
					hitInfo = new RaycastHit { collider = c, distance = enter };
				}
			}
			return hitInfo.collider != null;
		}

		static float Entry(Ray ray, Bounds b)
		{
			float near = float.MinValue, far = float.MaxValue;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] min = { b.min.x, b.min.y, b.min.z }, max = { b.max.x, b.max.y, b.max.z };
			for (int i = 0; i < 3; i++)
			{
				if (d[i] == 0f)
				{
					if (o[i] < min[i] || o[i] > max[i])
					{
						return -1f;
					}
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			return near <= far ? near : -1f;
		}
	}

	public class AudioClip : Object { }

	/// <summary>Keeps what it plays; makes no sound.</summary>
	public class AudioSource : Component
	{
		/// <summary>Every clip played, in order, for the host to read.</summary>
		public static readonly List<AudioClip> played = new List<AudioClip>();

		private bool paused;
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
			paused = false;
			played.Add(clip);
		}

		public void PlayOneShot(AudioClip oneShot, float volumeScale) => played.Add(oneShot);

		public void Pause()
		{
			paused = isPlaying;
			isPlaying = false;
		}

		public void UnPause()
		{
			isPlaying |= paused;
			paused = false;
		}

		public void Stop() => isPlaying = paused = false;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public enum TextureFormat { ARGB32 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }

		/// <summary>Reads a PNG and takes its size.</summary>
		public bool LoadImage(byte[] data)
		{
			var png = Png.Open(data);
			width = png.Width;
			height = png.Height;
			return true;
		}
	}

	/// <summary>The renderer draws nothing, so a capture is a blank PNG of the screen's size.</summary>
	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename) =>
			File.WriteAllBytes(filename, PngBuilder.Create(Screen.width, Screen.height, false).Save());
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = "";
	}

	public class Image : Component
	{
		public Color color = Color.white;
	}
}
