/*
 * An action in which the actor personally tries to murder the target character. Validity comes
 * from MurderDom.CanMurder, and the percentages in its text come from
 * MurderDom.GetMurderAttemptProbabilities. Performing the action creates a MurderAttempt and
 * triggers it. The AI's personal-murder subtree creates this action for colocated targets.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.MurderSys
{
    class MurderAction : CharacterActionOnTargetCharacter
    {
        public MurderAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter)
        {
        }

        public override string Name
        {
            get { return "Murder.MurderAction"; }
        }

        public override Cost Cost
        {
            // A fixed medium action-point cost, unlike the ask action, which takes its cost from
            // the domain event.
            get { return Cost.AP_Medium; }
        }

        public override bool IsDangerous
        {
            get { return true; }
        }

        public override string[] GetHierarchy()
        {
            return new[]{"Intrigue", "Assassination"};
        }

        public override string GetCategory(Entity context)
        {
            // When shown against a character context, the action is grouped under Subject; any
            // other context uses the base category.
            if (context is Character) {
                return "Subject";
            }
            return base.GetCategory(context);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            var parameterDictionary = base.GetTextParameterDictionary();
            float successProb, attemptNotDiscoveredProb, notIdentifiedProb;
            Game.Domains.Get<MurderDom>().GetMurderAttemptProbabilities(Actor, TargetCharacter, out successProb, out attemptNotDiscoveredProb, out notIdentifiedProb);
            // Probabilities become whole percentages by flooring, so 0.999 is shown as 99.
            parameterDictionary["SuccessProb"] = (int)System.Math.Floor(successProb * 100);
            parameterDictionary["AttemptDiscoveredProb"] = (int)System.Math.Floor((1-attemptNotDiscoveredProb) * 100);
            // Identification can only follow discovery, so the two chances multiply. With
            // attemptNotDiscovered 0.75 and notIdentified 0.5, discovered is 0.25 (shown as 25)
            // and identified is 0.25 × 0.5 = 0.125 (shown as 12).
            parameterDictionary["IdentifiedProb"] = (int)System.Math.Floor((1 - attemptNotDiscoveredProb) * (1 - notIdentifiedProb) * 100);
            return parameterDictionary;
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<MurderDom>().CanMurder(Actor, TargetCharacter, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            List<SuggestedInfo> infos = new List<SuggestedInfo>();
            infos.Add(new SuggestedInfo(TargetCharacter, typeof(JusticePanel)));
            infos.Add(new SuggestedInfo(Actor));
            return infos;
        }

        public override void Do()
        {
            MurderAttempt murderAttempt = new MurderAttempt(Game, Actor, TargetCharacter);
            murderAttempt.Trigger();
        }
    }
}
