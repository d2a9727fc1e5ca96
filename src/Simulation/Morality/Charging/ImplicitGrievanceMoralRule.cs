/*
 * Moral rule tied to a crime, used when someone delivers justice for an implication in that crime.
 * Its text parameters expose the crime and its actor. After the act, PostProcess records the
 * rule's strength in the target character's CharacterCharging, and GetUnpunishedImplicitCrime adds
 * it back in.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging {

    class ImplicitGrievanceMoralRule : MoralRule {

        [PersistableProperty]
        public SocialDebt Crime { get; private set; }

        #region Setup
        public ImplicitGrievanceMoralRule(Game game, SocialDebt crime, int strength)
            : base(game, "Charging.ImplicitGrievanceMoralRule", strength) {
            Crime = crime;
        }
        #endregion

        protected override void ExtendTextGenerationDictionary(Dictionary<string, object> parameterDictionary) {
            base.ExtendTextGenerationDictionary(parameterDictionary);
            parameterDictionary["Crime"] = Crime;
            parameterDictionary["Criminal"] = Crime.Actor;
        }

        public override void PostProcess() {
            // The record is keyed by the crime and the acting character, so repeated acts by the
            // same punisher accumulate.
            MoralActOutcome.TargetCharacter.Get<CharacterCharging>().PunishImplicitCrime(Crime, MoralActOutcome.Actor, Strength);
        }

        public override void AppendOutcomeText(LazyText text, TextContext context) {
            text.Append("delivering justice for their implication in ", Crime);
        }
    }

}
