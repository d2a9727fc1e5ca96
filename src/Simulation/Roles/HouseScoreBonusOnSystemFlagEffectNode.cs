/*
 * A story-editor node that configures a HouseScoreBonusOnSystemFlagEffect, adding a fixed
 * HouseRole selector child whose choice GetConfig puts into the EffectConfig it builds.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using System;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	internal class HouseScoreBonusOnSystemFlagEffectNode
		: SimpleFlagEffectWithAmountNode<StarSystem,
			HouseScoreBonusOnSystemFlagEffect,HouseScoreBonusOnSystemFlagEffect.EffectConfig>
	{
		private StoryEnumSelectionNode<HouseRole> RoleSelector;

		public HouseScoreBonusOnSystemFlagEffectNode()
		{
			AddFixedChild (RoleSelector = new StoryEnumSelectionNode<HouseRole> ());
		}

		protected override HouseScoreBonusOnSystemFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			return new HouseScoreBonusOnSystemFlagEffect.EffectConfig (
				TextKey, reasonDescriptionScript, amount, RoleSelector.GetSelectedItem ());
		}

		public override Simulation.Flags.IFlagEffect Get (StarSystem starSystem)
		{
			// The effect is created by TextKey, the same name GetConfig passes to the
			// EffectConfig, not from a config built in this method.
			return HouseScoreBonusOnSystemFlagEffect.Get (Game, TextKey, starSystem);
		}
	}
}
