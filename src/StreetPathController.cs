/*
 * A street segment that switches itself off and asks GameManager for the next path when no camera
 * sees it. On request, it spawns a vehicle and a coin row at its preset anchor points.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class StreetPathController : MonoBehaviour
{
	[SerializeField]
	private MeshRenderer meshRender;
	[SerializeField]
	private Transform[] vehicleTrans;
	[SerializeField]
	private Transform[] coinTrans_0;
	[SerializeField]
	private Transform[] coinTrans_1;
	[SerializeField]
	private Transform[] coinTrans_2;

	private void OnBecameInvisible() // passed by the camera: back to the pool, and the next path is laid ahead
	{
		gameObject.SetActive(false);
		GameManager.Instance.CreateNextStreetPath(false);
	}

	public void CreateObjects()
	{
		StartCoroutine(CreatingObjects());
	}

	private IEnumerator CreatingObjects()
	{
		// One of the vehicle anchors is picked at random.
		Vector3 vehiclePos = vehicleTrans[Random.Range(0, vehicleTrans.Length)].position;

		// Both spawns need the frequency roll to pass and the speed-up button to be held at the
		// moment this runs.
		if (Random.value <= GameManager.Instance.VehicleFrequency && GameplayUIManager.Instance.IsClickingSpeedUpBtn)
		{
			GameManager.Instance.CreateVehicle(vehiclePos);
		}

		if (Random.value <= GameManager.Instance.CoinFrequency && GameplayUIManager.Instance.IsClickingSpeedUpBtn)
		{
			var coinTrans = coinTrans_0.ToList();
			// The integer range excludes 3, so each of the three coin rows has a one-in-three
			// chance.
			var rand = Random.Range(0, 3);
			if (rand == 0)
			{
				coinTrans = coinTrans_0.ToList();
			}
			else if (rand == 1)
			{
				coinTrans = coinTrans_1.ToList();
			}
			else
			{
				coinTrans = coinTrans_2.ToList();
			}

			foreach (var t in coinTrans)
			{
				GameManager.Instance.CreateCoin(t.position);
			}
		}

		yield return null;
	}

	public Vector3 GetLeftPosition()
	{
		// Half the renderer's width on each side gives the street's left and right edges.
		return transform.position + (Vector3.left * (meshRender.bounds.size.x / 2));
	}

	public Vector3 GetRightPosition()
	{
		return transform.position + (Vector3.right * (meshRender.bounds.size.x / 2));
	}
}
