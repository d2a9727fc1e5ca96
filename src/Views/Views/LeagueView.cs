/*
 * Presents a League model as a view, mostly by delegating to the model, PoliticsDom,
 * VisibilityDom, StateDom, InheritanceDom and CoreDom's traversal, with related models wrapped
 * through GetView. Names are always returned with the first letter capitalized, and state lists
 * merge the archon house, the master faction and the league itself in that order. The *AtTime
 * overrides answer historical questions via the traversal or the league model, and the league is
 * its own league at every time.
 */
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Views.Views
{
    using Data.Entities;
    using DomainComponentModel;
    using Telmetra.StarDynasties.Engine.Inheritance;

    public class LeagueView : EntityView
    {
        #region Properties

        /// <summary>
        /// new hides an inherited member named League; the direct cast throws if the model is not a
        /// League.
        /// </summary>
        internal new Data.Entities.League League { get { return (Data.Entities.League)Model; } }

        public FactionView MasterFaction { get { ConfirmState(); return GetView<FactionView>(League.MasterFaction); } }
        public string Name { get { ConfirmState(); return League.Name.UpperFirst(); } }
        public HouseFlag Flag { get { ConfirmState(); return Game.Domains.Get<PoliticsDom>().GetFlag(League); } }
        public override bool IsVisible { get { ConfirmState(); return Game.Domains.Get<VisibilityDom>().IsVisible(League); } }
        public StarSystemView CapitalSystem { get { ConfirmState(); return GetView<StarSystemView>(League.GetCapitalSystem()); } }
        public CharacterView CurrentArchon { get { ConfirmState(); return GetView<CharacterView>(League.GetCurrentArchon()); } }
        public CharacterView LegalArchon { get { ConfirmState(); return GetView<CharacterView>(League.GetLegalArchon()); } }
        public CharacterView ActingArchon { get { ConfirmState(); return GetView<CharacterView>(League.GetActingArchon()); } }
        /// <summary>
        /// Adds up the system counts of every member faction; for example, factions holding 3 and 5
        /// systems give 8.
        /// </summary>
        public int NumSystems { get { ConfirmState(); return League.FactionList.Sum(f => f.SystemList.Count()); } }
        public HouseView ArchonHouse { get { ConfirmState(); return GetView<HouseView>(League.GetArchonHouse()); } }
        /// <summary>
        /// Builds a list in a fixed order (archon house states, then master faction, then the
        /// league's own), so the result is materialized and not lazy.
        /// </summary>
        public IEnumerable<ITextElement> States { get { ConfirmState(); var mgr = Game.Domains.Get<StateDom>(); var r = mgr.GetStates(League.GetArchonHouse()).Cast<ITextElement>().ToList(); r.AddRange(mgr.GetStates(League.MasterFaction).Cast<ITextElement>()); r.AddRange(mgr.GetStates(League).Cast<ITextElement>()); return r; } }
        /// <summary>
        /// The heir is identified from the legal archon, not the current or acting one.
        /// </summary>
        public CharacterView Heir { get { ConfirmState(); return GetView<CharacterView>(Game.Domains.Get<InheritanceDom>().IdentifyHeir(League.GetLegalArchon())); } }
        /// <summary>
        /// Checks MasterFaction for null first, so a league without a master faction is simply not
        /// the player's.
        /// </summary>
        public bool IsPlayerLeague { get { ConfirmState(); return League.MasterFaction != null && League.MasterFaction.IsPlayerFaction(); } }

        #endregion

        #region Overrides

        public override string ToString()
        {
            return League.Name.UpperFirst();
        }

        /// <summary>
        /// forceVisibility is ignored; the name comes back the same either way.
        /// </summary>
        public override string GetName(bool forceVisibility = false) { return League.Name.UpperFirst();  }

        /// <summary>
        /// Records whether the text was empty before the base append and capitalizes only in that
        /// case, so a league name that starts the text gets an upper first letter while one
        /// appended mid-text is left as is.
        /// </summary>
        public override void AppendTo(LazyText text, TextContext context)
        {
            var was = text.IsEmpty;
            base.AppendTo(text, context);
            if (was)
                text.UpperFirst();
        }

        /// <summary>
        /// Same three-source order as the States property, but for the given time and returning the
        /// raw IEntityState items.
        /// </summary>
        public override IEnumerable<IEntityState> GetStates(WorldTime atTime)
        {
            ConfirmState();
            var mgr = Game.Domains.Get<StateDom>();
            var r = mgr.GetStates(League.GetArchonHouse(), atTime).ToList();
            r.AddRange(mgr.GetStates(League.MasterFaction, atTime));
            r.AddRange(mgr.GetStates(League, atTime));
            return r;
        }

        #endregion

        #region Methods

        /// <summary>
        /// GetFlagAtTime and GetMasterFactionAtTime do not call ConfirmState.
        /// </summary>
        public HouseFlag GetFlagAtTime(WorldTime atTime)
        {
            return Game.Domains.Get<PoliticsDom>().GetFlagAtTime(League, atTime);
        }

        public FactionView GetMasterFactionAtTime(WorldTime atTime)
        {
            return GetView<FactionView>(League.GetMasterFactionAtTime(atTime));
        }

        public override CharacterView GetCharacterAtTime(WorldTime atTime)
        {
            ConfirmState();
            return GetView<CharacterView>(Game.Domains.Get<Simulation.Core.CoreDom>().Traversal.GetCurrentArchonAtTime(League, atTime));
        }

        public override HouseView GetHouseAtTime(WorldTime atTime)
        {
            ConfirmState();
            return GetView<HouseView>(Game.Domains.Get<Simulation.Core.CoreDom>().Traversal.GetArchonHouseAtTime(League, atTime));
        }

        public override StarSystemView GetStarSystemAtTime(WorldTime atTime)
        {
            ConfirmState();
            return GetView<StarSystemView>(Game.Domains.Get<Simulation.Core.CoreDom>().Traversal.GetCapitalSystemAtTime(League, atTime));
        }

        /// <summary>
        /// Makes the same model call as GetMasterFactionAtTime, with ConfirmState in front.
        /// </summary>
        public override FactionView GetFactionAtTime(WorldTime atTime)
        {
            ConfirmState();
            return GetView<FactionView>(League.GetMasterFactionAtTime(atTime));
        }

        /// <summary>
        /// A league is its own league at every time, so atTime is ignored.
        /// </summary>
        public override LeagueView GetLeagueAtTime(WorldTime atTime)
        {
            return this;
        }

        #endregion
    }
}
