/*
 * Utility factor that penalizes the current leader of the faction owning the system set by AddTo.
 * The penalty shrinks as more ticks pass since the system's faction last changed.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
	class KeepSystemIntentUtilityFactor : UtilityFactor
	{
		private StarSystem StarSystem;

		public KeepSystemIntentUtilityFactor(Game game)
			: base(game, Parameters.GetString("Politics.KeepSystemIntentUtilityFactor"))
		{
		}

		public override float GetValue(Character character)
		{
			// The object cast forces a reference comparison, bypassing any overloaded == operator.
			if (character.IsCurrent() && character.IsLeader() && (object)character.GetFaction() == StarSystem.Faction)
				return ((float)(Game.Galaxy.CurrentTime.Tick - StarSystem.Faction_LastModifiedTime.Tick))
					.LinearMapClamp(
					0, 4,
					-100, 0);
			return 0;
		}

		public void AddTo(IList<IUtilityFactor> factorList, StarSystem starSystem)
		{
			StarSystem = starSystem;
			factorList.Add(this);
		}
	}
}
