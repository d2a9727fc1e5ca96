/*
 * Debug component that gives characters internal-only inspection entries. On its own, a character
 * offers its median approval log and a text dump of its AI plan. Against a target character, it
 * offers the approval log from the target's base and a negotiation analysis. Each entry holds a
 * lambda that builds a LazyText only when the entry is invoked.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Balancing.Components
{
	[AttachOnEnable(typeof(Character), false)]
	[DetachOnDisable(true)]
	class CharacterAIBalancing : CharacterComponent, IDebugGetDataFactory,
		IDebugGetDataWithTargetFactory
	{
		/// <summary>
		/// Cached in OnAttach for the target-character entries; the lambdas assume OnAttach has
		/// run.
		/// </summary>
		private NegotiationDom NegotiationDom;

		public override void OnAttach()
		{
			NegotiationDom = Game.Domains.Get<NegotiationDom>();
		}

		public IEnumerable<DebugGetData> GetDebugGetDatas()
		{
			yield return new DebugGetData("AI: Show Base Median Approval", DebugVisibility.Internal,
				() =>
				{
					var log = LazyText.Get();
					// The entry shows the log the approval calculation writes through logText.
					var med = Game.Domains.Get<PoliticsDom>().PoliticalBase.GetMedianApprovalFromBaseOf(Character, Character, logText: log);
					return log;
				});

			yield return new DebugGetData("AI: Show AI Plan", DebugVisibility.Internal, () => GetAIPlan());
		}

		/// <summary>
		/// Builds three sections in order: the negotiation desired list, the AI action analysis
		/// and, for some characters, house task assignments. Each section is written into the same
		/// LazyText by its subsystem.
		/// </summary>
		private LazyText GetAIPlan()
		{
			LazyText sb = LazyText.Get();

			sb.Append("Negotiation [Trigger Cost Ignored]");
			sb.Append(Environment.NewLine + "-------------------------------------------------------------------------------------------------------");
			Game.Domains.Get<NegotiationDom>().AI.ShowDesiredList(Character, sb);

			sb.Append(Environment.NewLine);
			sb.Append(Environment.NewLine);
			sb.Append(Environment.NewLine + "Actions [Affordable, Very Rough Trigger Chance, Filtered Tail]");
			sb.Append(Environment.NewLine + "-------------------------------------------------------------------------------------------------------");
			Game.AI.GetAnalysis(Character, sb);

			// Assignments are listed only for a character who is current and a ruler, and they are
			// run against that character's House.
			if (Character.IsCurrent() && Character.IsRuler())
			{
				sb.Append(Environment.NewLine);
				sb.Append(Environment.NewLine);
				sb.Append(Environment.NewLine);
				sb.Append("Assignments [Affordable, Ordered by Utility]");
				sb.Append(Environment.NewLine + "-------------------------------------------------------------------------------------------------------");
				Game.Domains.Get<AssignmentDom>().AI.Assign(Character.House, sb);
			}

			return sb;
		}

		public IEnumerable<DebugGetData> GetDebugGetDatas(Entity targetEntity)
		{
			// Targets that are not characters yield no entries.
			if (targetEntity is Character targetCharacter)
			{
				yield return new DebugGetData("AI: Show MA from base of " + targetCharacter, DebugVisibility.Internal, () =>
				{
					var log = LazyText.Get();
					var med = Game.Domains.Get<PoliticsDom>().PoliticalBase.GetMedianApprovalFromBaseOf(targetCharacter, Character, logText: log);
					return log;
				});

				yield return new DebugGetData("AI: Show Negotiation Analysis", DebugVisibility.Internal,
					() => NegotiationDom.Visualizer.GetAnalysis(Character, targetCharacter));
			}
		}
	}
}
