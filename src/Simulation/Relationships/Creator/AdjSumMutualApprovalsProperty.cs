/*
 * Exposes the trait-adjusted sum of two characters' approvals of each other as a numeric story
 * property. RelationshipsDom is resolved whenever the property's references change, and the result
 * is scaled by 100.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.Creator
{
    using Telmetra.StarDynasties.Engine.Creator.Story.Property;

    /// <summary>
    /// This is the sum of each character's opinion towards the other, amplified or 
    /// dampened by their respective Loyal/Forgiving/Fickle/Vengeful traits
    /// </summary>
    internal class AdjSumMutualApprovalsProperty : NumericPropertyOfRelationship<Character, Character>
    {
        private static string _helpInfo = "This is the sum of each character's opinion towards the other, amplified or \r\n" 
            + "dampened by their respective Loyal/Forgiving/Fickle/Vengeful traits";

        private RelationshipsDom RelationshipsDom;

        public AdjSumMutualApprovalsProperty()
            : base(helpInfo: _helpInfo,
                minRange: -200f,
                maxRange: 200f)
        {
        }

        /// <summary>
        /// GetValue dereferences RelationshipsDom, so it depends on this having run with a non-null
        /// Game.
        /// </summary>
        protected override void OnRefsUpdated()
        {
            if (Game == null)
            {
                RelationshipsDom = null;
            }
            else
            {
                RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            }
        }

        protected override float GetValue(Character character, Character other)
        {
            // The factor of 100 puts the sum on the declared -200 to 200 scale; a sum of 0.5 reads
            // as 50.
            return RelationshipsDom.AdjSumMutualApprovals(character, other) * 100;
        }

        public override string GetDescriptionScript()
        {
            return "adjusted sum of mutual approvals with " + Link.GetDescriptionScript();
        }
    }
}
