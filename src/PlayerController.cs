/*
 * Drives the player's car down the street. Once GameManager enters Playing, Update steers the car
 * from tilt or the on-screen buttons, moves it forward along z, and moves it sideways unless a
 * Barrier is within reach of the side rays. Update also adjusts speed from the speed buttons, but
 * only after a coroutine has first ramped the speed to the minimum over three seconds. Touching an
 * intact Vehicle outside free ride kills the player and records the best distance. The car is then
 * knocked with physics, and the game ends once it settles or three seconds pass. State changes are
 * broadcast through the static PlayerStateChanged event.
 */
using UnityEngine;
using System.Collections;
using System;

public class PlayerController : MonoBehaviour
{
	[Header("Player References")]
	[SerializeField]
	private Rigidbody rigidBody;
	[SerializeField]
	private MeshFilter meshFilter;
	[SerializeField]
	private MeshRenderer meshRender;
	[SerializeField]
	private MeshCollider meshCollider;
	/// <summary>
	/// Created through GameManager on the first death, then reused by toggling it active.
	/// </summary>
	private GameObject carBurningEffect;
	/// <summary>
	/// Side ray origins, built in Start at the front corners as child objects so they move with the
	/// car.
	/// </summary>
	private Transform rayPointLeft;
	private Transform rayPointRight;
	private RaycastHit hit;

	[Header("Player Config")]
	[SerializeField]
	private float minMovingForwardSpeed = 20f; // min speed when player has just born
	[SerializeField]
	private float maxMovingForwardSpeed = 60f; // max speed that player can reach
	[SerializeField]
	private float increaseForwardSpeedFactor = 10f; // factor for increasing speed
	[SerializeField]
	private float normalDecreaseForwardSpeedFactor = 10f;
	[SerializeField]
	private float fastDecreaseForwardSpeedFactor = 20f; // factor for decreasing speed when player clicks decrease speed button
	[SerializeField]
	private float turningSpeed = 60f; // factor for changing direction
	[SerializeField]
	private float rotatingSpeed = 1.2f; // factor for rotating
	[SerializeField]
	private float limitYAngle = 15f; // limit rotating angle
	[SerializeField]
	private Color burnedColor = Color.black; // color when player is burned

	private Vector3 movingDir = Vector3.zero;
	private Vector3 turnDirection = Vector3.zero;
	private Color originalColor = Color.white;
	/// <summary>
	/// Cap on the length of turnDirection, derived from limitYAngle in Start.
	/// </summary>
	private float limitTurnDirLength;
	/// <summary>
	/// In button mode this is a simulated value kept within [-1, 1]; in tilt mode it is the raw
	/// reading.
	/// </summary>
	private float inputX; // input from accelerometer
	/// <summary>
	/// False while IncreasingCurrentMovingSpeed runs; the speed buttons are ignored until it is
	/// true.
	/// </summary>
	private bool isDoneIncreaseSpeed;

	/// <summary>
	/// Starts with an empty handler so it can be invoked without a null check.
	/// </summary>
	public static event Action<PlayerState> PlayerStateChanged = a => { };

	public static PlayerController Instance
	{
		get;
		private set;
	}

	/// <summary>
	/// Starts at Die so that Start's switch to Prepare counts as a change and fires the event.
	/// </summary>
	private PlayerState playerState = PlayerState.Die;

	public PlayerState PlayerState
	{
		get
		{
			return playerState;
		}
		private set
		{
			if (value != playerState)
			{
				playerState = value;
				PlayerStateChanged(playerState);
			}
		}
	}

	public float CurrentMovingForwardSpeed
	{
		get;
		private set;
	}

	private void OnEnable()
	{
		GameManager.GameStateChanged += GameManager_GameStateChanged;
	}

	private void OnDisable()
	{
		GameManager.GameStateChanged -= GameManager_GameStateChanged;
	}

	/// <summary>
	/// Only Playing is handled; it fires for a new run and after a revive.
	/// </summary>
	private void GameManager_GameStateChanged(GameState obj)
	{
		switch (obj)
		{
			case GameState.Playing:
				PlayerLiving();
				break;
		}
	}

	/// <summary>
	/// The newest instance wins: a previous player object is destroyed immediately and replaced.
	/// </summary>
	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			DestroyImmediate(Instance.gameObject);
			Instance = this;
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	// Use this for initialization
	void Start()
	{
		// The property assignment runs first, firing PlayerStateChanged if the state differs; the
		// field then receives the same value.
		playerState = PlayerState = PlayerState.Prepare;
		// Copies the selected character's mesh and material onto this car; the collider reuses
		// that mesh.
		var character = CharacterManager.Instance.characters[CharacterManager.Instance.SelectedIndex];
		meshFilter.mesh = character.GetComponent<MeshFilter>().sharedMesh;
		meshRender.material = character.GetComponent<MeshRenderer>().sharedMaterial;
		meshCollider.sharedMesh = meshFilter.sharedMesh;
		CurrentMovingForwardSpeed = 0;
		// With limitYAngle 15 the cap is 0.333, so movingDir leans at most about 18 degrees from
		// forward.
		limitTurnDirLength = limitYAngle / 45;
		originalColor = meshRender.material.color;

		// Origin at half the car's height, pushed forward by half its depth, then out by half its
		// width on each side.
		Vector3 rayPoint = transform.position + Vector3.up * (meshRender.bounds.size.y / 2);
		Vector3 rayPointCenter = rayPoint + Vector3.forward * (meshRender.bounds.size.z * 0.5f);

		Vector3 collidingPointLeft = rayPointCenter + Vector3.left * meshRender.bounds.size.x / 2;
		Vector3 collidingPointRight = rayPointCenter + Vector3.right * meshRender.bounds.size.x / 2;

		rayPointLeft = new GameObject("RayPointLeft").transform;
		rayPointLeft.position = collidingPointLeft;
		rayPointLeft.SetParent(transform);

		rayPointRight = new GameObject("RayPointRight").transform;
		rayPointRight.position = collidingPointRight;
		rayPointRight.SetParent(transform);
	}

	// Update is called once per frame
	void Update()
	{
		// Input is read only while Living and not paused.
		if (playerState == PlayerState.Living && GameManager.Instance.GameState != GameState.Pause)
		{
			if (GameManager.ControlMode == ControlMode.TILT)
			{
				inputX = Input.acceleration.x;
			}
			else
			{
				// A held button ramps inputX by 1 per second, so reaching full turn from 0 takes
				// one second.
				if (GameplayUIManager.Instance.IsClickingTurnLeftBtn)
				{
					if (inputX > -1)
					{
						inputX -= Time.deltaTime;
					}
					else
					{
						inputX = -1;
					}
				}
				else if (GameplayUIManager.Instance.IsClickingTurnRightBtn)
				{
					if (inputX < 1)
					{
						inputX += Time.deltaTime;
					}
					else
					{
						inputX = 1;
					}
				}
				else
				{
					// With no button held, inputX returns to 0 at 20 per second, for example from
					// 1 to 0 in 0.05 s.
					if (inputX > 0)
					{
						inputX -= Time.deltaTime * 20f;
						if (inputX < 0)
						{
							inputX = 0;
						}
					}
					if (inputX < 0)
					{
						inputX += Time.deltaTime * 20f;
						if (inputX > 0)
						{
							inputX = 0;
						}
					}
				}
			}

			Vector3 inputVector = new Vector3(inputX, 0, 0);

			// turnDirection does not decay by itself, so the heading holds until opposite input
			// reduces it.
			turnDirection += inputVector * rotatingSpeed * Time.deltaTime;
			if (turnDirection.magnitude >= limitTurnDirLength)
			{
				turnDirection = turnDirection.normalized * limitTurnDirLength;
			}

			movingDir = (Vector3.forward + turnDirection).normalized;

			Vector3 movingPos = transform.position;
			// Forward travel depends only on speed, not on the heading.
			movingPos.z += CurrentMovingForwardSpeed * Time.deltaTime;

			transform.forward = movingDir;

			Vector3 targetEuler = transform.eulerAngles;
			// The car rolls around z in proportion to the input.
			targetEuler.z += inputX * turningSpeed * Time.deltaTime; // rotating by angle z

			Ray rayLeft = new Ray(rayPointLeft.position, Vector3.left);
			Ray rayRight = new Ray(rayPointRight.position, Vector3.right);
			// Each ray reaches 0.25 units; the right ray is cast only if the left one found no
			// Barrier.
			bool isColliding = Physics.Raycast(rayLeft, out hit, 0.25f);
			if (!isColliding || (isColliding && !hit.collider.CompareTag("Barrier")))
			{
				isColliding = Physics.Raycast(rayRight, out hit, 0.25f);
			}

			if (!isColliding || (isColliding && !hit.collider.CompareTag("Barrier")))
			{
				// A Barrier on either side blocks all sideways movement this frame.
				movingPos.x += (movingDir * turningSpeed * Time.deltaTime).x; // turning right and left by forward direction
			}

			transform.eulerAngles = targetEuler;
			transform.position = movingPos;

			// Speed can briefly overshoot min or max by one frame's step before the next frame
			// clamps it.
			if (isDoneIncreaseSpeed)
			{
				if (GameplayUIManager.Instance.IsClickingSpeedDownBtn) // slow down when clicking
				{
					if (CurrentMovingForwardSpeed > minMovingForwardSpeed)
					{
						CurrentMovingForwardSpeed -= fastDecreaseForwardSpeedFactor * Time.deltaTime;
					}
					else
					{
						CurrentMovingForwardSpeed = minMovingForwardSpeed;
					}
				}
				else if (!GameplayUIManager.Instance.IsClickingSpeedDownBtn && !GameplayUIManager.Instance.IsClickingSpeedUpBtn) // normal slow down 
				{
					if (CurrentMovingForwardSpeed > minMovingForwardSpeed)
					{
						CurrentMovingForwardSpeed -= normalDecreaseForwardSpeedFactor * Time.deltaTime;
					}
					else
					{
						CurrentMovingForwardSpeed = minMovingForwardSpeed;
					}
				}
				else if (GameplayUIManager.Instance.IsClickingSpeedUpBtn) // speed up
				{
					// At the default 10 per second, going from 20 to 60 takes four seconds.
					if (CurrentMovingForwardSpeed < maxMovingForwardSpeed)
					{
						CurrentMovingForwardSpeed += increaseForwardSpeedFactor * Time.deltaTime;
					}
					else
					{
						CurrentMovingForwardSpeed = maxMovingForwardSpeed;
					}
				}
			}
		}
	}

	private void PlayerLiving()
	{
		playerState = PlayerState = PlayerState.Living;
		// On revive the car returns to x = 0 at its current z and is made a kinematic trigger
		// again, undoing HandleImpact.
		if (GameManager.Instance.IsRevived)
		{
			inputX = 0;
			CurrentMovingForwardSpeed = 0;
			transform.position = new Vector3(0, 0, transform.position.z);
			transform.eulerAngles = Vector3.zero;
			meshCollider.isTrigger = true;
			rigidBody.isKinematic = true;
			carBurningEffect.SetActive(false);
			meshRender.material.color = originalColor;

			CameraController.Instance.ResetCamera();
		}
		// The ramp starts from the current speed, which is 0 after a revive.
		StartCoroutine(IncreasingCurrentMovingSpeed());
	}

	private void PlayerDie()
	{
		playerState = PlayerState = PlayerState.Die;
		BeltezaGames.SoundManager.Instance.PlaySound(BeltezaGames.SoundManager.Instance.carImpact);
		// Best distance is the z reached, stored only when it beats the saved value.
		if (PlayerPrefs.GetFloat(GameManager.BEST_DISTANCE_PPK, 0) < transform.position.z)
		{
			PlayerPrefs.SetFloat(GameManager.BEST_DISTANCE_PPK, transform.position.z);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// Broken vehicles are passed through; only an intact one kills the player.
		if (GameManager.GameMode != GameMode.FREE_RIDE && playerState == PlayerState.Living && other.CompareTag("Vehicle"))
		{
			VehicleController otherVehicle = other.GetComponent<VehicleController>();
			if (!otherVehicle.IsBroken)
			{
				PlayerDie();
				StartCoroutine(HandleImpact(other.transform));
				meshRender.material.color = burnedColor;
				if (carBurningEffect == null)
				{
					Vector3 downPos = transform.position + Vector3.up * (meshRender.bounds.size.y - 0.2f);
					carBurningEffect = GameManager.Instance.PlayCarBurningParticle(downPos, transform);
				}
				else
				{
					carBurningEffect.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Turns the car into a dynamic solid body, then applies the knock after the next physics step.
	/// </summary>
	private IEnumerator HandleImpact(Transform otherVehicle)
	{
		meshCollider.isTrigger = false;
		rigidBody.isKinematic = false;

		yield return new WaitForFixedUpdate();

		// Normalized (0, 1, 2) is about (0, 0.447, 0.894), so the impulse is about (0, 8.9, 17.9).
		Vector3 impactDir = (Vector3.forward * 2 + Vector3.up).normalized;
		rigidBody.AddForceAtPosition(impactDir * 20, transform.position, ForceMode.Impulse);
		rigidBody.AddTorque(impactDir * 15, ForceMode.Impulse);
		StartCoroutine(CheckRigidbodySleep());
	}

	/// <summary>
	/// Takes a screenshot, waits until the body sleeps or three seconds elapse, then calls
	/// GameManager.GameOver.
	/// </summary>
	private IEnumerator CheckRigidbodySleep()
	{
		BeltezaGames.ShareManager.Instance.CreateScreenshot();
		float t = 0;
		while (!rigidBody.IsSleeping() && t < 3)
		{
			t += Time.deltaTime;
			yield return null;
		}
		if (GameManager.Instance.IsRevived)
		{
			GameManager.Instance.GameOver();
		}
		else
		{
			GameManager.Instance.GameOver();
		}
	}

	/// <summary>
	/// Lerps from the starting speed to minMovingForwardSpeed over three seconds; from 0 with a
	/// minimum of 20, the speed is 10 at 1.5 s.
	/// </summary>
	private IEnumerator IncreasingCurrentMovingSpeed()
	{
		isDoneIncreaseSpeed = false;
		float fromSpeed = CurrentMovingForwardSpeed;
		float targetSpeed = minMovingForwardSpeed;

		float t = 0;
		float time = 3;

		while (t < time)
		{
			// While paused, t does not advance, so the ramp resumes where it stopped.
			while (GameManager.Instance.GameState == GameState.Pause)
			{
				yield return null;
			}

			t += Time.deltaTime;
			float factor = t / time;
			CurrentMovingForwardSpeed = Mathf.Lerp(fromSpeed, targetSpeed, factor);
			yield return null;
		}
		isDoneIncreaseSpeed = true;
	}

	public float GetMinMovingSpeed()
	{
		return minMovingForwardSpeed;
	}

}
