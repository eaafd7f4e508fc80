/*
 * Checks scoring and coins during a run: the per-second score and its speed-up multiplier, the
 * kept best score, free ride scoring nothing, coin collection and the double-coins reward panel.
 * NoTraffic keeps vehicles from ending runs early, and two tests share a helper that collects two
 * coins and then crashes.
 */
using System.Linq;
using Object = UnityEngine.Object;
using BeltezaGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScoreTests : GameTest
{
	[Fact]
	public void EachSecondAddsTheMultiplierWhichSpeedUpRaisesEveryThreeSecondsAndTheBestIsKept()
	{
		StartRun(3.1f, NoTraffic);
		// 3.1 seconds at multiplier 1 gives 3 points.
		Assert.Equal(3, ScoreManager.Instance.Score);
		Play("GameplayUIManager.SpeedUpBtn_Down", "wait 0.1");
		Assert.Equal(2, GameManager.Instance.BonusScoreCount);
		Assert.Equal("X2", UI<Text>("scoreBonusTxt").text);
		Assert.Same(SoundManager.Instance.scored, AudioSource.played.Last());
		Assert.True(UI<RectTransform>("scoreBonusUI_CoverImg").localScale.x > 1f);
		Play("wait 3");
		// Three more seconds held raise the multiplier to 3; releasing speed-up drops it back to
		// 1.
		Assert.Equal(3, GameManager.Instance.BonusScoreCount);
		Play("GameplayUIManager.SpeedUpBtn_Up", "wait 0.1");
		Assert.Equal(1, GameManager.Instance.BonusScoreCount);
		int best = ScoreManager.Instance.Score;
		// 3 points plus three ticks at multiplier 2 give 9; one tick landing after the raise to 3
		// gives 10.
		Assert.InRange(best, 9, 10);
		Assert.Equal(best, ScoreManager.Instance.BestScore);
		// A new run resets Score to 0 while BestScore keeps the earlier total.
		StartRun(0.1f);
		Assert.Equal(0, ScoreManager.Instance.Score);
		Assert.Equal(best, ScoreManager.Instance.BestScore);
	}

	[Fact]
	public void FreeRideCountsNoMultiplier()
	{
		GameManager.SetGameMode(GameMode.FREE_RIDE);
		StartRun(3.1f, NoTraffic);
		Play("GameplayUIManager.SpeedUpBtn_Down", "wait 4");
		Assert.Equal(0, GameManager.Instance.BonusScoreCount);
		// Even with speed-up held for 4 seconds, free ride leaves both the multiplier and the
		// score at 0.
		Assert.Equal(0, ScoreManager.Instance.Score);
	}

	/// <summary>Two coins on the car's road, collected, then a crash and the game-over panel.</summary>
	static void CollectTwoCoinsAndCrash()
	{
		StartRun(3f, NoTraffic);
		var z = PlayerController.Instance.transform.position.z;
		// Both coins lie on x 0, 10 and 20 units ahead of the car, within reach during the
		// 2-second wait.
		GameManager.Instance.CreateCoin(new Vector3(0f, 0f, z + 10f));
		GameManager.Instance.CreateCoin(new Vector3(0f, 0f, z + 20f));
		Play("wait 2");
		Crash();
		// 3.1 seconds after the crash the game-over panel is expected to be up.
		Play("wait 3.1");
	}

	[Fact]
	public void CoinsDrivenIntoAreCollectedShownAndKept()
	{
		CollectTwoCoinsAndCrash();
		Assert.DoesNotContain(Object.FindObjectsOfType<ItemController>(), item => item.name == "Coin");
		Assert.Equal(2, CoinManager.Instance.Coins);
		Assert.Equal("2", UI<Text>("totalCoinTxt_Gameplay").text);
		Assert.Equal("COINS COLLECTED: 2", UI<Text>("collectedCoinsTxt").text);
		StartRun(0.1f);
		// The balance carries into the next run while the per-run count starts again at 0.
		Assert.Equal(2, CoinManager.Instance.Coins);
		Assert.Equal(0, CoinManager.Instance.CoinsCollected);
	}

	[Fact]
	public void DoubleCoinsCountsTheRunsCoinsIntoTheBalanceThenShowsClose()
	{
		CollectTwoCoinsAndCrash();
		// The reward panel opens at once with close hidden and earned at 0; a second later earned
		// reaches 2, the balance doubles to 4, coinCount has played once per coin, and close
		// appears.
		Play("GameplayUIManager.DoubleCoinsBtn", "wait 0.1");
		Assert.True(UI<GameObject>("rewardUI").activeSelf);
		Assert.False(UI<GameObject>("closeBtn").activeSelf);
		Assert.Equal("0", UI<Text>("earnedCoinsTxt").text);
		Play("wait 1");
		Assert.Equal("2", UI<Text>("earnedCoinsTxt").text);
		Assert.Equal(4, CoinManager.Instance.Coins);
		Assert.Equal(2, AudioSource.played.Count(clip => clip == SoundManager.Instance.coinCount));
		Assert.True(UI<GameObject>("closeBtn").activeSelf);
		Play("GameplayUIManager.CloseBtn");
		Assert.False(UI<GameObject>("rewardUI").activeSelf);
	}
}
