using UnityEngine;
using Xunit;

public class RunTests : GameTest
{
	[Fact]
	public void GameManagerStartsARunAndTheCarDrives()
	{
		StartRun(4f);
		Assert.Equal(GameState.Playing, GameManager.Instance.GameState);
		Assert.Equal(PlayerState.Living, PlayerController.Instance.PlayerState);
		Assert.True(PlayerController.Instance.transform.position.z > 20f);
		Assert.Empty(Engine.Errors);
	}
}
