/*
 * Defines the exile punishment as a player action against one target character, with its menu
 * placement and action-point cost. Validity, moral acts and the exile itself are each delegated to
 * the ExileCharacter part of the game's PunishmentDom. The menu path and category match the
 * execute and torture actions, so the three appear side by side.
 */
namespace Telmetra.StarDynasties.Engine.Punishment.Actions
{
    using System.Collections.Generic;

    using Telmetra.StarDynasties.Engine.Actions;
    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.Simulation.Kinship;
    using Telmetra.StarDynasties.Engine.Simulation.Morality;
    using Telmetra.StarDynasties.Engine.Simulation.Punishment;
    using Telmetra.StarDynasties.Engine.Text;
    using Telmetra.StarDynasties.Engine.RevisedTutorial;

	internal class ExileCharacterAction : CharacterActionOnTargetCharacter
    {
        #region Constructors

		public ExileCharacterAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter)
		{
            // Uses the same punishment tutorial lock as the other two punishment actions.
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
                // Must differ from the other actions' names built by the same factory, which is
                // why it carries the Punishment prefix and class name.
                return "Punishment.ExileCharacterAction";
            }
        }

        /// <summary>
        /// Shares the small action-point cost with torture, and is cheaper than execute. It is
        /// static so the cost can be read without an instance.
        /// </summary>
        public static readonly Cost FixedCost = Cost.AP_Small;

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
            return new[] { "Justice and Direct Punishment", "Punish on " + Actor.GetHomeSystem().GetName(/*theSystem*/ true) };
        }

        public override string GetCategory(Entity context)
        {
            if (context is Character)
            {
                return "Subject";
            }

            return base.GetCategory(context);
        }
        
        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            // Whether the action is offered, and the reason it is not, come entirely from the
            // domain check; invalidReason is passed on unchanged.
            return this.Game.Domains.Get<PunishmentDom>().ExileCharacter.CanExileCharacter(this.Actor, this.TargetCharacter, invalidReason);
        }
        public override IEnumerable<MoralAct> GetMoralActs()
        {
            return Game.Domains.Get<PunishmentDom>().ExileCharacter.ExileCharacterCrime.GetMoralActs(this.Actor, this.TargetCharacter, /*record*/ null);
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
            Game.Domains.Get<PunishmentDom>().ExileCharacter.Do(this.Actor, this.TargetCharacter);
        }
        #endregion

        #endregion
	}
}
