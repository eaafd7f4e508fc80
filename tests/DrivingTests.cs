/*
 * Drives the gameplay scene through the base class's helpers and checks the car, camera and
 * traffic. StartRun begins a run and returns the game object that spawns vehicles. Play runs a
 * sequence of steps: handler names such as GameplayUIManager.SpeedUpBtn_Down, "tilt" values and
 * "wait" seconds. UI fetches named interface objects, so the asserts can read speeds, positions
 * and texts after each sequence.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DrivingTests : GameTest
{
	[Fact]
	public void ButtonsSetTheSpeedAndSteerAndTheHudShowsThem()
	{
		StartRun(3.1f, NoTraffic);
		var car = PlayerController.Instance;
		// The run opens just under 20, which is also the floor that the later slowdown stops at.
		Assert.InRange(car.CurrentMovingForwardSpeed, 19.9f, 20f);
		Play("GameplayUIManager.SpeedUpBtn_Down", "wait 5");
		// Holding speed up for 5 seconds lands exactly on 60, a cap, and the HUD shows it rounded
		// with " Km/H".
		Assert.Equal(60f, car.CurrentMovingForwardSpeed);
		Assert.Equal("60 Km/H", UI<Text>("speedTxt").text);
		Play("GameplayUIManager.SpeedUpBtn_Up", "wait 1");
		// Released, the speed falls about 10 in one second (60 to 50). Holding speed down makes it
		// fall about 20 (50 to 30), and it then stops at exactly 20.
		Assert.InRange(car.CurrentMovingForwardSpeed, 49.5f, 50.5f);
		Play("GameplayUIManager.SpeedDownBtn_Down", "wait 1");
		Assert.InRange(car.CurrentMovingForwardSpeed, 29.5f, 30.5f);
		Play("wait 1");
		Assert.Equal(20f, car.CurrentMovingForwardSpeed);
		Play("GameplayUIManager.SpeedDownBtn_Up", "GameplayUIManager.TurnRightBtn_Down", "wait 0.2");
		Assert.True(car.transform.position.x > 0f);
		// After a short right turn and a longer left one, the car settles and stays near x = -4
		// over the next 10 seconds, and again over 40 more.
		Play("GameplayUIManager.TurnRightBtn_Up", "GameplayUIManager.TurnLeftBtn_Down", "wait 0.8", "GameplayUIManager.TurnLeftBtn_Up", "wait 10");
		Assert.InRange(car.transform.position.x, -4.2f, -3.8f);
		// At this distance the text is the rounded metres with " M". After 40 more seconds it
		// switches to kilometres with two decimals, as the next check shows.
		Assert.Equal(Mathf.RoundToInt(car.transform.position.z) + " M", UI<Text>("currentDistanceTxt").text);
		Play("wait 40");
		Assert.Equal(string.Format("{0:0.00} KM", car.transform.position.z / 1000f), UI<Text>("currentDistanceTxt").text);
		Assert.InRange(car.transform.position.x, -4.2f, -3.8f);
	}

	[Fact]
	public void TiltModeHidesTheTurnButtonsAndSteersByTheAccelerometer()
	{
		GameManager.SetControlMode(ControlMode.TILT);
		StartRun(3f, NoTraffic);
		Assert.False(UI<GameObject>("turnLeftBtn").activeSelf);
		Assert.False(UI<GameObject>("turnRightBtn").activeSelf);
		// With tilt mode set before the run, the turn buttons are hidden, and a tilt of 0.8 held
		// for one second moves the car more than 0.5 to the right.
		Play("tilt 0.8", "wait 1");
		Assert.True(PlayerController.Instance.transform.position.x > 0.5f);
	}

	[Fact]
	public void CameraFollowsForwardAtItsHeightAndSidewaysOnlyOnceTheCarIsDead()
	{
		StartRun(3f, NoTraffic);
		var camera = CameraController.Instance.transform;
		var car = PlayerController.Instance.transform;
		Play("GameplayUIManager.TurnLeftBtn_Down", "wait 1");
		Assert.True(car.position.x < -0.5f);
		// While the car lives, the camera keeps x = 0, height 5 and a gap of 8 to 11 behind,
		// whatever the car's sideways position.
		Assert.Equal(0f, camera.position.x);
		Assert.Equal(5f, camera.position.y, 3);
		Assert.InRange(car.position.z - camera.position.z, 8f, 11f);
		Play("GameplayUIManager.PauseBtn");
		float z = camera.position.z;
		// With the game paused, the car is moved 20 back, and the camera's z must not fall back
		// with it.
		car.position -= Vector3.forward * 20f;
		Play("wait 1");
		Assert.True(camera.position.z >= z);
		Play("GameplayUIManager.UnPauseBtn");
		Crash();
		Play("wait 0.5");
		// Only after the crash does the camera follow the car's negative x.
		Assert.True(camera.position.x < -0.2f);
	}

	[Fact]
	public void TrafficStartsWhenSeenFollowsOrSteersRoundWhatIsAheadAndBreaksOnTouch()
	{
		var game = StartRun(1f, NoTraffic);
		game.CreateVehicle(new Vector3(3.3f, 0f, 40f));
		var behind = Object.FindObjectsOfType<VehicleController>().Single();
		game.CreateVehicle(new Vector3(3.3f, 0f, 47f));
		var ahead = Object.FindObjectsOfType<VehicleController>().Single(v => v != behind);
		// A vehicle waits at speed 0 until the first frame, then starts at 15 to 25.
		Assert.Equal(0f, behind.MovingSpeed);
		Engine.Step();
		Assert.InRange(behind.MovingSpeed, 15f, 25f);
		Play("wait 0.1");
		// The vehicle 7 behind in the same lane takes the speed of the one ahead and starts
		// drifting left of x = 3.3. After 3 seconds it faces straight ahead again.
		Assert.Equal(ahead.MovingSpeed, behind.MovingSpeed);
		Assert.True(behind.transform.position.x < 3.3f);
		Play("wait 3");
		Assert.Equal(Vector3.forward.z, behind.transform.forward.z, 3);

		// A third vehicle placed on the one ahead breaks both: each gets the broken colour and a
		// burning effect parented to it, at least one is flung above 0.5, two carImpact clips
		// play, and both are deactivated within 5 seconds.
		game.CreateVehicle(ahead.transform.position);
		var third = Object.FindObjectsOfType<VehicleController>().Single(v => v != behind && v != ahead);
		Play("wait 0.1");
		foreach (var broken in new[] { ahead, third })
		{
			Assert.True(broken.IsBroken);
			Assert.Equal(game.BrokenVehicleColor, broken.GetComponent<MeshRenderer>().material.color);
			Assert.Same(broken.transform, Field<GameObject>(broken, "carBurningEffect").transform.parent);
		}
		Assert.Contains(new[] { ahead, third }, flung => flung.transform.position.y > 0.5f);
		Assert.Equal(2, AudioSource.played.Count(clip => clip.name == "carImpact"));
		Play("wait 5");
		Assert.False(ahead.gameObject.activeSelf || third.gameObject.activeSelf);

		float z = PlayerController.Instance.transform.position.z;
		var seen = Object.FindObjectsOfType<VehicleController>();
		game.CreateVehicle(new Vector3(-3.3f, 0f, z + 40f));
		var turning = Object.FindObjectsOfType<VehicleController>().Except(seen).Single();
		game.CreateVehicle(new Vector3(-3.3f, 0f, z + 47f));
		Play("wait 0.1");
		// The same setup in the left lane turns the rear vehicle right, toward larger x.
		Assert.True(turning.transform.position.x > -3.3f);
		turning.gameObject.SetActive(false); // taken back by the pool mid-turn, then reused
		turning.transform.position = new Vector3(-3.3f, 0f, z + 100f);
		turning.gameObject.SetActive(true);
		Play("wait 0.5");
		// After the pool-style reuse shown above, the vehicle stays exactly in its lane, so
		// reactivation must clear the old turn.
		Assert.Equal(-3.3f, turning.transform.position.x);
	}
}
