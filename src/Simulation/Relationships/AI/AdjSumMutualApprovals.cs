namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.AI
{

    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Text;

    /// <summary>
    /// Same as the other node, but with an adjustment for traits
    /// </summary>
    internal class AdjSumMutualApprovals : CalculationNode
    {
        private readonly string CharMKey;
        private readonly string OtherCharMKey;
        private RelationshipsDom RelationshipsDom;

        public AdjSumMutualApprovals(Game game, string charMKey, string otherCharMKey) :
            base()
        {
            CharMKey = charMKey;
            OtherCharMKey = otherCharMKey;

            RelationshipsDom = game.Domains.Get<RelationshipsDom>();

            // The unadjusted sum is added as a child node so both values sit in the tree.
            AddChildNode(new SumMutualApprovals(game, CharMKey, OtherCharMKey));
        }

        /// <summary>
        /// This is used to assign a name for the node
        /// </summary>
        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
        {
            return LazyText.Get("Sum Mutual Approvals ", context.GetCharacter(CharMKey),
                " <-> ", context.GetCharacter(OtherCharMKey), " (adjusted for traits)");
        }

        /// <summary>
        /// This is our gets for the script for this node
        /// </summary>
        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context)
        {
            Character character = context.GetCharacter(CharMKey);
            Character otherCharacter = context.GetCharacter(OtherCharMKey);

            // Either character missing gives 0 instead of calling the domain.
            if (character == null || otherCharacter == null)
                return 0f;

            // Raw domain value, unscaled; the story-editor property multiplies the same call by
            // 100.
            return RelationshipsDom.AdjSumMutualApprovals(character, otherCharacter);
        }
    }

}
