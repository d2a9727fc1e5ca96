/*
 * Supplies a calculation tree with one character's trait-adjusted approval of another. Both
 * characters are looked up in the evaluation context under the keys given at construction, and the
 * value comes from RelationshipsDom.GetAdjApprovalTowards. The unadjusted ApprovalTo for the same
 * keys is attached as a child node.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.AI
{
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Traits;
    using Text;
    using Utility;

    /// <summary>
    /// This is the opinion of the character, adjusted negatively for unforgiving traits, and 
    /// adjusted positively (amplified) for loyal traits
    /// </summary>
    internal class AdjApprovalTo : CalculationNode
    {
        private const float TraitMultiplier = 1.25f;    // so it's 25% more powerful

        private readonly string CharMKey;
        private readonly string TargetCharMKey;
        private readonly RelationshipsDom RelationshipsDom;
        private readonly TraitDom TraitDom;

        public AdjApprovalTo(Game game, string charMKey, string targetCharMKey)
            :
            base()
        {
            CharMKey = charMKey;
            TargetCharMKey = targetCharMKey;

            RelationshipsDom = game.Domains.Get<RelationshipsDom>();
            TraitDom = game.Domains.Get<TraitDom>();

            AddChildNode(new ApprovalTo(game, charMKey, targetCharMKey));
        }

        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
        {
            // The label resolves the characters from the context at naming time, so it reflects
            // whoever the keys hold in the current evaluation.
            return LazyText.Get("Approval ", context.GetCharacter(CharMKey),
                " -> ", context.GetCharacter(TargetCharMKey), " (adjusted for Loyal/Fickle/Vengeful/Forgiving)");
        }

        /// <summary>
        /// This is our gets for the script for this node
        /// </summary>
        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context)
        {
            float retVal = 0f;
            Character character = context.GetCharacter(CharMKey);
            Character targetCharacter = context.GetCharacter(TargetCharMKey);

            // If either key resolves to no character the node reports 0, which callers cannot tell
            // apart from a real approval of 0.
            if (character != null && targetCharacter != null)
            {
                retVal = RelationshipsDom.GetAdjApprovalTowards(character, targetCharacter);
            }

            return retVal;
        }
    }
}
