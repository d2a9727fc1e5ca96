namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.AI
{

    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Text;

    /// <summary>
    /// This is just the mutual approvals summed, this is used in a number of places in the relationships AI,
    /// probably a reasonably convenient little hack
    /// </summary>
    internal class SumMutualApprovals : CalculationNode
    {
        private readonly string CharMKey;
        private readonly string OtherCharMKey;
        private RelationshipsDom RelationshipsDom;

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public SumMutualApprovals(Game game, string charMKey, string otherCharMKey) :
            base()
        {
            CharMKey = charMKey;
            OtherCharMKey = otherCharMKey;

            RelationshipsDom = game.Domains.Get<RelationshipsDom>();
        }

        /// <summary>
        /// This is used to assign a name for the node
        /// </summary>
        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
        {
            return LazyText.Get("Sum Mutual Approvals ", context.GetCharacter(CharMKey),
                " <-> ", context.GetCharacter(OtherCharMKey));
        }

        /// <summary>
        /// This is our gets for the script for this node
        /// </summary>
        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context)
        {
            Character character = context.GetCharacter(CharMKey);
            Character otherCharacter = context.GetCharacter(OtherCharMKey);

            // Either character missing gives 0.
            if (character == null || otherCharacter == null)
                return 0f;

            // Raw, unscaled domain sum; the adjusted node wraps this one as a child.
            return RelationshipsDom.SumMutualApprovals(character, otherCharacter);
        }
    }

}
