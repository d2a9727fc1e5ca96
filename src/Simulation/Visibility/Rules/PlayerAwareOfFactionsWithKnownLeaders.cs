/*
 * Makes the player aware of a faction whenever the player character knows that faction's leader.
 * EnsureCorrect scans the player's known characters for leaders, adds their distinct factions, and
 * runs on player-character changes. The other handlers each cover one step: the player learning of
 * a leader, a faction gaining a legal or acting leader the player already knows, or a system
 * changing to a faction whose legal or acting leader passes IsVisible.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules
{
    /// <summary>
    /// Rule that ensures the player is aware of the factions in which the player is aware of the legal leader 
    /// or acting leader.
    /// </summary>
    internal class PlayerAwareOfFactionsWithKnownLeaders : VisibilityRule,
        IEntityEventSubscriber<CharacterVisibilityEventArgs>,
        IEntityEventSubscriber<LegalLeaderChangedEventArgs>,
        IEntityEventSubscriber<ActingLeaderChangedEventArgs>,
        IEntityEventSubscriber<PlayerCharacterChangedEventArgs>,
        IEntityEventSubscriber<SystemFactionChangedEventArgs>
    {

        public PlayerAwareOfFactionsWithKnownLeaders(Game game)
            : base(game)
        {
            this.VisibilityDom.CharacterVisibilityEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.LegalLeaderChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.ActingLeaderChangedEvent.Subscribe(this);
            this.CoreDom.PlayerManagement.PlayerCharacterChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
        }

        public override void EnsureCorrect()
        {
            if (this.Game.PlayerCharacter != null)
            {
                // Distinct collapses several known leaders of one faction, such as a legal and an
                // acting leader, into a single faction.
                this.VisibilityDom.EnsureAwarenessOf(this.Game.PlayerCharacter.KnownCharacterList.Where(c => c.IsLeader()).Select(c => c.GetFaction()).Distinct());
            }
        }

        public void HandleEvent(Entity entity, CharacterVisibilityEventArgs eventArgs)
        {
            // Only the player's own awareness counts; another character learning of a leader
            // changes nothing here.
            if (eventArgs.Character.IsPlayerCharacter() && eventArgs.TargetCharacter.IsLeader())
            {
                this.VisibilityDom.EnsureAwarenessOf(eventArgs.TargetCharacter.GetFaction());
            }
        }

        public void HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs)
        {
            // The new leader is checked with the player's IsAwareOf, so a newly appointed leader
            // the player does not know adds nothing.
            if (eventArgs.NewLegalLeader != null && this.Game.PlayerCharacter != null && this.Game.PlayerCharacter.IsAwareOf(eventArgs.NewLegalLeader))
            {
                this.VisibilityDom.EnsureAwarenessOf(eventArgs.Faction);
            }
        }

        public void HandleEvent(Entity entity, ActingLeaderChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingLeader != null && this.Game.PlayerCharacter != null && this.Game.PlayerCharacter.IsAwareOf(eventArgs.NewActingLeader))
            {
                this.VisibilityDom.EnsureAwarenessOf(eventArgs.Faction);
            }
        }

        public void HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs)
        {
            EnsureCorrect();
        }

        public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
        {
            // The system's new owner is checked with IsVisible on its leaders rather than the
            // player's IsAwareOf. The legal leader is tried first, and the acting leader only when
            // the legal one is absent or not visible. A null NewFaction is ignored.
            if (eventArgs.NewFaction != null && this.Game.PlayerCharacter != null)
            {
                Character legalLeader = eventArgs.NewFaction.GetLegalLeader();
                if (legalLeader != null && legalLeader.IsVisible())
                {
                    this.VisibilityDom.EnsureAwarenessOf(eventArgs.NewFaction);
                }
                else
                {
                    Character actingLeader = eventArgs.NewFaction.GetActingLeader();
                    if (actingLeader != null && actingLeader.IsVisible())
                    {
                        this.VisibilityDom.EnsureAwarenessOf(eventArgs.NewFaction);
                    }
                }
            }
        }
    }
}
