/*
 * Describes the humiliation punishment as an action that one character takes against another. Its
 * validity check, its moral consequences and its effect all go through the same
 * PunishmentDom.TortureCharacter object, so the AI filter, the moral preview and the outcome use
 * shared rules. The remaining members supply the name, cost, help topic, menu placement and the
 * panels shown alongside the action.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Punishment;
namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Actions {
    class HumiliateAction : CharacterActionOnTargetCharacter {
        /// <summary>
        /// Static, so every instance shares the same small action-point cost, and the Cost property
        /// returns it.
        /// </summary>
        public static readonly Cost FixedCost = Cost.AP_Small;

        public HumiliateAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter) {
            TutorialLock = TutorialLock.Punishments;
        }

        public override string Name
        { get { return "Punishment.HumiliateAction"; } }

        public override Cost Cost
        { get {return FixedCost;} }

        public override string HelpTopic
        { get { return "punishment"; } }

        /// <summary>
        /// Returns two menu levels. The second is a format string whose "System" parameter is the
        /// name of the actor's home system.
        /// </summary>
        public override string[] GetHierarchy() {
            return new string[] {
                Parameters.GetString("Actions.Hierarchy.JusticePunishment"),
                Parameters.Format("Actions.Hierarcy.JusticePunishment.Punish", "System", Actor.GetHomeSystem().GetName())
            };
        }

        /// <summary>
        /// When the action is viewed from a character, it is listed under the subject category.
        /// Every other context falls back to the base category.
        /// </summary>
        public override string GetCategory(Telmetra.StarDynasties.Engine.DomainComponentModel.Entity context) {
            if (context is Character)
                return Parameters.GetString("Actions.Category.Subject");
            else
                return base.GetCategory(context);
        }

        /// <summary>
        /// Uses the same CanTorture check as the AI target filter, and passes invalidReason so that
        /// the check can fill in why the action is not allowed.
        /// </summary>
        public override VisibleValidity GetValidityExt(LazyText invalidReason) {
            return Game.Domains.Get<PunishmentDom>().TortureCharacter.CanTorture(Actor, TargetCharacter, invalidReason);
        }

        public override IEnumerable<MoralAct> GetMoralActs() {
            return Game.Domains.Get<PunishmentDom>().TortureCharacter.HumiliateCrime.GetMoralActs(Actor, TargetCharacter, null);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo() {
            return new List<SuggestedInfo>() { new SuggestedInfo<JusticePanel, FamilyPanel>(TargetCharacter) };
        }

        /// <summary>
        /// Carries out the humiliation on the target. The final true is the same flag that the
        /// story effect passes.
        /// </summary>
        public override void Do() {
            Game.Domains.Get<PunishmentDom>().TortureCharacter.DoHumiliate(Actor, TargetCharacter, true);
        }
    }
}
