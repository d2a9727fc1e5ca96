/*
 * Lets an actor fine a target character at a fixed small action-point cost, under the punishments
 * tutorial lock. Validity, moral consequences and execution all go to the punishment domain's
 * LevyFine part. The text parameter "Amount" comes from the scripted fine's money value. A justice
 * panel on the target is offered as suggested information.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Actions
{
    class LevyFineAction : CharacterActionOnTargetCharacter
    {
        public LevyFineAction(Game game, Character currentMaster, Character currentSubject) 
            : base(game, currentMaster, currentSubject)
        {
            TutorialLock = RevisedTutorial.TutorialLock.Punishments;
        }

        public override string Name
        {
            get { return "Punishment.LevyFineAction"; }
        }

        /// <summary>
        /// Static so the cost can be read without an instance. The Cost property returns this same
        /// value.
        /// </summary>
        public static readonly Cost FixedCost = Cost.AP_Small;

        public override Cost Cost
        {
            get { return FixedCost; }
        }

        public override string HelpTopic
        {
            get { return "punishment"; }
        }

        public override string[] GetHierarchy()
        {
            // Two-level placement: the category first, then the entry under it.
            return new[] { "Justice and Direct Punishment", "Fine Ruler" };
        }

        public override string GetCategory(Entity context)
        {
            // Any Character context is grouped as "Subject". Other contexts keep the base
            // category.
            if (context is Character) return "Subject";

            return base.GetCategory(context);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            var parameterDictionary = base.GetTextParameterDictionary();

            // Set after the base call, so it adds or replaces only "Amount" and keeps every other
            // base parameter.
            parameterDictionary["Amount"] = Scripts.LevyFine.Fine.Money;

            return parameterDictionary;
        }

        public override VisibleValidity GetValidityExt(Telmetra.StarDynasties.Engine.Text.LazyText invalidReason)
        {
            var punishmentDom = Game.Domains.Get<Engine.Punishment.PunishmentDom>();
            // The domain decides validity and may fill invalidReason with text explaining a
            // refusal.
            return punishmentDom.LevyFine.CanLevyFine(Actor, TargetCharacter, invalidReason);
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            var punishmentDom = Game.Domains.Get<Engine.Punishment.PunishmentDom>();
            // The moral acts come from the same LevyFineCrime that the AI's moral-strength term
            // reads.
            return punishmentDom.LevyFine.LevyFineCrime.GetMoralActs(Actor, TargetCharacter);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            return new List<SuggestedInfo> { new SuggestedInfo<JusticePanel>(TargetCharacter) };
        }

        public override void Do()
        {
            var punishmentDom = Game.Domains.Get<Engine.Punishment.PunishmentDom>();
            // The effect is carried out entirely by the domain for the same actor and target used
            // in the validity check.
            punishmentDom.LevyFine.Do(Actor, TargetCharacter);
        }
    }
}
