namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.Creator
{
    /// <summary>
    /// What does the other character think of the primary character?
    /// </summary>
    internal class OpinionFromProperty : OpinionOfProperty
    {
        public OpinionFromProperty()
            : base("Opinon From Other Character", "What does the other character think of the primary character?") { }

        protected override float GetValue(Character character, Character otherCharacter)
        {
            // We override this method to flip it the other way
            return RelationshipsDom.GetApprovalTowards(otherCharacter, character) * 100;
        }
    }

}
