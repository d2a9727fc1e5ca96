/*
 * Makes the player aware of the factions of each league that has a member near the player's
 * faction. EnsureCorrect recomputes this from the player faction's FactionProximity list and runs
 * on every player-character change. Proximity events add a whole league when the player's faction
 * is among that league's nearby factions. League-change events add a single faction when it joins
 * a league the player faction is near.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules
{
    /// <summary>
    /// Rule that ensures the player is aware of all factions that share a league with
    /// a faction near the player's faction.
    /// </summary>
    internal class PlayerAwareOfFactionsInLeaguesNearbyToFaction : VisibilityRule,
        IEntityEventSubscriber<NearbyFactionsOfLeagueChangedEventArgs>,
        IEntityEventSubscriber<PlayerCharacterChangedEventArgs>,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>
    {

        public PlayerAwareOfFactionsInLeaguesNearbyToFaction(Game game)
            : base(game)
        {
            this.Game.Domains.Get<ProximityDom>().NearbyFactionsOfLeagueChangedEvent.Subscribe(this);
            this.CoreDom.PlayerManagement.PlayerCharacterChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
        }

        public override void EnsureCorrect()
        {
            if (this.Game.PlayerCharacter != null && this.Game.PlayerCharacter.GetFaction() != null)
            {
                // Nearby factions with no league, or in the player's own league, are dropped. The
                // rest are reduced to distinct leagues before flattening, so two nearby factions
                // in league L add L's factions once.
                this.VisibilityDom.EnsureAwarenessOf(
                    this.Game.PlayerCharacter.GetFaction().Get<FactionProximity>().NearbyFactionList
                        .Where(f => f.League != null && f.League != this.Game.PlayerCharacter.GetLeague() ).Select(f => f.League).Distinct().SelectMany(l => l.FactionList));
            }
        }

        public void HandleEvent(Entity entity, NearbyFactionsOfLeagueChangedEventArgs eventArgs)
        {
            // The event is raised per league; the player's faction being in that league's new
            // nearby set is enough to add the whole league.
            if (this.Game.PlayerCharacter != null && eventArgs.NearbyFactions.Contains(this.Game.PlayerCharacter.GetFaction()))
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
            // Reads the faction through PlayerHouse here rather than PlayerCharacter, and reacts
            // only to joins; leaving a league removes no awareness.
            if (eventArgs.NewLeague != null && this.Game.PlayerHouse != null)
            {
                Faction playerFaction = this.Game.PlayerHouse.GetFaction();
                if (playerFaction != null)
                {
                    if (playerFaction.Get<FactionProximity>().IsNearbyTo(eventArgs.NewLeague))
                    {
                        this.VisibilityDom.EnsureAwarenessOf(eventArgs.Faction);
                    }
                }
            }
        }
    }
}
