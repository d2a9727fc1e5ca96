using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    /// <summary>
    /// Scores how much an alliance with one character is worth. The value is the masked
    /// (character's own knowledge) estimate minus the true, prototypical estimate.
    /// </summary>
    internal class AllyValueUtilityFactor : UtilityFactor
    {
        private static ILog Log = LogManager.GetLogger(typeof(AllyValueUtilityFactor));

        private readonly RelationshipsDom RelationshipsDom;
        private readonly KinshipDom KinshipDom;
        private readonly MilitaryDom MilitaryDom;
        private readonly CoreDom CoreDom;
        private Character Ally;

        public AllyValueUtilityFactor(Game game) : base(game, null)
        {
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
            MilitaryDom = Game.Domains.Get<MilitaryDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
        }

        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            text.Append("Alliance with ", Ally);
        }

        public override float GetValue(Character character)
        {
            return GetValueMasked(character, Ally) - GetPrototypicalUtility(character, Ally);
        }

        /// <summary>
        /// This single instance holds one Ally at a time. Adding it again for another ally
        /// overwrites Ally for every list entry that shares the instance.
        /// </summary>
        public void AddTo(IList<IUtilityFactor> factorList, Character ally)
        {
            Ally = ally;
            factorList.Add(this);
        }

        public float GetValueMasked(Character character, Character allyCharacter)
        {
            //If the potential ally is not the head of their house, don't count them.
            var allyHouse = CoreDom.MaskedTraversal.GetHouse(allyCharacter);
            // Only the current head of a house that rules its own home system counts. Otherwise
            // the value is 0.
            if (CoreDom.MaskedTraversal.GetCurrentHead(allyHouse) != allyCharacter)
            {
                return 0f;
            }

            //If they are not ruling the house domain, don't count them.
            var allyHomeSystem = CoreDom.MaskedTraversal.GetHomeSystem(allyHouse);
            if (CoreDom.MaskedTraversal.GetRulingHouse(allyHomeSystem) != allyHouse)
            {
                return 0f;
            }

            //If they are direct or indirect master, don't count them.
            if (CoreDom.MaskedTraversal.IsDirectOrIndirectMaster(character, allyCharacter))
            {
                return 0f;
            }

            //The potential ally must like the asker and be related to them.
            //I don't know where the 1.85f came from, but I just tuned it so AIs would ask for alliances in their initial greeting at a decent clip.
            float approval = RelationshipsDom.GetApprovalTowards(allyCharacter, character);
            float kinshipRelationship = KinshipDom.CalculateKinshipFactorMasked(allyCharacter, character);
            // Approval and kinship are summed, so a negative sum removes any alliance value. For
            // example, approval 0.5 and kinship 0.35 give a factor of 0.85 / 1.85, about 0.46.
            float kinshipFactor = (approval + kinshipRelationship) / 1.85f;
            if (kinshipFactor <= 0)
                return 0f;

            float allyStrength = MilitaryDom.Utility.GetAllyStrengthMasked(allyHouse) * kinshipFactor;
            return allyStrength;
        }

        public float GetPrototypicalUtility(Character character, Character allyCharacter)
        {
            // Uses the same rules as the masked version, but checks against true state through
            // Traversal instead of MaskedTraversal.
            if (!(allyCharacter.IsRuler() && allyCharacter.IsCurrent() && !CoreDom.Traversal.IsDirectOrIndirectMaster(character, allyCharacter)))
            {
                return 0f;
            }
            float approval = RelationshipsDom.GetApprovalTowards(allyCharacter, character);
            float kinshipRelationship = KinshipDom.CalculateKinshipFactor(allyCharacter, character);
            float kinshipFactor = (approval + kinshipRelationship) / 1.85f;
            if (kinshipFactor <= 0)
                return 0f;

            float allyStrength = MilitaryDom.Utility.GetAllyStrength(allyCharacter.House) * kinshipFactor;
            return allyStrength;
        }
    }
}
