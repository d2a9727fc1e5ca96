/*
 * Gives each league masked views of its master faction and of its faction list, creating both once
 * the component is attached. When the league is disabled during an event in progress, it files a
 * story update that the league has disbanded. It also offers an internal debug action that renames
 * the league through the politics domain.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Components {
	[AttachOnEnable(typeof(League), false)]
	[DetachOnDisable(true)]
	class LeagueCore : LeagueComponent, IDebugActionFactory {
		public class MaskedMasterFactionOfLeague : MaskedEntityValue<League, Faction> {
			public MaskedMasterFactionOfLeague(League league) : base(league) { }

			/// <summary>
			/// The base class gets the real value from here; it reads the source league's master
			/// faction at the time of the call rather than caching it.
			/// </summary>
			protected override Faction GetRealValue() {
				return Source.MasterFaction;
			}
		}
		public MaskedMasterFactionOfLeague MaskedMasterFaction { get; private set; }
		public MaskedPhysicalList<Faction> MaskedFactionList { get; private set; }


		private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LeagueCore));


		public override void OnAttach() {
			base.OnAttach();
			MaskedMasterFaction = new MaskedMasterFactionOfLeague(League);
			// Both views are built here because they need the attached League and Game.
			MaskedFactionList = new MaskedPhysicalList<Faction>(Game, League.FactionList);
		}

		public override void OnDisable() {
			// Skipping the galaxy's masking dummy league keeps that placeholder from producing a
			// disband story, and no update is opened outside an event in progress.
			if (Game.Events.IsEventInProgress && Game.Galaxy.Get<GalaxyCore>().MaskingDummyLeague != League) {
				EventUpdate update;
				// The update stays open while its location, the related archon, the MasterFaction
				// parameter and the archons' emotion are attached, and it is closed only after all
				// of these are set.
				update = Game.Events.OpenUpdate("Politics.LeagueDisbandedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				update.SetLocation(League.MasterFaction.CapitalSystem);
				update.AddRelatedCharacter(League.GetCurrentArchon(), MinimumImportance.Medium);
				update.SetParameter("MasterFaction", League.MasterFaction);
				Game.Domains.Get<EmotionDom>().AddEventEmotion(update, "Politics.LeagueDisbandedEmotion", League.GetArchons());
				Game.Events.CloseUpdate(update);
			}
		}

		public IEnumerable<DebugAction> GetDebugActions() {
			yield return new DebugAction("Core: Randomize league name", DebugVisibility.Internal, RandomizeLeagueName);
		}


		private void RandomizeLeagueName() {
			// The master faction is renamed first, and the league's name is then updated from its
			// master.
			Game.Domains.Get<PoliticsDom>().SetName(League.MasterFaction);
			Game.Domains.Get<PoliticsDom>().UpdateNameFromMaster(League);
		}
	}
}
