using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.Creator
{
    using Telmetra.StarDynasties.Engine.Creator.Story.Property;

    /// <summary>
    /// This is the contact of this character towards the target at the end of the last 
    /// tick, on a scale of 0-4 (Lowest = 0, Low = 1, Medium = 2, High = 3, Highest = 4)
    /// </summary>
    internal class ContactToInLastTick : NumericPropertyOfRelationship<Character, Character>
    {
        private const string _HelpInfo = "This is the contact of this character towards the target at the end of the last \r\n" 
            + "tick, on a scale of 0-4 (Lowest = 0, Low = 1, Medium = 2, High = 3, Highest = 4)";

        private static readonly ILog Log = LogManager.GetLogger(typeof(ContactToInLastTick));

        private RelationshipsDom RelationshipsDom;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ContactToInLastTick()
            : base(helpInfo: _HelpInfo,
                minRange: 0f,
                maxRange: 4f,
                linkName: "Target Character" 
                )
        {
        }

        protected override void OnRefsUpdated()
        {
            if (Game == null)
            {
                RelationshipsDom = null;
            }
            else
            {
                // The domain is cached when references change and left null when there is no game.
                RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            }
        }

        #region methods

        /// <summary>
        /// the value computed by this property
        /// </summary>
        protected override float GetValue(Character character, Character targetCharacter)
        {
            // A missing relationship reads as 0, the same as the Lowest contact level, so "no
            // relationship" and "lowest contact" can't be told apart.
            CharacterRelationship rel = character.GetRelationship(targetCharacter);
            if (rel == null)
            {
                return 0f;
            }
            else
                return (int)rel.ContactLevelLastTick;
        }

        public override string GetDescriptionScript()
        {
            return "contact level to " + this.Link.GetDescriptionScript();
        }

        #endregion
    }
}
