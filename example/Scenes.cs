// The game's scenes, built in code as the engine would load them from scene files: the game's own
// classes with their [SerializeField]s set by name, and blank placeholder meshes, materials and clips.
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using BeltezaGames;

/// <summary>
/// Builds the game's four scenes in code. Each builder creates objects and fills their fields by
/// name through Set before any Awake runs, because Engine.LoadScene keeps building set while the
/// builder runs and wakes the new root objects only afterwards. Objects passed to Engine.Asset drop
/// out of the scene and serve as prefabs.
/// </summary>
public static class Scenes
{
	public const string Gameplay = "Gameplay";
	/// <summary>
	/// This size is shared by the player, the eight vehicles and the Home preview, so their mesh
	/// bounds match.
	/// </summary>
	static readonly Vector3 carSize = new Vector3(1.8f, 1.4f, 4f);

	public static void Register()
	{
		// The Logo Image sits on its own root object, not under TurnScene, so both are woken as
		// separate roots.
		Engine.AddScene("Splash", () => Make("TurnScene").AddComponent<TurnScene>().Logo = Make("Logo").AddComponent<Image>());
		Engine.AddScene("Home", () =>
		{
			// The Home scene needs its own CharacterManager, since loading a scene destroys every
			// root object of the last one that was not kept.
			Characters();
			var preview = Body("CharacterPreview", carSize, new Material());
			preview.AddComponent<CharacterChanger>()
				.Set("mainCharMesh", preview.GetComponent<MeshFilter>())
				.Set("mainCharMeshRender", preview.GetComponent<MeshRenderer>());
		});
		// SceneLoader's Start loads whatever name SetTargetScene stored, so that name must be set
		// before this scene loads.
		Engine.AddScene("Loading", () => Make("SceneLoader").AddComponent<SceneLoader>());
		Engine.AddScene(Gameplay, BuildGameplay);
	}

	static void BuildGameplay()
	{
		// The camera sits 8 units behind the origin and 5 above it.
		var camera = Make("Main Camera");
		camera.transform.position = new Vector3(0f, 5f, -8f);
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraController>();

		// The "Player" tag is what ItemController checks when a coin's trigger is entered.
		var player = Car("Player", "Player", new Material());
		player.AddComponent<PlayerController>()
			.Set("rigidBody", player.GetComponent<Rigidbody>())
			.Set("meshFilter", player.GetComponent<MeshFilter>())
			.Set("meshRender", player.GetComponent<MeshRenderer>())
			.Set("meshCollider", player.GetComponent<MeshCollider>());

		// These two materials are shared: GameManager receives them, and every ground prefab uses
		// one of them.
		var lightGround = new Material { name = "LightGround" };
		var darkGround = new Material { name = "DarkGround" };
		// Each tuple is a name and a light RGB colour; the dark colour is 70% of it, so Country
		// (0.4, 0.7, 0.3) gives (0.28, 0.49, 0.21). Each side gets a light and a dark piece,
		// making twelve ground prefabs in all.
		var environments = new[] { ("Country", 0.4f, 0.7f, 0.3f), ("Mountain", 0.5f, 0.45f, 0.4f), ("City", 0.6f, 0.6f, 0.6f) }
			.Select(e => new EnvironmentStruct
			{
				LightGroundColor = new Color(e.Item2, e.Item3, e.Item4),
				DarkGroundColor = new Color(e.Item2 * 0.7f, e.Item3 * 0.7f, e.Item4 * 0.7f),
				LeftGroundPrefabs = new List<GameObject> { Ground(e.Item1, lightGround), Ground(e.Item1, darkGround) },
				RightGroundPrefabs = new List<GameObject> { Ground(e.Item1, lightGround), Ground(e.Item1, darkGround) },
			}).ToArray();

		// Taken out of the scene before its ParticleSystem is added. GameManager is given that
		// component, not the object.
		var burning = Engine.Asset(Make("CarBurning"));
		burning.AddComponent<ParticleSystem>();
		var coin = Body("Coin", Vector3.one, new Material { color = new Color(1f, 0.85f, 0f) });
		coin.AddComponent<ItemController>();
		// The coin's trigger collider is added before Engine.Asset, so its pooled copies keep it.
		Collide(coin, true);

		Make("GameManager").AddComponent<GameManager>()
			.Set("lightGroundMaterial", lightGround)
			.Set("darkGroundMaterial", darkGround)
			.Set("streetPathPrefab", StreetPath())
			.Set("coinPrefab", Engine.Asset(coin))
			.Set("carBurningPrefab", burning.GetComponent<ParticleSystem>())
			.Set("vehiclePrefabs", Enumerable.Range(0, 8).Select(Vehicle).ToArray())
			.Set("environments", environments);

		BuildUI();
		var sound = Make("SoundManager").AddComponent<SoundManager>();
		// Only public fields of type AudioClip are filled, each with a blank clip named after its
		// field.
		foreach (var clip in typeof(SoundManager).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
		{
			clip.SetValue(sound, new AudioClip { name = clip.Name });
		}
		Make("ScoreManager").AddComponent<ScoreManager>();
		Make("CoinManager").AddComponent<CoinManager>();
		Make("ShareManager").AddComponent<ShareManager>();
		Make("GoogleMgr").AddComponent<GoogleMgr>();
		// This second CharacterManager belongs to the Gameplay scene; Home builds its own.
		Characters();
	}

	/// <summary>A street path 10 wide and 20 long: three lanes of vehicle and coin spawn points, a barrier rail on each side.</summary>
	static GameObject StreetPath()
	{
		// Through Body, the path's mesh is 10 wide, 0.1 high and 20 long.
		var path = Body("StreetPath", new Vector3(10f, 0.1f, 20f), new Material());
		var lanes = new[] { -3.3f, 0f, 3.3f };
		// The point is a child of the path, which lies at the origin, so the position set here is
		// also its offset from the path.
		Transform Point(string name, float x, float z)
		{
			var t = Make(name, path.transform).transform;
			t.position = new Vector3(x, 0f, z);
			return t;
		}
		// One vehicle spawn point per lane, all at z 0.
		var spc = path.AddComponent<StreetPathController>()
			.Set("meshRender", path.GetComponent<MeshRenderer>())
			.Set("vehicleTrans", lanes.Select(x => Point("VehiclePoint", x, 0f)).ToArray());
		// Fills the fields coinTrans_0, coinTrans_1 and coinTrans_2. Each holds four points in its
		// own lane at z −6, −2, 2 and 6, giving twelve coin points.
		for (int i = 0; i < 3; i++)
		{
			spc.Set("coinTrans_" + i, new[] { -6f, -2f, 2f, 6f }.Select(z => Point("CoinPoint", lanes[i], z)).ToArray());
		}
		// The rails stand 0.1 outside the path's half-width of 5. Their colliders are not
		// triggers, so a rail alone never raises OnTriggerEnter; only an overlap with a trigger,
		// such as a car, does.
		foreach (var x in new[] { -5.1f, 5.1f })
		{
			var rail = Make("Rail", path.transform);
			rail.tag = "Barrier";
			rail.transform.position = new Vector3(x, 0f, 0f);
			rail.AddComponent<MeshCollider>().sharedMesh = new Mesh { size = new Vector3(0.2f, 1f, 20f) };
		}
		// Engine.Asset removes the path's whole subtree, so its points and rails stay out of the
		// scene too.
		return Engine.Asset(path);
	}

	/// <summary>A ground piece: its ItemController sends it back to the pool once passed.</summary>
	static GameObject Ground(string environment, Material material)
	{
		// The ground is given no collider, so it takes no part in trigger checks; it is hidden
		// only by leaving the camera's view.
		var ground = Body(environment + "Ground", new Vector3(20f, 0.1f, 20f), material);
		ground.AddComponent<ItemController>();
		return Engine.Asset(ground);
	}

	static GameObject Vehicle(int index)
	{
		// The colour moves from blue toward red with the index: 0 gives (0, 0.3, 1) and 7 gives
		// (0.7, 0.3, 0.3).
		var vehicle = Car("Vehicle" + index, "Vehicle", new Material { color = new Color(0.1f * index, 0.3f, 1f - 0.1f * index) });
		vehicle.AddComponent<VehicleController>()
			.Set("rigid", vehicle.GetComponent<Rigidbody>())
			.Set("meshRender", vehicle.GetComponent<MeshRenderer>())
			.Set("meshCollider", vehicle.GetComponent<MeshCollider>());
		return Engine.Asset(vehicle);
	}

	/// <summary>
	/// Returns a scene object. The caller decides whether it becomes a prefab: Vehicle makes one,
	/// the player stays in the scene.
	/// </summary>
	static GameObject Car(string name, string tag, Material material)
	{
		var car = Body(name, carSize, material);
		car.tag = tag;
		// A kinematic body with a trigger collider, so touching cars report overlaps through
		// OnTriggerEnter.
		car.AddComponent<Rigidbody>().isKinematic = true;
		Collide(car, true);
		return car;
	}

	/// <summary>The HUD, revive, game-over and reward panels; each object is named as GameplayUIManager's field it fills.</summary>
	static void BuildUI()
	{
		var ui = Make("GameplayUIManager").AddComponent<GameplayUIManager>();
		var canvas = Make("Canvas").transform;
		// Creates an object named after a GameplayUIManager field, stores it in that field, and
		// gives it a Text only when a label is passed.
		GameObject Node(string field, Transform parent, string label = null)
		{
			var go = Make(field, parent);
			ui.Set(field, go);
			if (label != null)
			{
				go.AddComponent<Text>().text = label;
			}
			return go;
		}
		// Set returns ui, so Get reads back the Text just stored in that field.
		Text Txt(string field, Transform parent) => ui.Set(field, Make(field, parent).AddComponent<Text>()).Get<Text>(field);
		RectTransform Rect(string field, Transform parent) => ui.Set(field, Make(field, parent).AddComponent<RectTransform>()).Get<RectTransform>(field);

		var gameplay = Node("gameplayUI", canvas).transform;
		Node("pauseBtn", gameplay, "PAUSE");
		Node("unPauseBtn", gameplay, "RESUME");
		Node("turnLeftBtn", gameplay, "<");
		Node("turnRightBtn", gameplay, ">");
		foreach (var field in new[] { "currentScoreTxt_Gameplay", "totalCoinTxt_Gameplay", "speedTxt", "currentDistanceTxt" })
		{
			Txt(field, gameplay);
		}
		var bonus = Node("scoreBonusUI", gameplay).transform;
		Txt("scoreBonusTxt", bonus);
		Rect("scoreBonusUI_CoverImg", bonus);

		var revive = Rect("reviveUIRect", canvas);
		revive.anchoredPosition = new Vector2(0f, 660f);
		Txt("reviveCountDownTxt", revive);
		// These two buttons fill no field; only their labels are set.
		Make("ReviveBtn", revive).AddComponent<Text>().text = "REVIVE";
		Make("SkipBtn", revive).AddComponent<Text>().text = "SKIP";

		var gameOver = Node("gameOverUI", canvas).transform;
		var top = Rect("topBarRect", gameOver);
		Txt("bestDistanceTxt", top);
		Txt("totalCoinTxt_GameOver", top);
		var info = Rect("inforUIRect", gameOver);
		Txt("currentScoreTxt_GameOver", info);
		Txt("bestScoreTxt", info);
		Node("newBest", info, "NEW BEST");
		Txt("collectedCoinsTxt", info);
		var bottom = Rect("bottomBarRect", gameOver);
		foreach (var button in new[] { "HomeBtn", "RestartBtn", "NativeShareBtn", "DoubleCoinsBtn" })
		{
			// "NativeShareBtn" becomes "NATIVESHARE" and "DoubleCoinsBtn" becomes "DOUBLECOINS".
			Make(button, bottom).AddComponent<Text>().text = button.Replace("Btn", "").ToUpperInvariant();
		}

		var reward = Node("rewardUI", canvas).transform;
		Txt("earnedCoinsTxt", reward);
		Node("closeBtn", reward, "CLOSE");
	}

	/// <summary>The CharacterManager with three characters, each its own mesh and material.</summary>
	static void Characters()
	{
		// The characters' heights grow 0.1 with the index (1.3, 1.4, 1.5) and their green rises
		// (0, 0.3, 0.6).
		Make("CharacterManager").AddComponent<CharacterManager>().characters = Enumerable.Range(0, 3)
			.Select(i => Engine.Asset(Body("Character" + i, new Vector3(1.8f, 1.3f + 0.1f * i, 4f), new Material { name = "Character" + i, color = new Color(1f, 0.3f * i, 0.2f) })))
			.ToArray();
	}

	/// <summary>
	/// With no parent the object is a root, which is what LoadScene wakes and later destroys.
	/// </summary>
	static GameObject Make(string name, Transform parent = null)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent);
		return go;
	}

	static GameObject Body(string name, Vector3 size, Material material, Transform parent = null)
	{
		var go = Make(name, parent);
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, size = size };
		go.AddComponent<MeshRenderer>().sharedMaterial = material;
		return go;
	}

	/// <summary>
	/// The collider shares the MeshFilter's mesh, so its bounds match the rendered size. The object
	/// must already have a MeshFilter, as one built by Body does.
	/// </summary>
	static void Collide(GameObject go, bool trigger)
	{
		var collider = go.AddComponent<MeshCollider>();
		collider.sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
		collider.isTrigger = trigger;
	}

	/// <summary>Sets a field by its name, as the engine does from a scene file.</summary>
	public static T Set<T>(this T target, string field, object value)
	{
		// GetField returns null for a name the type does not declare, and the call then throws. It
		// does not see private fields of a base class. Returning target lets calls chain.
		FieldOf(target, field).SetValue(target, value);
		return target;
	}

	/// <summary>Reads a field by its name.</summary>
	public static F Get<F>(this object target, string field) =>
		(F)FieldOf(target, field).GetValue(target);

	static FieldInfo FieldOf(object target, string field) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
}
