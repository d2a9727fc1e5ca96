/*
 * Decision settings for a storylet: an actor link and a "Show Only To Actor" checkbox.
 * CreateDecision returns a Decision for the actor only when the owning Storylet is a decision and
 * the actor resolves; otherwise it returns null. ShowBeyondActor is the inverse of the checkbox.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Update
{
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;

    internal class StoryNodeDecisionConfig : StoryParentNode
    {
        public Character Actor
        {
            get
            {
                return ActorLink.Get();
            }
        }

        /// <summary>
        /// The checkbox defaults to checked, so this is false by default.
        /// </summary>
        public bool ShowBeyondActor { get { return ShowOnlyToActor.IsChecked == false; } }

        #region Child Nodes

        private DecisionActorLink ActorLink;
        private StoryBoolNode ShowOnlyToActor;

        #endregion Child Nodes

        public StoryNodeDecisionConfig()
            : base("Decision (if applicable)", "This section will come into play if you add one or more Decision Choice effects to the story")
        {
            Serialization.IdentifierName = "Decision";
            AddFixedChild(ActorLink = new DecisionActorLink());
            AddFixedChild(ShowOnlyToActor = new StoryBoolNode("Show Only To Actor",
                "If set, the update will only be shown to the player if they are the actor." + System.Environment.NewLine + System.Environment.NewLine +
                "Otherwise, the update will be visible to the player as well, but they will not make the decision.", true));
        }

        public Decision CreateDecision()
        {
            // Storylets that are not decisions get no Decision.
            if ((Story as Storylet).IsDecision == false)
            {
                return null;
            }

            Character actor = ActorLink.Get();
            // A decision storylet whose actor does not resolve at run time also gets null.
            if (actor == null)
            {
                return null;
            }

            return new Decision(actor, null);
        }

        internal class DecisionActorLink : Link<Character>
        {
            /// <summary>
            /// The actor link is required only for decision storylets: it is valid if a variable is
            /// linked or the storylet is not a decision.
            /// </summary>
            public override bool IsValid => base.IsValid && (Variable != null || !(Story as Storylet).IsDecision);

            public DecisionActorLink()
                : base("Actor", "This is the character that will be making the decision, if this story is a decision", true)
            {
                Serialization.IdentifierName = "Actor";
            }
        }
    }
}
