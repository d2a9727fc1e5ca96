/*
 * Represents one respect or disrespect event for a character, tied to the update in which it
 * happened, and serves as the source of an opinion. Instances come from a pool through the static
 * Get methods, which set the fields and then bind the game and opinion domain; OnRelease clears
 * those references when the object goes back to the pool. Strength sets the opinion's initial
 * intensity, and per-name parameters supply the default strength and the description text key.
 * SocialStatusEventView exposes the event's character, strength and description to the view layer.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.SocialStatus
{
    internal class SocialStatusEvent : DisposablePooledObject, IInitializable, IPersistable, IOpinionSource, ITextAppendable
    {
        private static ILog Log = LogManager.GetLogger(typeof(SocialStatusEvent));

        private Game Game;
        private OpinionDom OpinionDom;

        /// <summary>
        /// Persisted so that the default strength and description key, both built from the name,
        /// can still be looked up after loading.
        /// </summary>
        [PersistableField]
        private string Name;

        public static SocialStatusEvent Get(Game game, string name, EventUpdate update, Character character, int strength) =>
            DisposablePooledObject.Get<SocialStatusEvent>(() => new SocialStatusEvent(), 128).Initialize(game, name, update, character, strength);

        public static SocialStatusEvent Get(Game game, string name, EventUpdate update, Character character) =>
            DisposablePooledObject.Get<SocialStatusEvent>(() => new SocialStatusEvent(), 128).Initialize(game, name, update, character);

        [PersistableProperty]
        public EventUpdate Update { get; private set; }

        [PersistableProperty]
        public Character Character { get; private set; }

        [PersistableProperty]
        public int Strength { get; private set; }

        /// <summary>
        /// Every status event falls in the Respect category, whether its strength is positive or
        /// negative.
        /// </summary>
        public OpinionSys.OpinionCategory Category { get { return OpinionSys.OpinionCategory.Respect; } }

        /// <summary>
        /// Scales strength by the domain's factor: a strength of 2 gives 0.06.
        /// </summary>
        public float InitialIntensity { get { return Strength * SocialStatusDom.StatusStrengthToOpinionMultiplier; } }

        public IList<ModifierImpact> ModifierImpactList { get { return ExtraCollections.EmptyList<ModifierImpact>(); } }

        /// <summary>
        /// Treats the event as finished once its current intensity, computed by the opinion domain
        /// at the update's time, is within 0.005 of zero in either direction.
        /// </summary>
        public bool IsFinished { get { return System.Math.Abs(OpinionDom.CalculateCurrentIntensity(this, Update.TimeOccurred)) < 0.005f; } }

        protected SocialStatusEvent() { }

        protected SocialStatusEvent Initialize(Game game, string name, EventUpdate update, Character character, int strength)
        {
            Name = name;
            Update = update;
            Character = character;
            Strength = strength;
            Initialize(game);

            return this;
        }

        protected SocialStatusEvent Initialize(Game game, string name, EventUpdate update, Character character)
        {
            // Uses the configured default strength for the name, so a name N reads the parameter
            // N.DefaultStrength.
            return Initialize(game, name, update, character, GetDefaultStrength(name));
        }

        /// <summary>
        /// Game and OpinionDom are not persisted, so this binding must run before IsFinished or
        /// GetDescription is used; the other Initialize overloads call it.
        /// </summary>
        public void Initialize(Game game)
        {
            Game = game;
            OpinionDom = Game.Domains.Get<OpinionDom>();
        }

        /// <summary>
        /// Drops these references so a pooled instance does not hold on to the game, character or
        /// update while it waits for reuse.
        /// </summary>
        protected override void OnRelease()
        {
            Game = null;
            OpinionDom = null;
            Character = null;
            Update = null;
        }
 
        public LazyText GetDescription(bool forceVisibility = false)
        {
            // The pooled dictionary is returned to its pool when the using block ends.
            using (var dictionary = PooledDictionary<string, object>.Get())
            {
                if (Update != null)
                {
                    dictionary.Add(Update.GetParameterDictionary());
                }

                // Set after the update's parameters are copied, so this entry replaces any
                // Character value that came from the update.
                dictionary["Character"] = Character;

                PopulateTextDictionary(dictionary);

                // The text key is the name plus .Description; the context carries the update's
                // time, or none when there is no update.
                return Game.ParsingManager.AppendParsedTextByKey(
                    GetDescriptionScriptKeyParam.Map(Name), dictionary,
                    new TextContext(forceVisibility, Update == null ? null : Update.TimeOccurred));
            }
        }

        /// <summary>
        /// Hook for subclasses to add more parameters before parsing; it does nothing here.
        /// </summary>
        protected virtual void PopulateTextDictionary(Dictionary<string, object> dictionary) { }

        public void AppendTo(LazyText text, TextContext context)
        {
            text.Append(Character, ": ");
            // The sign of Strength picks the icon and its magnitude sets the count: -3 appends
            // three disrespect icons, and 0 appends none, leaving only the description.
            SimpleTextElement element = Strength > 0 ? SocialStatusDom.StatusEventPositiveElement : 
                SocialStatusDom.StatusEventNegativeElement;
            for (int i = 0; i < System.Math.Abs(Strength); i++)
            {
                text.Append(element);
            }
            text.Append(" (");
            text.Append(GetDescription(context.ForceVisibility));
            text.Append(")");
        }

        private static readonly CachedStringOperation
            GetDefaultStrengthParam = new CachedStringOperation(s => s + ".DefaultStrength");

        /// <summary>
        /// Reads an integer parameter keyed by the event name plus .DefaultStrength.
        /// </summary>
        public static int GetDefaultStrength(string socialStatusEventName)
        {
            return Parameters.GetInt(GetDefaultStrengthParam.Map(socialStatusEventName));
        }

        private static readonly CachedStringOperation
            GetDescriptionScriptKeyParam = new CachedStringOperation(s => s + ".Description");
    }
 
    public class SocialStatusEventView : ViewBase
    {
        public static SimpleTextElement StatusEventPositiveElement { get { return SocialStatusDom.StatusEventPositiveElement; } }
        public static SimpleTextElement StatusEventNegativeElement { get { return SocialStatusDom.StatusEventNegativeElement; } }

        public static LazyText
            EmbeddedRespectIcon { get { return SocialStatusDom.EmbeddedRespectIcon; } }

        public static LazyText
            EmbeddedDisrespectIcon { get { return SocialStatusDom.EmbeddedDisrespectIcon; } }

        /// <summary>
        /// Model must be a SocialStatusEvent, or the cast throws.
        /// </summary>
        private SocialStatusEvent SocialStatusEvent
        {
            get { return (SocialStatusEvent)Model; }
        }

        public CharacterView Character
        {
            get { return Game.ViewManager.GetView<CharacterView>(SocialStatusEvent.Character); }
        }

        public int Strength
        {
            get { return SocialStatusEvent.Strength; }
        }

        public LazyText Description
        {
            // Never forces visibility, unlike AppendTo, which passes on the context's flag.
            get { return SocialStatusEvent.GetDescription(false); }
        }
    }
}
