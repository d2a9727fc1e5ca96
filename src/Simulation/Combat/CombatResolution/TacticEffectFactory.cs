/*
 * Base for factories that turn a tactic's effect entry, given as an effect type plus string
 * parameters, into an ITacticEffect; Name is the key RevisedCombatResolution uses to find the
 * factory.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
	internal abstract class TacticEffectFactory
	{
		protected readonly Game Game;

		public readonly string Name;

		public abstract ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList);

		public TacticEffectFactory(Game game, string name)
		{
			Game = game;
			Name = name;
		}
	}
}
