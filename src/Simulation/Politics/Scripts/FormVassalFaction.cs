/*
 * Decides whether a leader may turn one of their faction's non-capital systems into a vassal
 * faction, and carries that out. FormNewVassal puts the faction in a league if needed, creates the
 * vassal there through FactionManagement.CreateNewFaction, and then gives the old faction a master
 * claim over it.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts {
    using System;
    using Telmetra.StarDynasties.Engine.Actions;
    using Telmetra.StarDynasties.Engine.Claims;
    using Telmetra.StarDynasties.Engine.Data.Entities;
    using Telmetra.StarDynasties.Engine.Simulation.Claims;
    using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
    using Telmetra.StarDynasties.Engine.Text;

    internal class FormVassalFaction {
        private Game           Game;
        private CoreDom        CoreDom;
        private PoliticsDom    PoliticsDom;
        private EmotionDom     EmotionDom;

        public FormVassalFaction(Game game) {
            this.Game       = game;
            this.CoreDom    = this.Game.Domains.Get<CoreDom>();
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
        }

        /// <summary>
        /// Determines whether this instance can form new vassal.
        /// </summary>
        /// <param name="actor"></param>
        /// <param name="starSystem"></param>
        /// <returns></returns>
        public Boolean CanFormNewVassal(Character actor, StarSystem starSystem) {
            // Returns true only for Valid. Both InvalidHide and InvalidShow give false, and no
            // reason text is gathered.
            return CanFormNewVassal(actor, starSystem, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Determines whether this instance can form new vassal.
        /// </summary>
        /// <param name="actor"></param>
        /// <param name="starSystem"></param>
        /// <returns></returns>
        public VisibleValidity CanFormNewVassal(Character actor, StarSystem starSystem, LazyText invalidReason) {
            // Any of the hidden failures, such as a missing, non-current or non-leader actor,
            // means the action is not offered at all.
            if(actor == null || !actor.IsCurrent() || !actor.IsLeader()) {
                return VisibleValidity.InvalidHide;
            }
            Faction faction = actor.GetFaction();
            if(starSystem.Faction != faction) {
                return VisibleValidity.InvalidHide;
            }
            // A faction's capital cannot be split off as a vassal.
            if(faction.CapitalSystem == starSystem) {
                return VisibleValidity.InvalidHide;
            }
            // This is the only failure shown to the player, and it appends a reason when a text
            // sink is given.
            if(faction.IsVassalFaction()) {
                invalidReason?.Append(faction, " is a vassal faction and cannot form it's own vassals");
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Forms the new vassal.
        /// </summary>
        /// <param name="starSystem">The star system.</param>
        public void FormNewVassal(StarSystem starSystem) {
            // No checks are made here, so the conditions in CanFormNewVassal are expected to hold
            // already. If the faction has no league yet, one is created around it first, so the
            // new faction has a league to join.
            Faction currentFaction = starSystem.Faction;
            if(currentFaction.League == null) {
                this.PoliticsDom.League.CreateNewLeague(currentFaction, null, true);
            }
            // The current leader is passed as the blamed character, so any head-rank emotion from
            // the new faction is blamed on them.
            Faction newFaction =  this.PoliticsDom.Faction.CreateNewFaction(starSystem, currentFaction.League, currentFaction.GetCurrentLeader());

            FactionClaims claims = currentFaction.Get<FactionClaims>();
            // The master claim keeps the old owning claim's strength: Strong gives Strong,
            // anything else gives Weak.
            claims.AddMasterClaim(newFaction, claims.GetOwningClaimStrength(starSystem) == ClaimStrength.Strong ? ClaimStrength.Strong : ClaimStrength.Weak);
        }
    }
}
