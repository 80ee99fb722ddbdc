using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class BoostTests : GameTest
	{
		const CYE_PLAYER P1 = CYE_PLAYER.PLAYER1;
		const CYE_PLAYER P2 = CYE_PLAYER.PLAYER2;

		// Drags a squad of the first player and sends that many people (a click on the count button).
		static void Send(int count, params int[] tiles)
		{
			Battle.Drag(tiles);
			// The parent is checked first; without it, the assert fails and shows the screen,
			// instead of ClickIn throwing on a null object.
			Assert.True(Game.Find("SquadCountButtonsParentPLAYER1") && Battle.ClickIn("SquadCountButtonsParentPLAYER1", "SendCount_" + count), Game.Screen());
		}

		// The player brings a booster of six from the campaign's stock through the setup slot and walks it beside his
		// peasants; while they fight the AI's squad on the next tile, the booster (out of combat) raises their attack by
		// 0.05 a person, shows its boosting effect towards them and puts sparks on them; they win the tile.
		[Fact]
		public void BoosterRaisesTheAttackOfTheSquadFightingNextToIt()
		{
			Battle.OpenStory(() => CYEGameStateController.Get().CurrentCampaign.MyItems.Add(new CYEMyItemState { NameID = "booster", Quantity = 6 }));
			Assert.True(Game.Click("SetupSlotButton(Clone)"));
			Game.Frames(2);
			Assert.True(Game.Click("booster"));
			Assert.True(Game.Click("ReadyButton"));
			Game.Frames(5);
			CYESquadController booster = Assert.Single(Battle.Squads(P1, 0, 0));
			Assert.Equal(6, booster.People.Count);

			// peasants to (2,2), the booster to (2,1), a tile a move (the people sent form a new squad)
			Send(10, 0, 2, 1, 2);
			Send(6, 0, 0, 1, 1);
			Game.Frames(60);
			Send(10, 1, 2, 2, 2);
			Game.Frames(30);
			Send(6, 1, 1, 2, 1);
			Game.Frames(60);
			booster = Assert.Single(Battle.Squads(P1, 2, 1));
			Assert.Equal("Booster", booster.SquadType);
			Assert.Equal(6, booster.People.Count);
			CYESquadController peasants = Assert.Single(Battle.Squads(P1, 2, 2));
			// While the peasants are not fighting, their multiplier stays at 1.
			Assert.Equal(1f, peasants.AttackBoostMultByNeighbors);
			Assert.NotEmpty(Battle.Squads(P2, 3, 1));

			// the peasants attack the AI's squad on (3,1), right of the booster
			Send(10, 2, 2, 3, 1);
			float boost = 1f;
			bool effectShown = false;
			// Polls for up to 60 frames until the boost shows. The P1 squad in combat is looked up
			// again each frame; the booster never fights, so that squad is the peasants.
			for (int i = 0; i < 60 && boost == 1f; i++)
			{
				Game.Frames(1);
				peasants = null;
				foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
					if (s && s.Player == P1 && s.IsDuringCombat)
						peasants = s;
				if (peasants)
				{
					boost = peasants.AttackBoostMultByNeighbors;
					effectShown = booster.GetComponent<CYESquadBooster>().BoostingEffects[0].activeSelf;
				}
			}
			Assert.NotNull(peasants);
			Assert.Equal(3, Mathf.FloorToInt(peasants.transform.position.x));
			Assert.Equal(1, Mathf.FloorToInt(peasants.transform.position.y));
			// 1 + 0.05 × 6 people = 1.3.
			Assert.Equal(1.3f, boost, 3);
			Assert.Equal(1.3f, peasants.AttackMult, 3);
			Assert.True(booster.HelperBooster.IsDuringBoosting());
			Assert.False(booster.IsDuringCombat);
			Assert.True(effectShown);
			Assert.NotNull(peasants.SparksFromBoostingEffect);
			Assert.Same(peasants.transform, peasants.SparksFromBoostingEffect.transform.parent);
			Assert.Equal(P1, peasants.SparksFromBoostingEffect.Player);

			Game.Frames(60);
			Assert.Empty(Battle.Squads(P2, 3, 1));
			Assert.Equal(P1, Battle.Owner(3, 1));
			// The boost ends once the fight on (3, 1) is over.
			Assert.False(booster.HelperBooster.IsDuringBoosting());
			NoScriptExceptions();
		}
	}
}
