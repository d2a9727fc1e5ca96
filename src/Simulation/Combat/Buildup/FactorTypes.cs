/*
 * Ready-made DecisionLogicFactor types. Each computes its Value once in Get, from the
 * relationship, kinship, hierarchy or politics domain, and picks the text key that describes it.
 * Most multiply a domain score by scalar and add bias, and the float overload then rounds the
 * result to an int.
 */
using Telmetra.StarDynasties.Engine.Memory;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Relationships;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup {
    internal class OpinionOfDecisionFactor : DecisionLogicFactor {
        public static OpinionOfDecisionFactor Get(Game game, Character character, Character targetCharacter, float scalar = 10f, float bias = 0) {
            OpinionOfDecisionFactor ood = Get(() => new OpinionOfDecisionFactor());
            // Example: an adjusted approval of 0.35 with the default scalar 10 and bias 0 gives
            // 3.5, which rounds to 4.
            ood.InitializeDecisionLogicFactor(game, (game.Domains.Get<RelationshipsDom>().GetAdjApprovalTowards(character, targetCharacter) * scalar) + bias, "DecisionLogicFactor.Approval", targetCharacter);
            return ood;
        }
    }

    internal class KinshipToDecisionFactor : DecisionLogicFactor {
        public static KinshipToDecisionFactor Get(Game game, Character character, Character targetCharacter, float scalar = 5f, float bias = 0) {
            KinshipToDecisionFactor ktdf = Get(() => new KinshipToDecisionFactor());
            // Same shape as the approval factor but with a default scalar of 5; both characters
            // are passed to the text.
            ktdf.InitializeDecisionLogicFactor(game, (game.Domains.Get<KinshipDom>().CalculateAdjKinshipFactor(character, targetCharacter, false) * scalar) + bias, "DecisionLogicFactor.Kinship", character, targetCharacter);
            return ktdf;
        }
    }

    internal class IsMasterDecisionFactor : DecisionLogicFactor {
        public static IsMasterDecisionFactor Get(Game game, Character master, Character subject, float value = 5f) {
            IsMasterDecisionFactor imdf = Get(() => new IsMasterDecisionFactor());
            // When the master check fails the value becomes 0, so the factor adds nothing to the
            // sum and is left out of DecisionLogic's listings.
            if(!master.Game.Domains.Get<CoreDom>().Traversal.IsMaster(master, subject)) {
                value = 0;
            }
            imdf.InitializeDecisionLogicFactor(game, value, "DecisionLogicFactor.IsMaster", master);
            return imdf;
        }
    }

    internal class PoliticalComfortDecisionFactor : DecisionLogicFactor {
        public static PoliticalComfortDecisionFactor Get(Game game, Character character, IList<MoralActOutcome> outcomeList, string fromWhat, float scalar = 1f, float bias = 0) {
            PoliticalComfortDecisionFactor fact = Get(() => new PoliticalComfortDecisionFactor());
            // The median approval is remapped and clamped with LinearMapClamp, then multiplied by
            // AdjMoralStrength's adjustment for the moral strength of outcomeList.
            float val = game.Domains.Get<PoliticsDom>().PoliticalBase.GetMedianApproval(character, null);
            val = val.LinearMapClamp(-0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f);            
            float weakness = MoralStrength.GetValue(outcomeList);
            val *= AdjMoralStrength.AdjustOpinion(character, weakness);
            float newValue = ( (val * scalar) + bias);

            // The key is chosen by the sign of val before scalar and bias are applied.
            fact.InitializeDecisionLogicFactor(game, newValue, val > 0f ? "DecisionLogicFactor.PoliticalComfort.Positive" : "DecisionLogicFactor.PoliticalComfort.Negative", fromWhat);
            return fact;
        }
    }


}
