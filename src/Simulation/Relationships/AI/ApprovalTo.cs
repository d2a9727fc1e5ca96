/*
 * Reads the plain, trait-free approval of one character towards another for a calculation tree.
 * Both characters are taken from the evaluation context by key, and the value comes from
 * RelationshipsDom.GetApprovalTowards. AdjApprovalTo attaches this node as its child for the same
 * pair.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.AI
{
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Text;
    using Utility;

    /// <summary>
    /// The approval of one character to another is our basic node
    /// </summary>
    internal class ApprovalTo : CalculationNode
    {
        private readonly string CharMKey;
        private readonly string TargetCharMKey;
        private readonly RelationshipsDom Relationships;

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ApprovalTo(Game game, string charMKey, string targetCharMKey) :
            base()
        {
            Relationships = game.Domains.Get<RelationshipsDom>();
            CharMKey = charMKey;
            TargetCharMKey = targetCharMKey;
        }

        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
        {
            return LazyText.Get("Approval ", context.GetCharacter(CharMKey),
                " -> ", context.GetCharacter(TargetCharMKey));
        }

        /// <summary>
        /// This is our gets for the script for this node
        /// </summary>
        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context)
        {
            Character character = context.GetCharacter(CharMKey);
            Character targetCharacter = context.GetCharacter(TargetCharMKey);
            float retVal = 0f;

            // A missing target gives 0 directly; a missing source leaves the initial 0 untouched
            // through the inner check, so only a complete pair reaches RelationshipsDom.
            if (targetCharacter == null)
            {
                retVal = 0f;
            }
            else
            {
                if (character != null)
                {
                    // No trait adjustment is applied here, unlike the GetAdjApprovalTowards call
                    // in AdjApprovalTo.
                    retVal = Relationships.GetApprovalTowards(character, targetCharacter);
                }
            }

            return retVal;
        }
    }

}
