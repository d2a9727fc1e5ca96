/*
 * Makes the player aware of factions two proximity steps away, meaning the neighbours of the
 * player faction's neighbours. EnsureCorrect recomputes the whole set and runs on player-character
 * changes. A proximity change on the player's faction adds the neighbours of its new neighbours. A
 * change on any other faction adds that faction when one of its new neighbours is itself near the
 * player faction.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules
{
    /// <summary>
    /// Rule that makes the player aware of all factions that are nearby to factions that are nearby to the 
    /// player's faction.
    /// </summary>
    internal class PlayerAwareOfFactionsNearbyToNearbyFactions : VisibilityRule,
        IEntityEventSubscriber<NearbyFactionsOfFactionChangedEventArgs>,
        IEntityEventSubscriber<PlayerCharacterChangedEventArgs>
    {

        public PlayerAwareOfFactionsNearbyToNearbyFactions(Game game)
            : base(game)
        {
            this.Game.Domains.Get<ProximityDom>().NearbyFactionsOfFactionChangedEvent.Subscribe(this);
            this.CoreDom.PlayerManagement.PlayerCharacterChangedEvent.Subscribe(this);
        }

        public override void EnsureCorrect()
        {
            if (this.Game.PlayerCharacter != null && this.Game.PlayerCharacter.GetFaction() != null)
            {
                // Distinct collapses factions reachable through several neighbours: if A and B
                // both list C, C is passed once.
                this.VisibilityDom.EnsureAwarenessOf(this.Game.PlayerCharacter.GetFaction().Get<FactionProximity>().NearbyFactionList.SelectMany(f => f.Get<FactionProximity>().NearbyFactionList).Distinct());
            }
        }

        public void HandleEvent(Entity entity, NearbyFactionsOfFactionChangedEventArgs eventArgs)
        {
            if (this.Game.PlayerCharacter != null)
            {
                if (eventArgs.Faction.IsPlayerFaction())
                {
                    this.VisibilityDom.EnsureAwarenessOf(eventArgs.NearbyFactions.SelectMany(f => f.Get<FactionProximity>().NearbyFactionList).Distinct());
                }
                else
                {
                    Faction playerFaction = this.Game.PlayerCharacter.GetFaction();
                    // Only the changed faction's new neighbours are tested; one match is enough
                    // for Any to stop and the faction to be added.
                    if (eventArgs.NearbyFactions.Any(f => f.Get<FactionProximity>().IsNearbyTo(playerFaction)))
                    {
                        this.VisibilityDom.EnsureAwarenessOf(eventArgs.Faction);
                    }
                }
            }
        }

        public void HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs)
        {
            EnsureCorrect();
        }
    }
}
