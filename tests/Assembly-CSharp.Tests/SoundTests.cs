using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class SoundTests : GameTest
	{
		// The settings toggle plays its sound by name (its own player has no lists: the config's has it); with the
		// sound effects turned off and the music on, a battle's take-over sounds and its squad's voice are spawned
		// through the sound manager but silent, its ambience is silent, and its music plays at the music volume.
		[Fact]
		public void BattleSoundsPlayAtTheVolumesSavedInTheSettings()
		{
			Assert.True(Game.Click("SettingsButton"));
			Game.Frames(5);
			Assert.True(Game.Click("SoundEffectsButton"));
			// The toggle's click sound is spawned by name even with sound effects now off.
			Assert.NotNull(Game.Find("Sound_checkbox_positive"));
			Assert.True(Game.Click("BackButton"));
			Duel.Start();
			AudioSource music = CYESoundManager.Get().MyAudioSource;
			Assert.Equal("BattleMusic", music.clip.name);
			Assert.True(music.isPlaying);
			Assert.Equal(1f, music.volume);

			Duel.Send(0, 1, 1, 0, 10);
			Dictionary<string, float> loudest = new Dictionary<string, float>();
			// Runs until the building at 1,0 is the player's, at most 200 frames.
			for (int i = 0; i < 200 && Duel.Owner(1, 0) != CYE_PLAYER.PLAYER1; i++)
			{
				Game.Frames(1);
				foreach (CYESoundObject sound in Object.FindObjectsOfType<CYESoundObject>())
				{
					AudioSource source = sound.GetComponent<AudioSource>();
					// Every sound object still present is playing; finished ones are removed.
					Assert.True(source.isPlaying);
					float volume;
					// A name seen for the first time leaves volume at 0, so the maximum starts
					// from 0.
					loudest.TryGetValue(sound.name, out volume);
					loudest[sound.name] = Mathf.Max(volume, source.volume);
				}
			}
			// Only these sounds may appear during the take-over.
			Assert.Superset(new HashSet<string> { "Sound_AddingPath", "Sound_BuildingTakingOver", "Sound_BuildingTakeOverFinish", "Sound_BarbarianBuildingCapture" }, new HashSet<string>(loudest.Keys));
			Assert.All(loudest.Values, v => Assert.Equal(0f, v));
			Assert.Equal(0f, Game.Find("Main Camera/Ambient").GetComponent<AudioSource>().volume);
			Assert.Equal(1f, music.volume);
			NoScriptExceptions();
		}

		// A spawned sound lives as long as it is heard: the looping take-over sound fades in while the building is being
		// taken and fades away once it is taken; the one-shot finish sound is removed when its clip has played.
		[Fact]
		public void SoundsFadeInLoopAndEndWithWhatTheyBelongTo()
		{
			Duel.Start();
			Duel.Send(0, 1, 1, 0, 10);
			Assert.True(Duel.RunUntil(() => Game.Find("Sound_BuildingTakingOver"), 200));
			GameObject takingOver = Game.Find("Sound_BuildingTakingOver");
			AudioSource source = takingOver.GetComponent<AudioSource>();
			Assert.True(source.loop);
			List<float> volumes = new List<float>();
			for (int i = 0; i < 200 && Duel.Owner(1, 0) != CYE_PLAYER.PLAYER1; i++)
			{
				volumes.Add(source.volume);
				Game.Frames(1);
			}
			// At least three samples, so the rise is a real fade-in and not a single step.
			Assert.True(volumes.Count >= 3);
			for (int i = 1; i < volumes.Count; i++)
				Assert.True(volumes[i] > volumes[i - 1]);

			// Once the building is taken, the loop has faded to silence.
			Assert.Equal(0f, source.volume);
			GameObject finish = Game.Find("Sound_BuildingTakeOverFinish");
			Assert.True(finish.GetComponent<AudioSource>().volume > 0f);
			// A destroyed Unity object compares as false.
			Assert.True(Duel.RunUntil(() => !takingOver, 40));
			Game.Frames(30);
			// The finish sound outlives 30 frames, then goes once its clip ends.
			Assert.True(finish);
			Assert.True(Duel.RunUntil(() => !finish, 30));
			NoScriptExceptions();
		}
	}
}
