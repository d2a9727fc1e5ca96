/*
 * Exposes one character's approval of another as a numeric story property on a -100 to 100 scale,
 * fetching RelationshipsDom when references change. Its protected getter and name/help constructor
 * let OpinionFromProperty reuse this setup with the direction reversed.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.Creator
{
    using Telmetra.StarDynasties.Engine.Creator.Story.Property;

    /// <summary>
    /// What does the primary character think of the other character?
    /// </summary>
    internal class OpinionOfProperty : NumericPropertyOfRelationship<Character, Character>
    {
        protected RelationshipsDom RelationshipsDom { get; private set; }

        /// <summary>
        /// The parameterless form passes nulls, so the checks below fill in the default name and
        /// help text.
        /// </summary>
        public OpinionOfProperty() : this(null, null) { }
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public OpinionOfProperty(string name, string helpInfo)
            : base(name: name,
                helpInfo: helpInfo,
                minRange: -100f,
                maxRange: 100f,
                linkName: "Other") 
        {
            if (name == null)
                Name = "Opinion of Other Character";

            if(helpInfo == null)
                HelpInfo = "What does the primary character think of the other character?";
        }

        /// <summary>
        /// Until this runs with a Game, RelationshipsDom is null and GetValue cannot be used.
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

        protected override float GetValue(Character character, Character otherCharacter)
        {
            // Approval is scaled by 100, so 0.35 becomes 35.
            return RelationshipsDom.GetApprovalTowards(character, otherCharacter) * 100;
        }

        public override string GetDescriptionScript()
        {
            return "opinion of " + Link.GetDescriptionScript();
        }
    }

}
