/*
 * Wraps a Game and, at construction, looks up seven domains from its domain registry, keeping them
 * in fields for later use. It also defines two static lists of constant calculation nodes, each
 * holding a pair of weights. The registry lookups run once per instance, so every field keeps
 * whatever Game.Domains returned when the object was built.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;

namespace Telmetra.StarDynasties.Engine
{
    /// <summary>
    /// This class takes in major events, and issues them out to the Occupation system.
    /// </summary>
    internal class OccupationEvents
    {
        /// <summary>
        /// Kept only as the source for the domain lookups done in the constructor.
        /// </summary>
        private Game Game;

        /// <summary>
        /// These references are set once in the constructor and are not refreshed later, so a
        /// domain swapped in Game.Domains afterwards is not seen here.
        /// </summary>
        private DiplomacyDom Diplomacy;
        private RolesDom Roles;
        private EmotionDom Emotion;
        private MoralityDom Morality;
        private PersonalDom Personal;
        private TutorialDom TutorialDom;
        private SocialStatusDom SocialStatusDom;

        public OccupationEvents(Game game)
        {
            // Must be assigned before the lookups below, which all read Game.Domains.
            Game = game;

            Diplomacy = Game.Domains.Get<DiplomacyDom>();
            Roles = Game.Domains.Get<RolesDom>();
            Emotion = Game.Domains.Get<EmotionDom>();
            Morality = Game.Domains.Get<MoralityDom>();
            Personal = Game.Domains.Get<PersonalDom>();
            TutorialDom = Game.Domains.Get<TutorialDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
        }

        /// <summary>
        /// Take in input - the character, the score/modifier? then update the mood emotions.
        /// </summary>
        /// <param name="character"></param>
        /// <param name="blamedCharacter"></param>
        public void UpdateWorkSatisfactionEmotion(Character character, Character blamedCharacter, HouseRole? role)
        {
        }

        /// <summary>
        /// Two equal constant weights of 0.5 each, summing to 1.0, so neither entry is favoured.
        /// </summary>
        private static List<ICalculationNode> ChangeRoleAcceptRefuseDecisionWeights = new List<ICalculationNode>
        {
            new ConstantValue(0.5f),
            new ConstantValue(0.5f),
        };

        /// <summary>
        /// Constant weights 0.25 and 0.75, summing to 1.0, so the second entry carries three times
        /// the weight of the first.
        /// </summary>
        private static List<ICalculationNode> RequestPromotionToCouncilUnopposedDecisionWeights = new List<ICalculationNode>
        {
            new ConstantValue(0.25f),
            new ConstantValue(0.75f),
        };
    }
}
