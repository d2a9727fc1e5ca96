/*
 * Defines the torture punishment as a player action against one target character, with its menu
 * placement and action-point cost. Validity, moral acts and the torture itself are each delegated
 * to the TortureCharacter part of the game's PunishmentDom. The menu path and Subject category
 * match the execute and exile actions.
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

    internal class TortureAction : CharacterActionOnTargetCharacter
    {
        #region Constructors

        public TortureAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter)
        {
            // Uses the same punishment tutorial lock as execute and exile.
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
                return "Punishment.TortureAction";
            }
        }

        /// <summary>
        /// Small action-point cost, the same as exile. It is static so the cost can be read without
        /// building an action.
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
            // Menu path under the shared justice heading. The second level is rebuilt from the
            // actor's home system on each call.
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
            // Offering the action, and any reason for refusing it, are left to the domain check;
            // invalidReason is passed on unchanged.
            return this.Game.Domains.Get<PunishmentDom>().TortureCharacter.CanTorture(this.Actor, this.TargetCharacter, invalidReason);
        }
        public override IEnumerable<MoralAct> GetMoralActs()
        {
            // Passes null for the record argument, as the exile action does.
            return this.Game.Domains.Get<PunishmentDom>().TortureCharacter.TortureCrime.GetMoralActs(this.Actor, this.TargetCharacter, /*record*/ null);
        }
        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
#pragma warning disable 0618
            // Warning 0618, for use of an obsolete member, is disabled only around this list.
            return new List<SuggestedInfo> {
                new SuggestedInfo<JusticePanel, FamilyPanel>(this.TargetCharacter)
            };
#pragma warning restore 0618
        }

        #region ICharacterAction Members

        public override void Do()
        {
            // Calls the domain with freeAction set to true, while this action still declares its
            // own small cost through Cost.
            Game.Domains.Get<PunishmentDom>().TortureCharacter.Do(this.Actor, this.TargetCharacter, /*freeAction*/ true);
        }
        #endregion

        #endregion
    }
}
