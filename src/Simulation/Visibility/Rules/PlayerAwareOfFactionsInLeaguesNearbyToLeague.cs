/*
 * Makes the player aware of every faction in leagues listed as nearby to the player's league.
 * EnsureCorrect rebuilds this from the player league's LeagueProximity list. It runs when the
 * player character changes or when the player's own faction changes league. A nearby-leagues event
 * adds the event league's factions when the player's league is among its new neighbours. Another
 * faction joining a league near the player's league adds only that faction. Nothing here removes
 * awareness when proximity shrinks.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules
{
    /// <summary>
    /// Rule that ensures the player is aware of all factions in leagues nearby to the player's league.
    /// </summary>
    internal class PlayerAwareOfFactionsInLeaguesNearbyToLeague : VisibilityRule,
        IEntityEventSubscriber<NearbyLeaguesOfLeagueChangedEventArgs>,
        IEntityEventSubscriber<PlayerCharacterChangedEventArgs>,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>
    {

        public PlayerAwareOfFactionsInLeaguesNearbyToLeague(Game game)
            : base(game)
        {
            this.Game.Domains.Get<ProximityDom>().NearbyLeaguesOfLeagueChangedEvent.Subscribe(this);
            this.CoreDom.PlayerManagement.PlayerCharacterChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
        }

        public override void EnsureCorrect()
        {
            if (this.Game.PlayerCharacter != null && this.Game.PlayerCharacter.GetLeague() != null)
            {
                // Flattens every nearby league into its factions; a player character with no
                // league skips the pass.
                this.VisibilityDom.EnsureAwarenessOf(this.Game.PlayerCharacter.GetLeague().Get<LeagueProximity>().NearbyLeagueList.SelectMany(l => l.FactionList));
            }
        }

        public void HandleEvent(Entity entity, NearbyLeaguesOfLeagueChangedEventArgs eventArgs)
        {
            // eventArgs.League is the league whose neighbour set changed. If the player's league
            // is now among its neighbours, all of eventArgs.League's factions become known.
            if (this.Game.PlayerCharacter != null && eventArgs.NearbyLeagues.Contains(this.Game.PlayerCharacter.GetLeague()))
            {
                this.VisibilityDom.EnsureAwarenessOf(eventArgs.League.FactionList);
            }
        }

        public void HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs)
        {
            EnsureCorrect();
        }

        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLeague != null && this.Game.PlayerHouse != null)
            {
                Faction playerFaction = this.Game.PlayerHouse.GetFaction();
                if (playerFaction != null)
                {
                    if (eventArgs.Faction == playerFaction)
                    {
                        // The faction that changed leagues is the player's faction, which triggers a near-total rule evaluation
                        EnsureCorrect();
                    }
                    else
                    {
                        // Only need to ensure awareness of the specific faction that just joined a league nearby to the player faction's league
                        League playerLeague = playerFaction.League;
                        // A player faction with no league skips the check. Proximity is asked of
                        // the player's league toward the joining faction's new league.
                        if (playerLeague != null && playerLeague.Get<LeagueProximity>().IsNearbyTo(eventArgs.NewLeague))
                        {
                            this.VisibilityDom.EnsureAwarenessOf(eventArgs.Faction);
                        }
                    }
                }
            }
        }
    }
}
