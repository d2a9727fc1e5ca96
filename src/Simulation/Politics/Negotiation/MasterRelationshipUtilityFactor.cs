using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    /// <summary>
    /// Values the relationship with the character's master. Characters with no master score 0.
    /// </summary>
    internal class MasterRelationshipUtilityFactor : UtilityFactor
    {
        private static ILog Log = LogManager.GetLogger(typeof(MasterRelationshipUtilityFactor));
        private const float RelationshipWithMasterMultiplier = 100f;
        private Core.CoreDom CoreDom;
        private RelationshipsDom RelationshipsDom;
        private KinshipDom KinshipDom;
        private float Multiplier;

        public MasterRelationshipUtilityFactor(Game game) : base(game, "Relationship with Master")
        {
            CoreDom = Game.Domains.Get<Core.CoreDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

        public override float GetValue(Character character)
        {
            return (GetUtilityFromMasked(character) - GetPrototypicalUtility(character)) * Multiplier;
        }

        public void AddTo(IList<IUtilityFactor> factorList, float multiplier = 1f)
        {
            Multiplier = multiplier;
            factorList.Add(this);
        }

        public float GetUtilityFromMasked(Character character)
        {
            float value = 0f;

            var master = CoreDom.MaskedTraversal.GetMaster(character);
            //If they have a master, value is positive.
            if (master != null)
            {
                //Having relations with your master is way less important than having relations with everybody else (who's approvals are often negative),
                //which makes getting star systems easier.
                value = (RelationshipsDom.SumMutualApprovalsDirty(master, character) * 0.5f +
                         KinshipDom.CalculateKinshipFactorMasked(master, character) - 1) *
                        RelationshipWithMasterMultiplier;
            }

            return value;
        }

        public float GetPrototypicalUtility(Character character)
        {
            float value = 0f;

            // Uses the true master, which may differ from the masked one. The difference then
            // shows up as utility.
            var master = CoreDom.Traversal.GetMaster(character);
            //If they have a master, value is positive.
            if (master != null)
            {
                //Having relations with your master is way less important than having relations with everybody else (who's approvals are often negative),
                //which makes getting star systems easier.
                value = (RelationshipsDom.SumMutualApprovalsDirty(master, character) * 0.5f +
                         KinshipDom.CalculateKinshipFactor(master, character) - 1) * RelationshipWithMasterMultiplier;
            }

            return value;
        }
    }
}
