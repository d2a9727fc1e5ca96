/*
 * Defines the action in which a master levies a large fine on a subject. Its validity check, moral
 * consequences and effect all come from PunishmentDom.LevyFine. The fine amount is taken from
 * LevyFine.LargeFine and passed to the text templates, so the displayed figure matches that value.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Punishment;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Punishment.Scripts;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Actions {
    class LevyLargeFineAction : CharacterActionOnTargetCharacter {
        public static readonly Cost FixedCost = Cost.AP_Small;

        /// <summary>
        /// The master becomes Actor and the subject becomes TargetCharacter, which are the roles
        /// every later check uses.
        /// </summary>
        public LevyLargeFineAction(Game game, Character currentMaster, Character currentSubject) : base(game, currentMaster, currentSubject) {
            TutorialLock = TutorialLock.Punishments;
        }

        public override string Name { get { return "Punishment.LevyLargeFineAction"; } }

        public override Cost Cost { get { return FixedCost; } }

        public override string HelpTopic { get { return "punishment"; } }

        /// <summary>
        /// Both menu levels are fixed strings. Unlike the humiliation action, no system name is
        /// formatted into them.
        /// </summary>
        public override string[] GetHierarchy() {
            return new string[] {
                Parameters.GetString("Actions.Hierarchy.JusticePunishment"),
                Parameters.GetString("Actions.Hierarcy.JusticePunishment.FineRuler")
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
        /// Adds "Amount" to the base parameters so that the action's text can show the large-fine
        /// money value.
        /// </summary>
        protected override Dictionary<string, object> GetTextParameterDictionary() {
            var ret = base.GetTextParameterDictionary();
            ret["Amount"] = LevyFine.LargeFine.Money;
            return ret;
        }

        /// <summary>
        /// The check comes from the general CanLevyFine rule and does not depend on the size of the
        /// fine.
        /// </summary>
        public override VisibleValidity GetValidityExt(LazyText invalidReason) {
            return Game.Domains.Get<PunishmentDom>().LevyFine.CanLevyFine(Actor, TargetCharacter, invalidReason);
        }

        /// <summary>
        /// The moral acts are taken from the crime defined specifically for the large fine.
        /// </summary>
        public override IEnumerable<MoralAct> GetMoralActs() {
            return Game.Domains.Get<PunishmentDom>().LevyFine.LevyLargeFineCrime.GetMoralActs(Actor, TargetCharacter, null);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo() {
            return new List<SuggestedInfo>() { new SuggestedInfo<JusticePanel>(TargetCharacter) };
        }

        public override void Do() {
            Game.Domains.Get<PunishmentDom>().LevyFine.DoLarge(Actor, TargetCharacter);
        }
    }
}
