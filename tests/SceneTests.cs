/*
 * Checks scene-level flow: the splash timing, a saved character across engine resets, run setup
 * from the static mode and environment, and the gameplay buttons that go home or play sounds.
 * Tests drive the game with Play command strings or Engine.Run durations, then read private
 * fields, UI objects and the record of played clips.
 */
using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Linq;
using BeltezaGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneTests : GameTest
{
	[Fact]
	public void SplashPulsesTheLogoThenLoadsHome()
	{
		Engine.LoadScene("Splash");
		var logo = Object.FindObjectsOfType<TurnScene>().Single().Logo;
		Engine.Run(1f);
		// At 1 second the logo alpha is near 0.8 and Splash is still active; by 2.05 seconds Home
		// is, so the switch falls between those times.
		Assert.InRange(logo.color.a, 0.79f, 0.81f);
		Assert.Equal("Splash", SceneManager.GetActiveScene().name);
		Engine.Run(1.05f);
		Assert.Equal("Home", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void SelectedCharacterLastsAcrossRunsAndDressesThePreviewAndTheCar()
	{
		Engine.LoadScene("Home");
		Assert.Equal(0, CharacterManager.Instance.SelectedIndex);
		// Engine.Reset starts a fresh engine, so index 2 after the second load must come from
		// stored preferences, not from a live object.
		Play("CharacterManager.SelectedIndex 2");
		Engine.Reset();
		Engine.LoadScene("Home");
		Engine.Step();
		var character = CharacterManager.Instance.characters[2];
		var preview = (CharacterChanger)Object.FindObjectOfType(typeof(CharacterChanger));
		// The first pass checks the Home preview, then loads Gameplay; the second pass (null)
		// checks the player car, and its trailing Gameplay load is not asserted on.
		foreach (var dressed in new[] { preview.gameObject, null })
		{
			var body = dressed ?? PlayerController.Instance.gameObject;
			// Meshes are compared by reference, so the body must share the character's mesh asset;
			// colors are compared by value.
			Assert.Same(character.GetComponent<MeshFilter>().sharedMesh, body.GetComponent<MeshFilter>().sharedMesh);
			Assert.Equal(character.GetComponent<MeshRenderer>().sharedMaterial.color, body.GetComponent<MeshRenderer>().sharedMaterial.color);
			Engine.LoadScene(Scenes.Gameplay);
			Engine.Step();
		}
	}

	[Fact]
	public void RunSetupFollowsTheChosenModeAndEnvironment()
	{
		// Setting these through commands also checks that an enum name and an index parse.
		Play("GameManager.SetGameMode TWO_WAY", "GameManager.SetEnvironmentIndex 2");
		var states = new List<GameState>();
		Action<GameState> record = states.Add;
		// The handler is attached only around StartRun, so just this start's states are recorded:
		// Prepare, then Playing.
		GameManager.GameStateChanged += record;
		var game = StartRun(0.1f);
		GameManager.GameStateChanged -= record;
		var city = Field<EnvironmentStruct[]>(game, "environments")[2];
		Assert.Equal(city.LightGroundColor, Field<Material>(game, "lightGroundMaterial").color);
		Assert.Equal(city.DarkGroundColor, Field<Material>(game, "darkGroundMaterial").color);
		Assert.All(Field<List<GameObject>>(game, "listRightGround"), ground => Assert.Equal("CityGround", ground.name));
		// Five paths start at z -5 and are 20 apart.
		Assert.Equal(new[] { -5f, 15f, 35f, 55f, 75f }, Field<List<StreetPathController>>(game, "listStreetPathControl").Select(p => p.transform.position.z));
		// Nothing is out after 0.1 seconds, though the vehicle pool already holds 8.
		Assert.Empty(Object.FindObjectsOfType<VehicleController>());
		Assert.DoesNotContain(Object.FindObjectsOfType<ItemController>(), item => item.name == "Coin");
		Assert.Equal(8, Field<List<VehicleController>>(game, "listVehicleControl").Count);
		Assert.Equal(0.4f, game.CoinFrequency);
		Assert.Equal(new[] { GameState.Prepare, GameState.Playing }, states);
		Engine.Run(0.5f);
		var music = SoundManager.Instance.GetComponent<AudioSource>();
		Assert.True(music.isPlaying);
		// Environment index 2 is expected to select the background_city clip.
		Assert.Same(SoundManager.Instance.background_city, music.clip);
	}

	[Fact]
	public void HomeShowsABannerAndGoesHomeThroughLoading()
	{
		StartRun();
		// The banner line is read from console output; 0.02 seconds later Loading is active, and
		// one more Step reaches Home.
		Assert.Contains("[ad] banner shown", Output("GameplayUIManager.HomeBtn", "wait 0.02"));
		Assert.Equal("Loading", SceneManager.GetActiveScene().name);
		Engine.Step();
		Assert.Equal("Home", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ButtonSoundPlaysTheButtonClip()
	{
		StartRun();
		Play("GameplayUIManager.PlayButtonSound");
		// AudioSource.played keeps clips in play order, so Last is the most recent.
		Assert.Same(SoundManager.Instance.button, AudioSource.played.Last());
	}
}
