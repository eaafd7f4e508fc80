// Stand-in for the Unity engine (not the engine): objects, components, behaviours and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] public string name;
		[NonSerialized] internal bool destroyed;

		internal virtual bool IsAlive => !destroyed;

		/// <summary>A destroyed object equals null, as in the engine.</summary>
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || !a.IsAlive, bNull = b is null || !b.IsAlive;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null) && o.IsAlive;
		public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
		public override int GetHashCode() => base.GetHashCode();

		/// <summary>Copies a prefab's whole hierarchy, its components and their field values; references inside the prefab point at their copies.</summary>
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			var map = new Dictionary<Object, Object>();
			var copy = Engine.Clone(original.transform, null, map).gameObject;
			foreach (var pair in map.Where(p => p.Key is Component))
			{
				Engine.CopyFields(pair.Key, pair.Value, map);
			}
			copy.transform.position = position;
			// The rotation argument is ignored and every copy starts unrotated, unlike Unity,
			// which gives the copy the rotation passed in.
			copy.transform.eulerAngles = Vector3.zero;
			Engine.Wake(copy);
			return copy;
		}

		public static void Destroy(Object o)
		{
			// Only a GameObject is queued for destruction; passing a component does nothing in
			// this stub, whereas Unity removes that component from its object.
			if (o is GameObject go)
			{
				Engine.toDestroy.Add(go);
			}
		}

		public static void DestroyImmediate(Object o)
		{
			if (o is GameObject go)
			{
				Engine.DestroyNow(go);
			}
		}

		public static void DontDestroyOnLoad(Object o)
		{
			((o as Component)?.gameObject ?? (GameObject)o).transform.Root.gameObject.keep = true;
		}

		public static Object FindObjectOfType(Type type) => Engine.Active<Component>().FirstOrDefault(type.IsInstanceOfType);

		public static T[] FindObjectsOfType<T>() where T : Object => Engine.Active<T>().ToArray();
	}

	public class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool keep;
		public string tag = "Untagged";

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			activeSelf = true;
			Attach(new Transform());
			Engine.objects.Add(this);
		}

		public Transform transform { get; private set; }
		public bool activeSelf { get; internal set; }
		public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		internal Component Attach(Component c)
		{
			c.gameObject = this;
			if (c is Transform t)
			{
				if (transform != null)
				{
					t.Take(transform);
					components.Remove(transform);
				}
				transform = t;
				components.Insert(0, t);
			}
			else
			{
				components.Add(c);
			}
			return c;
		}

		/// <summary>Adding a RectTransform replaces the Transform. A behaviour added to an active object wakes at once, except while a scene is built.</summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var c = (T)Attach(new T());
			if (c is MonoBehaviour b)
			{
				Engine.Wake(b);
			}
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public bool CompareTag(string value) => tag == value;

		public void SetActive(bool value)
		{
			if (value == activeSelf)
			{
				return;
			}
			bool was = activeInHierarchy;
			activeSelf = value;
			if (was && !value)
			{
				Engine.Disable(this);
			}
			else if (!was && activeInHierarchy)
			{
				Engine.Wake(this);
			}
		}
	}

	public class Component : Object
	{
		[NonSerialized] private GameObject owner;

		public GameObject gameObject { get => owner; internal set { owner = value; name = value.name; } }
		public Transform transform => gameObject.transform;
		internal override bool IsAlive => !destroyed && owner != null && !owner.destroyed;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public bool CompareTag(string value) => gameObject.CompareTag(value);
	}

	public class MonoBehaviour : Component
	{
		[NonSerialized] internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { routine = routine, owner = this };
			Engine.coroutines.Add(co);
			Engine.Resume(co);
			return co;
		}
	}

	/// <summary>A running coroutine: it stops when its object goes inactive or is destroyed.</summary>
	public class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal int frame;
		internal float wakeAt;
		internal bool waitsForFixedUpdate, done;
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForFixedUpdate { }

	/// <summary>Position and rotation; a child keeps its offset from its parent and moves with it.</summary>
	public class Transform : Component
	{
		[NonSerialized] private Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		private Vector3 localPosition, euler;
		public Vector3 localScale = Vector3.one;

		public Transform parent => parentTransform;
		internal Transform Root => parentTransform == null ? this : parentTransform.Root;
		internal IEnumerable<Transform> Subtree => new[] { this }.Concat(children.ToList().SelectMany(c => c.Subtree));

		public Vector3 position
		{
			// A child's world position is just its parent's position plus its offset, so the
			// parent's rotation and scale never affect it, unlike Unity, where the offset turns
			// and scales with the parent.
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}

		/// <summary>Degrees from 0 up to 360: x pitches, y turns, z rolls.</summary>
		public Vector3 eulerAngles
		{
			get => euler;
			set => euler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
		}

		public Vector3 forward
		{
			get
			{
				double p = euler.x * Math.PI / 180, y = euler.y * Math.PI / 180;
				return new Vector3((float)(Math.Cos(p) * Math.Sin(y)), (float)-Math.Sin(p), (float)(Math.Cos(p) * Math.Cos(y)));
			}
			set
			{
				if (value.sqrMagnitude > 0f)
				{
					double flat = Math.Sqrt(value.x * value.x + value.z * value.z);
					eulerAngles = new Vector3((float)(Math.Atan2(-value.y, flat) * 180 / Math.PI), (float)(Math.Atan2(value.x, value.z) * 180 / Math.PI), 0f);
				}
			}
		}

		static float Wrap(float degrees) => (degrees % 360f + 360f) % 360f;

		public void SetParent(Transform newParent)
		{
			var world = position;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			position = world;
		}

		internal void Take(Transform old)
		{
			localPosition = old.localPosition;
			euler = old.euler;
			localScale = old.localScale;
			var p = old.parent;
			old.SetParent(null);
			SetParent(p);
			foreach (var child in old.children.ToList())
			{
				child.SetParent(this);
			}
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
	}
}
