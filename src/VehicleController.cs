/*
 * Runs an AI traffic car that drives only after it has become visible. It moves along z at a
 * random speed, or backwards if marked reverse, and casts three forward rays. When a vehicle or
 * barrier is ahead, it slows and steers toward x = 0. Once the way is clear, it straightens out
 * and recovers speed. The first contact breaks the car into a physics body, which is knocked away
 * and deactivated after falling below y = -10. OnDisable resets it for reuse.
 */
using System.Collections;
using UnityEngine;

public class VehicleController : MonoBehaviour
{
	private float raycastDistance = 10; // to check if vehicle has in front of it or not
	private float speedChangingFactor = 15; // factor of slowing down and increasing speed

	[Header("Vehicle References")]
	[SerializeField]
	private Rigidbody rigid;
	[SerializeField]
	private MeshRenderer meshRender;
	[SerializeField]
	private MeshCollider meshCollider;

	private Vector3 turningDir = Vector3.zero;
	private VehicleController hitVehicle; // other vehicle that has in front of us
	private Transform rayPointLeft; // ray point that has same position of vehicle but left
	private Transform rayPointRight; // ray point that has same position of vehicle but right
	private Color originalColor = Color.white;
	private RaycastHit hit;
	private GameObject carBurningEffect;

	public float MovingSpeed
	{
		get;
		private set;
	}

	public bool IsReverseVehicle
	{
		get;
		private set;
	}

	public bool IsBroken
	{
		get;
		private set;
	}

	/// <summary>
	/// Speed drawn when the car became visible; the target for recovering speed.
	/// </summary>
	private float originalMovingSpeed;
	/// <summary>
	/// +1 steers right, -1 steers left.
	/// </summary>
	private int turn;
	/// <summary>
	/// Set on the first collision; it stops all driving logic until the car is disabled.
	/// </summary>
	private bool isImpact;
	/// <summary>
	/// Until the car is first seen, Update does nothing, so spawned cars ahead stay still.
	/// </summary>
	private bool isVisible;

	private void OnBecameVisible()
	{
		isVisible = true;
		// A new random speed is drawn each time the car comes back into view.
		MovingSpeed = GameManager.Instance.GetRandomVehicleSpeed();
		originalMovingSpeed = MovingSpeed;
	}

	private void OnBecameInvisible()
	{
		if (GameManager.Instance != null)
		{
			// During Revive or GameOver, any car leaving view is removed; otherwise only cars
			// behind the camera are, so cars ahead that are out of view stay active.
			if (GameManager.Instance.GameState == GameState.Revive || GameManager.Instance.GameState == GameState.GameOver)
			{
				gameObject.SetActive(false);
			}
			else if (transform.position.z < CameraController.Instance.transform.position.z) // passed by the camera
			{
				gameObject.SetActive(false);
			}
		}
	}

	private void Start()
	{
		originalColor = meshRender.material.color;
		Vector3 rayPoint = transform.position + Vector3.up * 0.5f;

		// Side origins sit 0.1 beyond half the car's width, at half a unit of height.
		Vector3 collidingPointLeft = rayPoint + Vector3.left * (meshRender.bounds.size.x / 2 + 0.1f);
		Vector3 collidingPointRight = rayPoint + Vector3.right * (meshRender.bounds.size.x / 2 + 0.1f);

		rayPointLeft = new GameObject("RayPointLeft").transform;
		rayPointLeft.position = collidingPointLeft;
		rayPointLeft.SetParent(transform);

		rayPointRight = new GameObject("RayPointRight").transform;
		rayPointRight.position = collidingPointRight;
		rayPointRight.SetParent(transform);
	}

	private void Update()
	{
		if (!isImpact && isVisible && GameManager.Instance.GameState != GameState.Pause)
		{
			meshCollider.enabled = false; // prevent raycast hits itself

			Ray rayCenter = new Ray(transform.position + Vector3.up * 0.5f, Vector3.forward);
			Ray rayLeft = new Ray(rayPointLeft.position, Vector3.forward);
			Ray rayRight = new Ray(rayPointRight.position, Vector3.forward);
			// Center, left and right rays are tried in order; the first ray that hits anything is
			// used.
			bool isHit = Physics.Raycast(rayCenter, out hit, raycastDistance);
			if (!isHit)
			{
				isHit = Physics.Raycast(rayLeft, out hit, raycastDistance); // check collider by left side of vehicle
			}
			if (!isHit)
			{
				isHit = Physics.Raycast(rayRight, out hit, raycastDistance); // check collider by right side of vehicle
			}

			meshCollider.enabled = true; // re-enable collider

			if (isHit)
			{
				if (hit.collider.CompareTag("Vehicle") || hit.collider.CompareTag("Barrier"))
				{
					// Speed is matched only when a new vehicle is first tracked. If either car is
					// reversing, this one crawls at 2; otherwise it copies the leader, for example
					// 12.
					if (hitVehicle == null && hit.collider.CompareTag("Vehicle"))
					{
						hitVehicle = hit.collider.GetComponent<VehicleController>();
						if (hitVehicle.IsReverseVehicle)
						{
							MovingSpeed = 2f;
						}
						else if (IsReverseVehicle)
						{
							MovingSpeed = 2f;
						}
						else
						{
							MovingSpeed = hitVehicle.MovingSpeed;
						}
					}
					if (hit.collider.CompareTag("Barrier"))
					{
						MovingSpeed = 2f;
					}
					// Turning is toward x = 0; a car exactly at 0 picks a side at random.
					if (transform.position.x < 0)
					{
						turn = 1;
					}
					else if (transform.position.x > 0)
					{
						turn = -1;
					}
					else
					{
						turn = (Random.value <= 0.5f) ? 1 : -1;
					}
					// turningDir grows every frame an obstacle is seen; at x = 1, the heading is
					// 45 degrees.
					turningDir += ((turn == 1) ? Vector3.right : Vector3.left) * GameManager.Instance.GetVehicleRotatingSpeed() * Time.deltaTime;
				}
			}
			else
			{
				if (turningDir.magnitude != 0)
				{
					// Straightening starts only when a vehicle was being tracked. Clearing
					// hitVehicle lets FixingTurnDirection run without aborting.
					if (hitVehicle != null)
					{
						hitVehicle = null;
						StartCoroutine(FixingTurnDirection());
					}
				}
				if (MovingSpeed < originalMovingSpeed)
				{
					// Recovery is 15 per second, so going from 2 back to 17 takes one second.
					MovingSpeed += speedChangingFactor * Time.deltaTime;
				}
				else
				{
					MovingSpeed = originalMovingSpeed;
				}
			}

			Vector3 dir = (turningDir + (IsReverseVehicle ? Vector3.back : Vector3.forward)).normalized;
			Vector3 newPos = transform.position;
			// z moves at the full speed regardless of heading; only x uses the heading and the
			// turning speed.
			newPos.z += (IsReverseVehicle ? -MovingSpeed : MovingSpeed) * Time.deltaTime;
			newPos.x += (dir * GameManager.Instance.GetVehicleTurningSpeed() * Time.deltaTime).x;

			transform.position = newPos;
			transform.forward = dir;
		}
	}

	/// <summary>
	/// Steers back against the sign of turningDir until it crosses zero, then snaps it to zero. It
	/// gives up if a new vehicle starts being tracked.
	/// </summary>
	private IEnumerator FixingTurnDirection()
	{
		if (turningDir.x > 0)
		{
			while (turningDir.x > 0)
			{
				if (hitVehicle != null)
				{
					yield break;
				}

				turningDir += Vector3.left * GameManager.Instance.GetVehicleRotatingSpeed() * Time.deltaTime;
				yield return null;
			}
		}
		else
		{
			while (turningDir.x < 0)
			{
				if (hitVehicle != null)
				{
					yield break;
				}

				turningDir += Vector3.right * GameManager.Instance.GetVehicleRotatingSpeed() * Time.deltaTime;
				yield return null;
			}
		}
		turningDir = Vector3.zero;
	}

	private void OnTriggerEnter(Collider other)
	{
		// Only the first contact breaks the car. Knockback below still runs on later contacts.
		if (!isImpact)
		{
			if (other.CompareTag("Player") || other.CompareTag("Vehicle"))
			{
				BeltezaGames.SoundManager.Instance.PlaySound(BeltezaGames.SoundManager.Instance.carImpact);
				isImpact = true;
				IsBroken = true;
				rigid.isKinematic = false;
				meshCollider.isTrigger = false;
				meshRender.material.color = GameManager.Instance.BrokenVehicleColor;
				if (carBurningEffect == null)
				{
					Vector3 downPos = transform.position + Vector3.up * (meshRender.bounds.size.y - 0.2f);
					carBurningEffect = GameManager.Instance.PlayCarBurningParticle(downPos, transform);
				}
			}
		}

		if (other.CompareTag("Player"))
		{
			StartCoroutine(HandleImpactPlayer(other.transform));
		}
		else if (other.CompareTag("Vehicle"))
		{
			VehicleController otherVehicle = other.GetComponent<VehicleController>();
			if (!otherVehicle.IsBroken)
			{
				StartCoroutine(HandleImpactOtherVehicle(other.transform));
			}
		}
	}

	private void OnDisable()
	{
		// The reset is skipped when GameManager is missing or in MainMenu.
		if (GameManager.Instance != null && GameManager.Instance.GameState != GameState.MainMenu)
		{
			transform.eulerAngles = Vector3.zero;
			meshRender.sharedMaterial.color = originalColor;
			meshCollider.isTrigger = true;
			rigid.isKinematic = true;
			isImpact = false;
			isVisible = false;
			// The reverse flag is cleared, so a spawner must call EnableReverseVehicle again on
			// each reuse.
			IsReverseVehicle = false;
			IsBroken = false;
			turningDir = Vector3.zero;
			hitVehicle = null;
			if (carBurningEffect != null)
			{
				carBurningEffect.SetActive(false);
				carBurningEffect = null;
			}
		}
	}

	private IEnumerator HandleImpactPlayer(Transform player)
	{
		yield return new WaitForFixedUpdate();

		// (0, 1, 1) normalized times 10 is about (0, 7.07, 7.07), applied at the player's
		// position.
		Vector3 impactDir = (Vector3.forward + Vector3.up).normalized;
		rigid.AddForceAtPosition(impactDir * 10, player.position, ForceMode.Impulse);
		rigid.AddTorque(impactDir * 15, ForceMode.Impulse);

		while (true)
		{
			if (transform.position.y < -10)
			{
				gameObject.SetActive(false);
				yield break;
			}
			yield return null;
		}
	}

	private IEnumerator HandleImpactOtherVehicle(Transform otherVehicle)
	{
		yield return new WaitForFixedUpdate();

		// The up vector is added after normalizing. A car hit straight from behind gets (0, 1, 1),
		// length 1.41, which becomes an impulse of about 14.1.
		Vector3 impactDir = (transform.position - otherVehicle.position).normalized + Vector3.up;
		rigid.AddForceAtPosition(impactDir * 10, otherVehicle.position, ForceMode.Impulse);
		rigid.AddTorque(impactDir * 15, ForceMode.Impulse);

		while (true)
		{
			if (transform.position.y < -10)
			{
				gameObject.SetActive(false);
				yield break;
			}
			yield return null;
		}
	}

	public void SetMovingSpeed(float speed)
	{
		MovingSpeed = speed;
	}

	public void EnableReverseVehicle()
	{
		IsReverseVehicle = true;
	}
}
