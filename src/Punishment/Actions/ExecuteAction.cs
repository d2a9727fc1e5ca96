/*
 * Defines the execute punishment as a player action against one target character, with its menu
 * placement and action-point cost. Validity, moral acts and the execution itself are each
 * delegated to the ExecuteCharacter part of the game's PunishmentDom, with the actor and target
 * passed through unchanged.
 */
namespace Telmetra.StarDynasties.Engine.Punishment.Actions
{
    using System.Collections.Generic;

    using Telmetra.StarDynasties.Engine.Actions;
    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.Simulation.Kinship;
    using Telmetra.StarDynasties.Engine.Simulation.Morality;
    using Telmetra.StarDynasties.Engine.Simulation.Punishment;
    using Telmetra.StarDynasties.Engine.Simulation.Punishment.Actions;
    using Telmetra.StarDynasties.Engine.Text;
    using Telmetra.StarDynasties.Engine.RevisedTutorial;

    internal class ExecuteAction : CharacterActionOnTargetCharacter
    {
        #region Constructors

        public ExecuteAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter)
        {
            // Sets the same tutorial lock as the exile and torture actions, so all three are
            // grouped under punishments.
            this.TutorialLock = TutorialLock.Punishments;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the action - must be unique within a player action factory.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Punishment.ExecuteAction";
            }
        }

        /// <summary>
        /// Static so the cost can be read without building an action; the Cost property only
        /// returns it. Execute uses the medium action-point cost, while exile and torture use the
        /// small one.
        /// </summary>
        public static readonly Cost FixedCost = Cost.AP_Medium;

        public override Cost Cost
        {
            get
            {
                return FixedCost;
            }
        }

        public override string HelpTopic
        {
            get
            {
                return "punishment";
            }
        }

        #endregion

        #region Methods

        public override string[] GetHierarchy()
        {
            // Two-level menu path. The second level is rebuilt from the actor's current home
            // system on every call, reading Punish on followed by whatever GetName(true) returns.
            return new[] { "Justice and Direct Punishment", "Punish on " + Actor.GetHomeSystem().GetName(/*theSystem*/ true) };
        }

        public override string GetCategory(Entity context)
        {
            // A character context puts the action under Subject; any other context keeps the base
            // category.
            if (context is Character)
            {
                return "Subject";
            }

            return base.GetCategory(context);
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return this.Game.Domains.Get<PunishmentDom>().ExecuteCharacter.CanExecute(this.Actor, this.TargetCharacter, invalidReason);
        }
        public override IEnumerable<MoralAct> GetMoralActs()
        {
            return this.Game.Domains.Get<PunishmentDom>().ExecuteCharacter.ExecutedCrime.GetMoralActs(this.Actor, this.TargetCharacter, false);
        }
        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
#pragma warning disable 0618
            return new List<SuggestedInfo> {
                new SuggestedInfo<JusticePanel, FamilyPanel>(this.TargetCharacter)
            };
#pragma warning restore 0618
        }
        #region ICharacterAction Members

        public override void Do()
        {
            // The cast gives the null argument a type, so overload resolution picks the version
            // that takes an outcome sequence.
            Game.Domains.Get<PunishmentDom>().ExecuteCharacter.Do(this.Actor, this.TargetCharacter, /*moralActOutcomes*/ (IEnumerable<MoralActOutcome>)null);
        }
        #endregion

        #endregion
    }
}
