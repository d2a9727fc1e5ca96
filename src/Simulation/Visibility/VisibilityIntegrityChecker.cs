/*
 * Checks, during exhaustive integrity checks only, that re-running each visibility rule's
 * EnsureCorrect grants no new awareness. IntegrityCheck subscribes this object to the character,
 * system and faction visibility events, then runs every rule with CurrentRule and CurrentReport
 * set. Any event raised while a rule runs reaches the matching HandleEvent, which records a report
 * failure naming that rule. After the loop the report reference is cleared and all three
 * subscriptions are removed.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility
{
    internal class VisibilityIntegrityChecker : IIntegrityChecker, IEntityEventSubscriber<CharacterVisibilityEventArgs>, IEntityEventSubscriber<PlayerVisibilityOfSystemEventArgs>, IEntityEventSubscriber<PlayerVisibilityOfFactionEventArgs>
    {

        /// <summary>
        /// A cached reference to the Game's instance.
        /// </summary>
        private readonly Game Game;

        /// <summary>
        /// A cached reference to the VisibilityDom's instance.
        /// </summary>
        private readonly VisibilityDom VisibilityDom;
 
        /// <summary>
        /// Set only while IntegrityCheck runs; the handlers read both fields to know which report
        /// to write to and which rule to name.
        /// </summary>
        private IntegrityReport CurrentReport;
        private VisibilityRule CurrentRule;
        
        public bool IsEnabled { get { return true; } }

        public VisibilityIntegrityChecker(Game game)
        {
            Game = game;
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
        }

        public void IntegrityCheck(IntegrityReport report)
        {
            // Lower levels return before subscribing, so no events are observed and nothing is
            // reported.
            if (report.IntegrityLevel != Engine.Diagnostics.IntegrityLevel.Exhaustive)
            {
                return;
            }

            // The report is assigned before subscribing, because any handler that fires
            // dereferences it.
            CurrentReport = report;
            VisibilityDom.CharacterVisibilityEvent.Subscribe(this);
            VisibilityDom.PlayerVisibilityOfSystemEvent.Subscribe(this);
            VisibilityDom.PlayerVisibilityOfFactionEvent.Subscribe(this);

            foreach (VisibilityRule rule in VisibilityDom.VisibilityRules)
            {
                // The rule is assigned before EnsureCorrect runs, so failures raised during that
                // call are attributed to this rule.
                CurrentRule = rule;
                CurrentRule.EnsureCorrect();
            }

            CurrentReport = null;
            VisibilityDom.CharacterVisibilityEvent.Unsubscribe(this);
            VisibilityDom.PlayerVisibilityOfSystemEvent.Unsubscribe(this);
            VisibilityDom.PlayerVisibilityOfFactionEvent.Unsubscribe(this);
        }

        public void HandleEvent(Entity entity, CharacterVisibilityEventArgs eventArgs)
        {
            // Records the rule's type name and both characters, each with its faction and league.
            CurrentReport.AddFailure("Verifying Visibility Rule \"" + CurrentRule.GetType().Name + $"\" created awareness of {eventArgs.TargetCharacter} ({eventArgs.TargetCharacter.GetFaction()}/{eventArgs.TargetCharacter.GetLeague()}) for {eventArgs.Character} ({eventArgs.Character.GetFaction()}/{eventArgs.Character.GetLeague()})");
        }

        public void HandleEvent(Entity entity, PlayerVisibilityOfSystemEventArgs eventArgs)
        {
            CurrentReport.AddFailure("Verifying Visibility Rule \"" + CurrentRule.GetType().Name + $"\" created awareness of {eventArgs.StarSystem} ({eventArgs.StarSystem.Faction}/{eventArgs.StarSystem.GetLeague()}) for player {Game.PlayerCharacter} ({Game.PlayerCharacter.GetFaction()}/{Game.PlayerCharacter.GetLeague()})");
        }

        public void HandleEvent(Entity entity, PlayerVisibilityOfFactionEventArgs eventArgs)
        {
            CurrentReport.AddFailure("Verifying Visibility Rule \"" + CurrentRule.GetType().Name + $"\" created awareness of {eventArgs.Faction}({eventArgs.Faction.League}) for player {Game.PlayerCharacter} ({Game.PlayerCharacter.GetFaction()}/{Game.PlayerCharacter.GetLeague()})");
        }
    }
}
