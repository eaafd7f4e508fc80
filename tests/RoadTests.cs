/*
 * Drives the gameplay scene and checks how the road is generated. A long free-ride run must keep a
 * street path near the car while the path, coin, ground and vehicle pools stay within fixed sizes.
 * A created vehicle must be turned round only in two-way mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RoadTests : GameTest
{
	[Fact]
	public void PassedPathsLayTheRoadAheadWithTrafficAndCoinsFromBoundedPools()
	{
		GameManager.SetGameMode(GameMode.FREE_RIDE);
		var game = StartRun(1f, ("freeRideCoinFrequency", 0.5f));
		// Speed-up stays held for the whole loop, because reaching z 5000 in 60 steps of 3 seconds
		// needs an average above about 28 units per second.
		Play("GameplayUIManager.SpeedUpBtn_Down");
		var car = PlayerController.Instance.transform;
		int vehiclesSeen = 0, coinsSeen = 0;
		for (int i = 0; i < 60; i++)
		{
			Engine.Run(3f);
			// A path within 10 units of the car's z at every sample shows that paths keep being
			// laid as the car passes them.
			Assert.Contains(Object.FindObjectsOfType<StreetPathController>(), path => System.Math.Abs(path.transform.position.z - car.position.z) <= 10f);
			// These are sums over samples, so a vehicle or coin is counted once for each sample it
			// survives; only nonzero totals are checked.
			vehiclesSeen += Object.FindObjectsOfType<VehicleController>().Length;
			coinsSeen += Object.FindObjectsOfType<ItemController>().Count(item => item.name == "Coin");
		}
		Assert.True(car.position.z > 5000f);
		Assert.True(vehiclesSeen > 0 && coinsSeen > 0);
		Assert.InRange(Field<List<StreetPathController>>(game, "listStreetPathControl").Count, 5, 8);
		Assert.InRange(Field<List<ItemController>>(game, "listCoinControl").Count, 1, 40);
		Assert.InRange(Field<List<GameObject>>(game, "listLeftGround").Count, 2, 10);
		// The vehicle pool is exactly 8 after 180 seconds, the same count the setup test finds
		// right after start.
		Assert.Equal(8, Field<List<VehicleController>>(game, "listVehicleControl").Count);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TwoWayTurnsVehiclesRoundAndOneWayDoesNot()
	{
		foreach (var mode in new[] { GameMode.ONE_WAY, GameMode.TWO_WAY })
		{
			GameManager.SetGameMode(mode);
			// With reverseVehicleFrequency at 1, every two-way vehicle is expected to be reversed,
			// while one-way ignores it.
			var game = StartRun(0.1f, ("reverseVehicleFrequency", 1f));
			game.CreateVehicle(new Vector3(3.3f, 0f, 60f));
			// Single relies on the 0.1-second start having put no traffic out yet.
			var vehicle = Object.FindObjectsOfType<VehicleController>().Single();
			Assert.Equal(mode == GameMode.TWO_WAY, vehicle.IsReverseVehicle);
			Assert.Equal(mode == GameMode.TWO_WAY ? 180f : 0f, vehicle.transform.eulerAngles.y);
		}
	}
}
