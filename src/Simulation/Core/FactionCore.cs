/*
 * Attached to each Faction while it is enabled and detached on disable, this component builds
 * value wrappers over the faction's capital, league and star system list when it attaches. It also
 * offers debug actions that change the faction's league through the CoreDom edge-change service: a
 * vassal can be made independent, and a faction that is not a master can be joined to a target
 * entity's league or to the league of a target faction.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	[AttachOnEnable(typeof(Faction))]
	[DetachOnDisable(true)]
	internal class FactionCore : FactionComponent, IDebugActionFactory, IDebugActionWithTargetFactory
	{
		public MaskedCapitalOfFaction MaskedCapitalSystem { get; private set; }
		public MaskedLeagueOfFaction MaskedLeague { get ; private set; }
		public MaskedPhysicalList<StarSystem> MaskedSytemList { get ; private set; }

		#region AttachDetach

		public override void OnAttach()
		{
			base.OnAttach();

			this.MaskedCapitalSystem = new MaskedCapitalOfFaction(this.Faction);
			this.MaskedLeague = new MaskedLeagueOfFaction(this.Faction);
			// The list wrapper needs the Game as well as the faction's own SystemList.
			this.MaskedSytemList = new MaskedPhysicalList<StarSystem>(this.Game, this.Faction.SystemList);
		}

		#endregion

		//Debug
		#region GetDebugActions
		public IEnumerable<DebugAction> GetDebugActions()
		{
			// Only vassal factions get this action; passing a null league to ChangeLeagueOfFaction
			// is how independence is requested.
			if (this.Faction.IsVassalFaction())
				yield return new DebugAction("Core: Make independent", () => { this.Game.Domains.Get<CoreDom>().EdgeChanges.ChangeLeagueOfFaction(this.Faction, null, true); });
		}

		public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
		{
			// Master factions are not offered the league-based action.
			if (!this.Faction.IsMasterFaction())
			{
				League targetLeague = targetEntity.GetLeague();
				if (targetLeague != null)
					yield return new DebugAction("Core: Make vassal of "+ targetLeague.Name, () => { this.Game.Domains.Get<CoreDom>().EdgeChanges.ChangeLeagueOfFaction(this.Faction, targetLeague, true); });
			}

			// This check is separate from the one above, so a non-master faction can be offered
			// both actions for the same target. The target faction must not itself be a vassal.
			Faction targetFaction = targetEntity.GetFaction();
			if (targetFaction != null && !targetFaction.IsVassalFaction())
				yield return new DebugAction("Core: Make vassal of " + targetFaction.GetName(true), () =>
				{
					// A target faction without a league gets one first, and League is read again
					// afterwards so the new league is passed on.
					if (targetFaction.League == null)
						this.Game.Domains.Get<Politics.PoliticsDom>().League.CreateNewLeague(targetFaction, null, true);
					this.Game.Domains.Get<CoreDom>().EdgeChanges.ChangeLeagueOfFaction(this.Faction, targetFaction.League, true);
				});
		}
		#endregion

		#region MaskedCapital
		/// <summary>
		/// Supplies the wrapper's real value by reading the faction's current CapitalSystem on each
		/// call.
		/// </summary>
		public class MaskedCapitalOfFaction : MaskedEntityValue<Faction, StarSystem>
		{
			public MaskedCapitalOfFaction(Faction faction) : base(faction)
			{

			}

			protected override StarSystem GetRealValue()
			{
				return this.Source.CapitalSystem;
			}
		}
		#endregion

		#region MaskedMaster
		/// <summary>
		/// Supplies the wrapper's real value by reading the faction's current League on each call.
		/// </summary>
		public class MaskedLeagueOfFaction : MaskedEntityValue<Faction, Data.Entities.League>
		{
			public MaskedLeagueOfFaction(Faction faction) : base(faction)
			{

			}

			protected override Data.Entities.League GetRealValue()
			{
				return this.Source.League;
			}
		}
		#endregion
	}
}
