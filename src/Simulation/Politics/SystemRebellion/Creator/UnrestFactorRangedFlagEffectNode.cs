/*
 * Creator node for a star-system flag effect that changes rebellion risk within a range. It has
 * three fixed children: a reason script, an unrest change rate (-100..100, default 5) and a range
 * (0..100, default 4). OnLoad turns them into a RebellionRiskRangedFlagEffect config stored under
 * the node's TextKey. Get creates effects by that same key.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Creator
{
	class UnrestFactorRangedFlagEffectNode : FlagEffectNode<StarSystem>
	{
		private StoryNumberNode UnrestChangeRate;
		private StoryNumberNode Range;
		private StoryStringNode Reason;

		public UnrestFactorRangedFlagEffectNode() : base(null, null)
		{
			Serialization.TextKeyName = "RebellionRiskRangedFlag";

			AddFixedChild(Reason =
				new StoryStringNode(StringPropertySize.Small, false, null, "Reason", "You have access to {SourceSystem} and {TargetSystem} as context",
					null));
			// The reason is serialized as a text attribute rather than in the default mode.
			Reason.Serialization.Mode = SerializationMode.TextAttribute;
			AddFixedChild(UnrestChangeRate = new StoryNumberNode("Unrest Change Rate",
				5,
				-100,
				100));
			AddFixedChild(Range = new StoryNumberNode("Range",
				4, 0, 100));
		}

		protected override void OnLoad(CreatorPack creatorPack)
		{
			base.OnLoad(creatorPack);
			// Unlike the non-ranged installation node, the rate is kept in -100..100 units here,
			// and RangedFlagFactor divides the sum by 100. The range uses Math.Round's default
			// to-even rounding, so 4.6 becomes 5 and 4.5 becomes 4.
			creatorPack.SetConfig(TextKey, new RebellionRiskRangedFlagEffect.EffectConfig(TextKey, Reason.GetValue(), UnrestChangeRate.GetValue(), (int)Math.Round(Range.GetValue())));
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			if (starSystem != null)
				return RebellionRiskRangedFlagEffect.Get(Game, TextKey, starSystem);
			return null;
		}
	}
}
