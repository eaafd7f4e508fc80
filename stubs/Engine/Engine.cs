// Stand-in for the Unity engine (not the engine): the host loop that runs frames, messages, coroutines,
// scenes, trigger physics and the camera's visibility. A host program registers the scenes and calls Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<GameObject> toDestroy = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static bool building;
		internal static string activeScene = "", pendingScene;
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
		static HashSet<(Collider, Collider)> overlapping = new HashSet<(Collider, Collider)>();
		static int frame;

		/// <summary>The exceptions that the game's code threw; each is logged and the engine goes on.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		/// <summary>Registers the code that builds a scene: it sets each object's fields before any wakes.</summary>
		public static void AddScene(string name, Action build) => scenes[name] = build;

		/// <summary>Loads a scene now, as the engine does with its first scene.</summary>
		public static void LoadScene(string name)
		{
			pendingScene = null;
			foreach (var go in objects.Where(o => o.transform.parent == null && !o.keep).ToList())
			{
				DestroyNow(go);
			}
			objects.RemoveAll(o => o.destroyed);
			overlapping.Clear();
			if (!scenes.TryGetValue(name, out var build))
			{
				Debug.LogException(new ArgumentException("Scene '" + name + "' is not registered"));
				return;
			}
			activeScene = name;
			int first = objects.Count;
			building = true;
			try
			{
				build();
			}
			finally
			{
				building = false;
			}
			foreach (var go in objects.Skip(first).Where(o => o.transform.parent == null).ToList())
			{
				Wake(go);
			}
		}

		/// <summary>Makes a prefab of an object made while a scene is built: it stays out of the scene.</summary>
		public static GameObject Asset(GameObject go)
		{
			foreach (var t in go.transform.Subtree)
			{
				objects.Remove(t.gameObject);
			}
			return go;
		}

		/// <summary>Runs whole frames of Time.deltaTime for the given game time.</summary>
		public static void Run(float seconds)
		{
			for (int i = (int)Math.Round(seconds / Time.deltaTime); i > 0; i--)
			{
				Step();
			}
		}

		/// <summary>One frame: Start, physics, Update, coroutines, visibility, destroys, then a scene load.</summary>
		public static void Step()
		{
			frame++;
			Time.time += Time.deltaTime;
			var behaviours = Active<MonoBehaviour>().ToList();
			foreach (var b in behaviours.Where(b => !b.started))
			{
				if (b.IsAlive && b.gameObject.activeInHierarchy)
				{
					b.started = true;
					Send(b, "Start");
				}
			}
			Physics.Simulate();
			ResumeWhere(co => co.waitsForFixedUpdate);
			Triggers();
			foreach (var b in behaviours)
			{
				if (b.started && b.IsAlive && b.gameObject.activeInHierarchy)
				{
					Send(b, "Update");
				}
			}
			ResumeWhere(co => !co.waitsForFixedUpdate && co.wakeAt <= Time.time + 1e-4f);
			Visibility();
			foreach (var go in toDestroy.ToList())
			{
				DestroyNow(go);
			}
			toDestroy.Clear();
			objects.RemoveAll(o => o.destroyed);
			if (pendingScene != null)
			{
				LoadScene(pendingScene);
			}
		}

		/// <summary>A fresh engine: no objects, time 0, PlayerPrefs read again from Application.persistentDataPath.</summary>
		public static void Reset()
		{
			foreach (var go in objects.Where(o => o.transform.parent == null).ToList())
			{
				DestroyNow(go);
			}
			objects.Clear();
			coroutines.Clear();
			toDestroy.Clear();
			overlapping.Clear();
			Errors.Clear();
			AudioSource.played.Clear();
			pendingScene = null;
			activeScene = "";
			frame = 0;
			Time.time = 0f;
			Input.acceleration = Vector3.zero;
			Random.InitState(0);
			PlayerPrefs.Load();
			GoogleMobileAds.Api.RewardBasedVideoAd.instance = null;
		}

		internal static IEnumerable<GameObject> Live() => objects.Where(o => !o.destroyed);

		internal static IEnumerable<T> Active<T>() => Live().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>());

		/// <summary>Calls a message by name on a behaviour, private ones too; an exception is logged.</summary>
		internal static void Send(MonoBehaviour b, string message, params object[] args)
		{
			var key = (b.GetType(), message, args.Length);
			if (!messages.TryGetValue(key, out var method))
			{
				for (var t = b.GetType(); method == null && t != null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				}
				messages[key] = method;
			}
			try
			{
				method?.Invoke(b, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		internal static void Send(GameObject go, string message, params object[] args)
		{
			foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
			{
				Send(b, message, args);
			}
		}

		/// <summary>Awake (once) and OnEnable for the behaviours of an object and its children that are active.</summary>
		internal static void Wake(GameObject go)
		{
			foreach (var t in go.transform.Subtree)
			{
				t.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(Wake);
			}
		}

		internal static void Wake(MonoBehaviour b)
		{
			if (b.IsAlive && b.gameObject.activeInHierarchy && !building)
			{
				if (!b.awoken)
				{
					b.awoken = true;
					Send(b, "Awake");
				}
				if (b.IsAlive && b.gameObject.activeInHierarchy)
				{
					Send(b, "OnEnable");
				}
			}
		}

		/// <summary>OnDisable for an object that went inactive and its active children; their coroutines stop and their renderers are no longer visible.</summary>
		internal static void Disable(GameObject go)
		{
			foreach (var c in go.components.ToList())
			{
				if (c is MonoBehaviour b && b.awoken)
				{
					coroutines.ForEach(co => co.done |= co.owner == b);
					Send(b, "OnDisable");
				}
				if (c is Renderer r)
				{
					r.isVisible = false;
				}
			}
			foreach (var child in go.transform.children.ToList().Where(t => t.gameObject.activeSelf))
			{
				Disable(child.gameObject);
			}
		}

		internal static void DestroyNow(GameObject go)
		{
			if (go.destroyed)
			{
				return;
			}
			if (go.activeInHierarchy)
			{
				Disable(go);
			}
			var subtree = go.transform.Subtree.ToList();
			foreach (var b in subtree.SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).Where(b => b.awoken).ToList())
			{
				Send(b, "OnDestroy");
			}
			subtree.ForEach(t => t.gameObject.destroyed = true);
			go.transform.SetParent(null);
		}

		internal static void Resume(Coroutine co)
		{
			if (co.done || !co.owner.IsAlive || !co.owner.gameObject.activeInHierarchy)
			{
				co.done = true;
				return;
			}
			co.frame = frame;
			try
			{
				if (!co.routine.MoveNext())
				{
					co.done = true;
					return;
				}
			}
			catch (Exception e)
			{
				co.done = true;
				Debug.LogException(e);
				return;
			}
			var current = co.routine.Current;
			co.waitsForFixedUpdate = current is WaitForFixedUpdate;
			co.wakeAt = Time.time + (current is WaitForSeconds wait ? wait.seconds : 0f);
		}

		static void ResumeWhere(Func<Coroutine, bool> ready)
		{
			foreach (var co in coroutines.ToList())
			{
				if (!co.done && co.frame < frame && ready(co))
				{
					Resume(co);
				}
			}
			coroutines.RemoveAll(co => co.done);
		}

		/// <summary>Two enabled colliders that start to overlap, one at least a trigger, both get OnTriggerEnter, the one made first first.</summary>
		static void Triggers()
		{
			var colliders = Active<Collider>().Where(c => c.enabled).ToList();
			var now = new HashSet<(Collider, Collider)>();
			var entered = new List<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					var pair = (colliders[i], colliders[j]);
					if (colliders[i].bounds.Overlaps(colliders[j].bounds))
					{
						now.Add(pair);
						if (!overlapping.Contains(pair) && (colliders[i].isTrigger || colliders[j].isTrigger))
						{
							entered.Add(pair);
						}
					}
				}
			}
			overlapping = now;
			foreach (var (a, b) in entered)
			{
				Send(a.gameObject, "OnTriggerEnter", b);
				Send(b.gameObject, "OnTriggerEnter", a);
			}
		}

		/// <summary>A renderer is visible while its bounds lie between the camera's z and its far plane ahead.</summary>
		static void Visibility()
		{
			var cam = Camera.main;
			float z = cam == null ? 0f : cam.transform.position.z;
			foreach (var r in Live().SelectMany(o => o.components.OfType<Renderer>()).ToList())
			{
				bool active = r.IsAlive && r.gameObject.activeInHierarchy;
				var b = r.bounds;
				bool visible = active && cam != null && b.max.z >= z && b.min.z <= z + cam.farClipPlane;
				if (visible != r.isVisible)
				{
					r.isVisible = visible;
					if (active)
					{
						Send(r.gameObject, visible ? "OnBecameVisible" : "OnBecameInvisible");
					}
				}
			}
		}

		internal static Bounds BoundsOf(Transform t, Mesh mesh)
		{
			var size = mesh == null ? Vector3.zero : mesh.size;
			return new Bounds(t.position + Vector3.up * (size.y / 2), size);
		}

		internal static Transform Clone(Transform source, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.gameObject.name) { tag = source.gameObject.tag };
			go.activeSelf = source.gameObject.activeSelf;
			map[source.gameObject] = go;
			foreach (var c in source.gameObject.components)
			{
				map[c] = c.GetType() == typeof(Transform) ? go.transform : go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
			}
			go.transform.SetParent(parent);
			foreach (var child in source.children)
			{
				Clone(child, go.transform, map);
			}
			return go.transform;
		}

		/// <summary>Copies the fields that the engine keeps: its own components' fields, and a script's public and [SerializeField] ones.</summary>
		internal static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			for (var t = from.GetType(); t != typeof(Object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool kept = t.Assembly == typeof(Engine).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField));
					if (kept && !f.IsDefined(typeof(NonSerializedAttribute)))
					{
						f.SetValue(to, Remap(f.GetValue(from), map));
					}
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
				case Object o:
					return map.TryGetValue(o, out var copy) ? copy : o;
				case Array array when typeof(Object).IsAssignableFrom(array.GetType().GetElementType()):
					var newArray = (Array)array.Clone();
					for (int i = 0; i < array.Length; i++)
					{
						newArray.SetValue(Remap(array.GetValue(i), map), i);
					}
					return newArray;
				case IList list when value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]):
					var newList = (IList)Activator.CreateInstance(value.GetType());
					foreach (var item in list)
					{
						newList.Add(Remap(item, map));
					}
					return newList;
				default:
					return value;
			}
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		/// <summary>The scene changes at the end of the frame.</summary>
		public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;

		public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
	}
}
