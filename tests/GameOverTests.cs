/*
 * Checks how a run ends and restarts, using the same helpers as the driving tests. A crash kills
 * the car, saves the best distance and a screenshot, then brings in the game over panel. Free ride
 * lets the car survive. Pause freezes the run. Restarts go through the Loading scene under an ad
 * counter kept in PlayerPrefs. Output returns the console text printed while its steps play, which
 * is how the ad and share-sheet lines are checked.
 */
using System.IO;
using Object = UnityEngine.Object;
using System.Linq;
using BeltezaGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameOverTests : GameTest
{
	[Fact]
	public void HittingAVehicleKillsTheCarAndEndsTheGameWithTheGameOverPanel()
	{
		StartRun(3f, NoTraffic);
		var car = PlayerController.Instance;
		float z = car.transform.position.z;
		Crash();
		Assert.Equal(PlayerState.Die, car.PlayerState);
		Assert.Contains(SoundManager.Instance.carImpact, AudioSource.played);
		Assert.Equal(Color.black, car.GetComponent<MeshRenderer>().material.color);
		Assert.True(Field<GameObject>(car, "carBurningEffect").activeInHierarchy);
		// The best distance is saved at the moment of the crash, within one metre of where the car
		// stood.
		Assert.InRange(PlayerPrefs.GetFloat(GameManager.BEST_DISTANCE_PPK), z, z + 1f);
		Play("wait 0.1");
		Assert.True(File.Exists(ShareManager.Instance.ScreenshotPath));
		// Three seconds after the crash the state is GameOver, the music has stopped and the
		// gameplay UI is hidden. One second later every panel has slid to offset 0.
		Play("wait 3");
		Assert.Equal(GameState.GameOver, GameManager.Instance.GameState);
		Assert.False(SoundManager.Instance.GetComponent<AudioSource>().isPlaying);
		Assert.False(UI<GameObject>("gameplayUI").activeSelf);
		Play("wait 1");
		Assert.Equal(0f, UI<RectTransform>("topBarRect").anchoredPosition.y);
		Assert.Equal(0f, UI<RectTransform>("bottomBarRect").anchoredPosition.y);
		Assert.Equal(0f, UI<RectTransform>("inforUIRect").anchoredPosition.x);
		Assert.Equal(Mathf.RoundToInt(PlayerPrefs.GetFloat(GameManager.BEST_DISTANCE_PPK)) + " M", UI<Text>("bestDistanceTxt").text);
		// The first run's score of 3 becomes the best, so newBest shows. The second run does not
		// beat it, so the best stays 3 and newBest is hidden.
		Assert.Equal("3", UI<Text>("currentScoreTxt_GameOver").text);
		Assert.Equal("3", UI<Text>("bestScoreTxt").text);
		Assert.True(UI<GameObject>("newBest").activeSelf);
		Assert.Equal("COINS COLLECTED: 0", UI<Text>("collectedCoinsTxt").text);

		StartRun(1f, NoTraffic);
		Crash();
		Play("wait 4");
		Assert.Equal("3", UI<Text>("bestScoreTxt").text);
		Assert.False(UI<GameObject>("newBest").activeSelf);
	}

	[Fact]
	public void InFreeRideAVehicleBreaksButTheCarDrivesOn()
	{
		GameManager.SetGameMode(GameMode.FREE_RIDE);
		StartRun(3f, NoTraffic);
		Crash();
		// In free ride the crashed-into vehicle breaks while the car keeps Living.
		Assert.Equal(PlayerState.Living, PlayerController.Instance.PlayerState);
		Assert.True(Object.FindObjectsOfType<VehicleController>().Single().IsBroken);
	}

	[Fact]
	public void PauseStopsAndResumesTheCarTrafficScoreAndMusicAndShowsAnInterstitial()
	{
		var game = StartRun(3f, NoTraffic);
		var car = PlayerController.Instance.transform;
		game.CreateVehicle(car.position + new Vector3(3.3f, 0f, 30f));
		var vehicle = Object.FindObjectsOfType<VehicleController>().Single().transform;
		var music = SoundManager.Instance.GetComponent<AudioSource>();
		Play("wait 0.5");
		Assert.Contains("[ad] interstitial shown", Output("GameplayUIManager.PauseBtn"));
		Assert.False(UI<GameObject>("pauseBtn").activeSelf);
		Assert.True(UI<GameObject>("unPauseBtn").activeSelf);
		float carZ = car.position.z, vehicleZ = vehicle.position.z;
		int score = ScoreManager.Instance.Score;
		Play("wait 2");
		Assert.Equal(carZ, car.position.z);
		Assert.Equal(vehicleZ, vehicle.position.z);
		// While paused, the car and the vehicle keep their z over 2 seconds and the music stops.
		// The score may still rise by at most 1.
		Assert.InRange(ScoreManager.Instance.Score, score, score + 1);
		Assert.False(music.isPlaying);
		Play("GameplayUIManager.UnPauseBtn", "wait 1");
		Assert.True(UI<GameObject>("pauseBtn").activeSelf);
		Assert.False(UI<GameObject>("unPauseBtn").activeSelf);
		Assert.True(car.position.z > carZ && vehicle.position.z > vehicleZ);
		Assert.True(ScoreManager.Instance.Score > score);
		Assert.True(music.isPlaying);
	}

	[Fact]
	public void RestartReloadsThroughLoadingFiveTimesThenARewardedAdResetsTheCount()
	{
		StartRun();
		for (int i = 1; i <= 5; i++)
		{
			var before = GameManager.Instance;
			// Each restart shows the Loading scene after 0.02 seconds and reaches Gameplay on the
			// next frame with a new GameManager. The "dt" count runs 1 to 5.
			Play("GameplayUIManager.RestartBtn 0", "wait 0.02");
			Assert.Equal("Loading", SceneManager.GetActiveScene().name);
			Engine.Step();
			Assert.Equal(Scenes.Gameplay, SceneManager.GetActiveScene().name);
			Assert.NotSame(before, GameManager.Instance);
			Assert.Equal(i, PlayerPrefs.GetInt("dt"));
			Engine.Step();
		}
		var last = GameManager.Instance;
		var restart = GoogleMgr.OnRewardReceive;
		int rewards = 0;
		// The sixth restart shows a rewarded video instead. The handler is wrapped to count calls
		// while still running the original restart, which fires once, resets "dt" to 0 and reloads
		// the scene.
		GoogleMgr.OnRewardReceive = () => { rewards++; restart(); };
		Assert.Contains("[ad] rewarded video shown", Output("GameplayUIManager.RestartBtn 0", "wait 0.05"));
		Assert.Equal(1, rewards);
		Assert.Equal(0, PlayerPrefs.GetInt("dt"));
		Assert.NotSame(last, GameManager.Instance);
	}

	[Fact]
	public void ShareHandsTheCrashScreenshotToTheShareSheetAndItLoadsAsATexture()
	{
		StartRun(3f, NoTraffic);
		// The width is 200 only while the crash screenshot is taken, so a texture that later loads
		// 200 wide proves the file's size was fixed at capture time.
		Screen.width = 200;
		Crash();
		Play("wait 0.1");
		Screen.width = 360;
		Assert.Contains("[share] " + ShareManager.Instance.ScreenshotPath, Output("GameplayUIManager.NativeShareBtn"));
		var texture = GameManager.Instance.LoadedScrenshot();
		Assert.Equal(200, texture.width);
		Assert.Equal(Screen.height, texture.height);
	}

	[Fact]
	public void ReviveCountsDownToGameOverOrContinuesTheRun()
	{
		// "wait 0" presses nothing, so the countdown runs out. The other two choices skip or
		// revive. Each choice plays on a fresh run.
		foreach (var choice in new[] { "wait 0", "GameplayUIManager.SkipBtn", "GameplayUIManager.ReviveBtn" })
		{
			StartRun(3f, NoTraffic);
			Play("GameplayUIManager.TurnLeftBtn_Down", "wait 0.5", "GameplayUIManager.TurnLeftBtn_Up");
			Crash();
			Play("wait 3.1", "GameManager.Revive", "wait 1.1");
			var panel = UI<RectTransform>("reviveUIRect");
			Assert.Equal(GameState.Revive, GameManager.Instance.GameState);
			Assert.Equal(0f, panel.anchoredPosition.y);
			// 1.1 seconds after Revive is called, the panel is in place and the countdown reads 4.
			// Four seconds after the choice the panel is hidden, and only ReviveBtn keeps the
			// Revive state.
			Assert.Equal("4", UI<Text>("reviveCountDownTxt").text);
			Play(choice, "wait 4");
			Assert.False(panel.gameObject.activeSelf);
			Assert.Equal(choice.EndsWith("ReviveBtn") ? GameState.Revive : GameState.GameOver, GameManager.Instance.GameState);
		}
		var car = PlayerController.Instance;
		Assert.True(car.transform.position.x < 0f && CameraController.Instance.transform.position.x < 0f);
		// The loop's last run revived with the car and camera left of centre. Continuing recentres
		// both at x = 0, sets y to 0, restores the first character's colour and makes the car
		// Living again.
		Play("GameManager.SetContinueGame");
		Assert.Equal(PlayerState.Living, car.PlayerState);
		Assert.Equal(0f, car.transform.position.x);
		Assert.Equal(0f, car.transform.position.y);
		Assert.Equal(0f, CameraController.Instance.transform.position.x);
		Assert.Equal(CharacterManager.Instance.characters[0].GetComponent<MeshRenderer>().sharedMaterial.color, car.GetComponent<MeshRenderer>().material.color);
		Play("wait 0.6");
		Assert.True(SoundManager.Instance.GetComponent<AudioSource>().isPlaying);
		int score = ScoreManager.Instance.Score;
		Play("wait 3");
		// With the run continuing, the music is back within 0.6 seconds and the score grows by 2
		// or 3 over 3 seconds.
		Assert.InRange(ScoreManager.Instance.Score, score + 2, score + 3);
	}
}
