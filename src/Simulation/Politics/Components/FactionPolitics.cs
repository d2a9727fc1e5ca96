/*
 * Attached to a faction when it is enabled and detached when it is disabled, this component
 * persists which faction granted it independence and when, and supplies debug tools.
 * GetDebugActions offers a merge of a target entity's faction into this one through the politics
 * domain. GetDebugGetDatas yields a visualization of the faction's politics map when one is
 * present. TrackGrantedIndependence is the only place the two persisted properties are set.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using static Telmetra.StarDynasties.Engine.Utility.ExtraMath;


// Politics-specific components for Factions.
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Components
{
	//=========================================================================
	[AttachOnEnable(typeof(Faction), false)]
	[DetachOnDisable(true)]
	class FactionPolitics : FactionComponent, IPersistable, IDebugActionWithTargetFactory, IDebugGetDataFactory
	{
		//---------------------------------------------------------------------

		public const float MinVassalLimit = 5f;
		public const float AdminScoreMultiplier = 1f / 15f;

		//---------------------------------------------------------------------

		private static ILog Log = LogManager.GetLogger(typeof(FactionPolitics));
		private static DiminishingReturnsTable AdminScoreMapping = new DiminishingReturnsTable(500, 0.994);

		//---------------------------------------------------------------------

		[PersistableProperty]
		public WorldTime GrantedIndependenceTime { get; private set; }

		/// <summary>
		/// Stays at its default until TrackGrantedIndependence is called.
		/// </summary>
		[PersistableProperty]
		public Faction GrantedIndependenceBy { get; private set; }

		//---------------------------------------------------------------------

		public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
		{
			// If the target entity has no faction, the sequence ends empty.
			var targetFaction = targetEntity.GetFaction();

			if (targetFaction != null)
			{
				// The merge runs only when the action is invoked, not when the sequence is
				// enumerated. The target faction is passed second, matching the label's "target
				// into this" wording.
				yield return new DebugAction("Core: Merge " + targetFaction.GetName(true) + " into " + Faction.GetName(true), () =>
				{
					Game.Domains.Get<PoliticsDom>().Faction.Merge(Faction, targetFaction, false);
				});
			}
		}

		public IEnumerable<DebugGetData> GetDebugGetDatas()
		{
			// A faction without a politics map yields an empty sequence.
			var factionPoliticsMap = Faction.Get<FactionPoliticsMap>();

			if(factionPoliticsMap != null)
			{
				yield return factionPoliticsMap.Visualize();
			}
		}

		public void TrackGrantedIndependence(Faction masterFaction)
		{
			// The granting faction and the galaxy time are stored together, so the time always
			// belongs to the recorded grantor.
			GrantedIndependenceBy = masterFaction;
			GrantedIndependenceTime = Game.Galaxy.CurrentTime;
		}
	}
}
