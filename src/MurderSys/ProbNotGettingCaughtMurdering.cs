/*
 * A calculation-tree node that estimates, from MurderDom's attempt probabilities, the chance that
 * a murder attempt leaves the attacker uncaught. The attacker is the character under one context
 * key and the victim is the character under another. The keys are fixed at construction and read
 * from the context on every evaluation.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Character = Telmetra.StarDynasties.Engine.Character;

namespace Telmetra.StarDynasties.Engine.MurderSys
{
    internal class ProbNotGettingCaughtMurdering : CalculationNode
    {
        private readonly string CharKey;
        private readonly string TargetCharKey;
        private SecurityDom Security;
        private MurderDom MurderDom;

        /// <summary>
        /// The two keys are embedded in the node's description text.
        /// </summary>
        public ProbNotGettingCaughtMurdering(Game game, string charKey, string targetCharKey) : base("Guesstimate chance of " + charKey + " not getting caught trying to murder " + targetCharKey)
        {
            Security = game.Domains.Get<SecurityDom>();
            MurderDom = game.Domains.Get<MurderDom>();
            CharKey = charKey;
            TargetCharKey = targetCharKey;
        }
        public override float GetValue(Dictionary<string, object> context)
        {
            Character character = context.GetCharacter(CharKey);
            Character targetCharacter = context.GetCharacter(TargetCharKey);
            float successProb, attemptNotDiscoveredProb, notIdentifiedProb;
            MurderDom.GetMurderAttemptProbabilities(character, targetCharacter, out successProb, out attemptNotDiscoveredProb, out notIdentifiedProb);
            // The attacker stays uncaught either when the attempt is not discovered, or when it is
            // discovered but the attacker is not identified. For example, 0.75 and 0.5 give 0.75 +
            // 0.25 × 0.5 = 0.875.
            return attemptNotDiscoveredProb + (1 - attemptNotDiscoveredProb) * notIdentifiedProb;
        }
    }
}
