/*
 * Records social status events, feeds them into the opinion system, and sums a character's status
 * from those opinions. Awake must run first, because it looks up the opinion domain, registers the
 * Respect and Disrespect text tags, and creates the shared utility factor. AddEvent attaches an
 * event to its update, adds an opinion sourced from it, and may raise a change record. GetStatus
 * later reads back every opinion whose source is a status event.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Text;
 
namespace Telmetra.StarDynasties.Engine.Simulation.SocialStatus
{
    internal class SocialStatusDom : Domain
    {
        /// <summary>
        /// Used by SocialStatusEvent.InitialIntensity: a strength of -3 becomes an initial
        /// intensity of -0.09.
        /// </summary>
        public const float StatusStrengthToOpinionMultiplier = 0.03f;

        public static readonly SimpleImageRef
            StatusEventPositiveIcon = new SimpleImageRef("respect", UI.ColorLibrary.Positive);
        public static readonly SimpleImageRef 
            StatusEventNegativeIcon = new SimpleImageRef("disrespect", UI.ColorLibrary.Negative);

        public static readonly SimpleTextElement StatusEventPositiveElement = new SimpleTextElement("Respect",
            StatusEventPositiveIcon);

        public static readonly SimpleTextElement StatusEventNegativeElement = new SimpleTextElement("Disrespect",
            StatusEventNegativeIcon);

        /// <summary>
        /// Wraps each icon element in a 150% size tag so it shows larger when embedded in parsed
        /// text.
        /// </summary>
        public static readonly LazyText
            EmbeddedRespectIcon = LazyText.Get("<size=150%>", StatusEventPositiveElement, "</size>"),
            EmbeddedDisrespectIcon = LazyText.Get("<size=150%>", StatusEventNegativeElement, "</size>");

        private OpinionDom OpinionDom;

        public SocialStatus.Negotiation.SocialStatusUtilityFactor SocialStatusUtilityFactor { get; private set; }

        public override void Awake()
        {
            OpinionDom = Game.Domains.Get<OpinionDom>();

            // Lets parsed text use the Respect and Disrespect tags, which resolve to the enlarged
            // icons above.
            Game.ParsingManager.AddDelegate("Respect", () => EmbeddedRespectIcon);
            Game.ParsingManager.AddDelegate("Disrespect", () => EmbeddedDisrespectIcon);

            // One instance is shared by all callers, and each AddTo call on it reconfigures it.
            this.SocialStatusUtilityFactor = new SocialStatus.Negotiation.SocialStatusUtilityFactor(Game);
        }

        public void AddEvent(SocialStatusEvent statusEvent)
        {
            statusEvent.Update.AddStatusEvent(statusEvent);

            OpinionDom.AddOpinion(statusEvent.Update, statusEvent.Character, statusEvent);

            if (statusEvent.Update != null)
            {
                bool IsCharacterRelated = false;
                for (int i = 0; i < statusEvent.Update.RelatedCharacterByMinImportanceList.Count; i++)
				{
                    if (statusEvent.Update.RelatedCharacterByMinImportanceList[i].Character == statusEvent.Character)
                    {
                        IsCharacterRelated = true;
                        break;
                    }
				}

                // The change record is raised only when the event's character is not already among
                // the update's related characters.
                if (IsCharacterRelated == false)
                {
                    Game.Events.AddChangeRecord("SocialStatus.EventRecord", statusEvent);
                }
            }
        }

        /// <summary>
        /// Both overloads fetch a pooled event; the overload without a strength uses the default
        /// strength configured for the name.
        /// </summary>
        public void AddEvent(string name, EventUpdate update, Character character, int strength)
        {
            AddEvent(SocialStatusEvent.Get(Game, name, update, character, strength));
        }

        public void AddEvent(string name, EventUpdate update, Character character)
        {
            AddEvent(SocialStatusEvent.Get(Game, name, update, character));
        }

        /// <summary>
        /// Returns 0 when the character has no opinion component. Otherwise it sums the current
        /// intensity of each opinion whose source is a SocialStatusEvent, so positive and negative
        /// events offset each other.
        /// </summary>
        public float GetStatus(Character character)
        {
            var characterOpinion = character.Get<CharacterOpinion>();
            if (characterOpinion == null)
                return 0f;

            float strength = 0f;

            var opinionList = characterOpinion.OpinionList;
            for (int i = 0; i < opinionList.Count; i++)
            {
                if (opinionList[i].Source is SocialStatusEvent)
                {
                    strength += OpinionDom.CalculateCurrentIntensity(opinionList[i]);
                }
            }

            return strength;
        }
    }
}
