/*
 * Ranged variant of the unrest installation node, with IsRanged set and an extra range child.
 * OnLoad stores a RebellionRiskRangedFlagEffect config under GetConfigName(). Its reason is a
 * localized prefix followed by the installation name. Get creates effects by that name, and the
 * icon follows the sign of the rate as in the non-ranged node.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Factors;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Creator
{
	class UnrestFactorRangedInstallationFlagEffectNode : InstallationFlagEffectNode
	{
		private static readonly SimpleImageRef StaticIconPositive = new SimpleImageRef("icon_revoltnoble", ColorLibrary.Positive);
		private static readonly SimpleImageRef StaticIconNegative = new SimpleImageRef("icon_revoltnoble", ColorLibrary.Negative);

		private StoryNumberNode UnrestChangeRate;
		private StoryNumberNode RangeNode;
		/// <summary>
		/// The range is recomputed from the child on every read and the setter ignores writes.
		/// To-even rounding turns 2.5 into 2 and 3.5 into 4.
		/// </summary>
		public override int Range { get { return (int)Math.Round(RangeNode.GetValue()); } protected set { } }

		public override IImage Icon
		{
			get { return UnrestChangeRate.GetValue() > 0 ? StaticIconNegative : StaticIconPositive; }
			protected set { }
		}

		public UnrestFactorRangedInstallationFlagEffectNode() : base(null, null, false, RangeApplication.AlliesOnly)
		{
			IsRanged = true;

			AddFixedChild(UnrestChangeRate = new StoryNumberNode("Unrest Change Rate",
				5,
				-100,
				100));
			AddFixedChild(RangeNode = new StoryNumberNode("Range",
				4, 0, 100));
		}

		protected override void OnLoad(CreatorPack creatorPack)
		{
			base.OnLoad(creatorPack);
			creatorPack.SetConfig(GetConfigName(), new RebellionRiskRangedFlagEffect.EffectConfig(
				GetConfigName(),
				Parameters.GetString("Politics.RebellionRiskFromRulingHouseFlagEffect.InstallationReason") + " " + GetInstallationName(),
				UnrestChangeRate.GetValue(),
				(int)Math.Round(RangeNode.GetValue())));
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			if (starSystem != null)
				return RebellionRiskRangedFlagEffect.Get(Game, GetConfigName(), starSystem);
			return null;
		}
	}
}
