/*
 * Picks a random tactic from the list and redraws until the pick carries no RetreatTacticEffect.
 * The loop ends only when a draw lands on a non-retreat tactic, so the list needs at least one.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round
{
	internal class SelectTacticAI
	{
		private readonly Game Game;

		public SelectTacticAI(Game game)
		{
			if (game == null)
			{
				throw new ArgumentNullException("game");
			}
			Game = game;
		}

		public Tactic Select(CombatPlanForSide plan, IList<Tactic> tacticList)
		{
			Tactic tactic;
			bool isRetreat;
			do
			{
				tactic = tacticList[Game.Random.Next(tacticList.Count)];
				isRetreat = false;
				for (int i = 0; i < tactic.EffectList.Count; i++)
				{
					if (tactic.EffectList[i] is RetreatTacticEffect)
					{
						isRetreat = true;
					}
				}
			}
			while (isRetreat);
			return tactic;
		}
	}
}
