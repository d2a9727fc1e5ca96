/*
 * Creator node for an installation whose rebellion-risk flag effect applies to allied systems
 * only. One number child, the unrest change rate, ranges from -100 to 100 and defaults to 5. It
 * sets both the displayed icon and the effect config. OnLoad registers summary and description
 * texts and a RebellionRiskFlagEffect config, all under GetConfigName(). Get later builds effects
 * by that same name.
 */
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
	class UnrestFactorInstallationFlagEffectNode : InstallationFlagEffectNode
	{
		private static readonly SimpleImageRef StaticIconPositive = new SimpleImageRef("icon_revoltnoble", ColorLibrary.Positive);
		private static readonly SimpleImageRef StaticIconNegative = new SimpleImageRef("icon_revoltnoble", ColorLibrary.Negative);

		private StoryNumberNode UnrestChangeRate;

		public override IImage Icon
		{
			// A positive rate raises unrest, so it gets the negative colour. For example, 5 shows
			// the negative icon, while 0 or -5 shows the positive one.
			get { return UnrestChangeRate.GetValue() > 0 ? StaticIconNegative : StaticIconPositive; }
			// The setter is empty because the icon is always derived from the current rate.
			protected set { }
		}

		public UnrestFactorInstallationFlagEffectNode() : base(null, null, false, RangeApplication.AlliesOnly)
		{
			AddFixedChild(UnrestChangeRate= new StoryNumberNode("Unrest Change Rate",
				5,
				-100,
				100));
		}

		protected override void OnLoad(CreatorPack creatorPack)
		{
			base.OnLoad(creatorPack);
			creatorPack.SetText(GetConfigName() + ".Summary", GetInstallationName());
			creatorPack.SetText(GetConfigName() + ".Description", Parameters.GetString("Politics.RebellionRiskFromRulingHouseFlagEffect.Factor.Description"));
			// The rate is stored as a fraction here, so the default of 5 becomes 0.05.
			creatorPack.SetConfig(GetConfigName(), new RebellionRiskFlagEffect.EffectConfig(UnrestChangeRate.GetValue() / 100.0f, GetConfigName()));
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			if (starSystem != null)
				return RebellionRiskFlagEffect.Get(Game, GetConfigName(), starSystem);
			return null;
		}

		public override LazyText GetShortDescription(StarSystem starSystem)
		{
			// The using block disposes the effect that Get built once its short description has
			// been produced.
			using (RebellionRiskFlagEffect effect = Get(starSystem) as RebellionRiskFlagEffect)
				return effect.GetShortDescription();
		}
	}
}
