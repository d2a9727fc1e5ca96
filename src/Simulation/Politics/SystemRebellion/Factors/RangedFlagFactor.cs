/*
 * Rebellion-risk factor built from the RebellionRiskRangedFlagEffect entries on a star system's
 * flags. It counts only effects whose source system is in the same domain as the evaluated system,
 * as CoreDom.Traversal decides. IsValid reports whether any such effect exists. GetProbability
 * sums their rates scaled to a fraction, and GetDescription lists each one with its rate and
 * parsed reason. All three apply the same filter, so they agree on which effects count.
 */
using System;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Factors
{
	class RangedFlagFactor : IRebellionRiskFactor
	{
		private readonly Game Game;
		private readonly Core.CoreDom CoreDom;
		/// <summary>
		/// The reason text is built once per instance and is the same for every system.
		/// </summary>
		private readonly LazyText ShownReason = LazyText.Get(Parameters.GetString("Unrest.RangedFlagFactor.Reason"));

		public RangedFlagFactor(Game game)
		{
			Game = game;
			CoreDom = Game.Domains.Get<Core.CoreDom>();
		}

		public bool IsValid(StarSystem starSystem)
		{
			var flags = starSystem.Get<EntityFlags>();
			if (flags != null)
			{
				// The pooled list goes back through the using block, even when the method returns
				// early from inside the loop.
				using (PooledList<RebellionRiskRangedFlagEffect> effects = flags.GetAllFlagEffects<RebellionRiskRangedFlagEffect>())
				{
					for (int i = 0; i < effects.Count; i++)
					{
						if (CoreDom.Traversal.AreMembersOfSameDomain(effects[i].StarSystem, starSystem))
							return true;
					}
				}
			}
			return false;
		}

		public float GetProbability(StarSystem starSystem)
		{
			float probability = 0;
			var flags = starSystem.Get<EntityFlags>();
			if (flags != null)
			{
				using (PooledList<RebellionRiskRangedFlagEffect> effects = flags.GetAllFlagEffects<RebellionRiskRangedFlagEffect>())
				{
					for (int i = 0; i < effects.Count; i++)
					{
						if (CoreDom.Traversal.AreMembersOfSameDomain(effects[i].StarSystem, starSystem))
							probability += effects[i].UnrestChangeRate;
					}
				}
			}
			// For example, rates of 5 and -2 sum to 3 and give 0.03. A system with no flags or no
			// matching effects gives 0.
			return probability / 100.0f;
		}

		public LazyText GetShownReason(StarSystem starSystem)
		{
			return ShownReason;
		}

		public LazyText GetDescription(StarSystem starSystem)
		{
			LazyText result = LazyText.Get();

			var flags = starSystem.Get<EntityFlags>();
			if (flags != null)
			{
				using (PooledList<RebellionRiskRangedFlagEffect> effects = flags.GetAllFlagEffects<RebellionRiskRangedFlagEffect>())
				{
					for (int i = 0; i < effects.Count; i++)
					{
						if (CoreDom.Traversal.AreMembersOfSameDomain(effects[i].StarSystem, starSystem))
						{
							// A newline goes only between entries, so the text has no leading line
							// break.
							if (!result.IsEmpty)
								result.Append(Environment.NewLine);
							result.Append("<iav>", effects[i].UnrestChangeRate, "</iav> ");
							// SourceSystem is bound to the effect's origin system and TargetSystem
							// to the system being evaluated.
							Game.ParsingManager.AppendParsedText(effects[i].ReasonScript, "SourceSystem", effects[i].StarSystem, "TargetSystem", starSystem, result);
						}
					}
				}
			}

			return result;
		}
	}
}
