/*
 * Represents one proposed deal between an actor and a target character, of type Request,
 * FavourRequest or Offer, and turns it into display text and numeric utility scores. Subclasses
 * override the empty hooks to supply utility factors, moral acts, text variables and reactions.
 * Each public Get...Value or Append...Visualization method fills the shared FactorList through
 * those hooks, then sums or prints every factor for one character. It then clears the list and
 * resets the mask resetter taken from NegotiationDom. InitializeNegotiable binds the parties and
 * calls Initialize to cache the domains, and OnRelease drops those references so a reused instance
 * starts empty.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    abstract class Negotiable : DisposablePooledObject, IInitializable, IPersistable, ITextAppendable, IUtilityFactor
    {
        static ILog Log = LogManager.GetLogger(typeof(Negotiable));

        /// <summary>
        /// Changes after initialization only through RequestToFavourRequest and
        /// FavourRequestToRequest. Because Equals and GetHashCode both read it, a conversion
        /// changes equality and the hash.
        /// </summary>
        public NegotiableType NegotiableType { get; private set; }
        /// <summary>
        /// The default text-template key (see GetTextKey) and part of both equality and the hash.
        /// </summary>
        [PersistableField]
        string Name;

        [PersistableProperty]
        public Character Actor { get; private set; }
        [PersistableProperty]
        public Character TargetCharacter { get; private set; }

        public virtual Cost PlayerActionCost { get; protected set; }

        protected Game Game { get; private set; }
        /// <summary>
        /// Both filled by Initialize from Game.Domains and cleared in OnRelease; the favour and
        /// refuse factor helpers read them.
        /// </summary>
        protected MoralityDom MoralityDom { get; private set; }
        protected NegotiationDom NegotiationDom { get; private set; }

        /// <summary>
        /// Defaults to High through the backing field; subclasses either set it or override the
        /// getter.
        /// </summary>
        public virtual MinimumImportance ActorVisibility { get { return _ActorVisibility; } protected set { _ActorVisibility = value; } }
        MinimumImportance _ActorVisibility = MinimumImportance.High;

        public virtual MinimumImportance TargetVisibility { get { return _TargetVisibility; } protected set { _TargetVisibility = value; } }
        MinimumImportance _TargetVisibility = MinimumImportance.High;

        public virtual bool ShowRefusedUpdate { get { return true; } }
        public virtual bool IsPublicThreat { get { return true; } }
        public virtual string HelpTopic { get { return null; } }
        /// <summary>
        /// When true, accepting outright also creates a favour of FavourStrength between the
        /// parties. This flag gates the favour value, the favour visualization and the
        /// refuse-favour-request crime factor.
        /// </summary>
        public virtual bool IsFavourIfOutrightAccept { get { return false; } }
        public virtual int FavourStrength { get { return 0; } }

        /// <summary>
        /// Scratch list reused by every value and visualization method. Each call assumes it starts
        /// empty and clears it before returning, so two such calls must not overlap on one
        /// instance.
        /// </summary>
        readonly List<IUtilityFactor> FactorList = new List<IUtilityFactor>();
        /// <summary>
        /// Fetched lazily from NegotiationDom on first use and reset after each evaluation;
        /// OnRelease sets it back to null.
        /// </summary>
        MaskResetter MaskResetter;
        /// <summary>
        /// The lambda appends a suffix to the base key, e.g. a key Foo maps to
        /// Foo.ChoiceDescription here and to Foo.RefuseConsequence below.
        /// </summary>
        static readonly CachedStringOperation GetChoiceDescriptionKey = new CachedStringOperation((s) => s + ".ChoiceDescription");
        static readonly CachedStringOperation GetRefuseConsequenceKey = new CachedStringOperation((s) => s + ".RefuseConsequence");

        protected Negotiable()
        { }

        /// <summary>
        /// Subclasses call this to bind the game and parties. It ends with the virtual Initialize,
        /// so overrides run after Actor, TargetCharacter and NegotiableType are already set.
        /// </summary>
        protected void InitializeNegotiable(Game game, string name, Character actor, Character targetCharacter, NegotiableType negType)
        {
            Game = game;
            Name = name;
            Actor = actor;
            TargetCharacter = targetCharacter;
            NegotiableType = negType;
            Initialize(Game);
        }

        /// <summary>
        /// Builds the display string through LazyText.Get on this object and disposes the LazyText
        /// once the string is taken.
        /// </summary>
        public override string ToString()
        {
            using (LazyText text = LazyText.Get(this))
            {
                return text.ToString();
            }
        }

        /// <summary>
        /// Equality requires the same runtime type and Name. For the same NegotiableType the
        /// parties must match directly. A Request or FavourRequest paired with an Offer matches
        /// crosswise, e.g. Actor A and target B equals an offer with Actor B and target A. Every
        /// other type pairing is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Negotiable other = obj as Negotiable;
            if (other != null && other.GetType() == GetType() && other.Name == Name)
            {
                if (NegotiableType == other.NegotiableType)
                {
                    return Actor == other.Actor && TargetCharacter == other.TargetCharacter;
                }
                if ((NegotiableType == NegotiableType.Request || NegotiableType == NegotiableType.FavourRequest) && other.NegotiableType == NegotiableType.Offer
                    || NegotiableType == NegotiableType.Offer && (other.NegotiableType == NegotiableType.Request || other.NegotiableType == NegotiableType.FavourRequest))
                {
                    return Actor == other.TargetCharacter && TargetCharacter == other.Actor;
                }
            }
            return false;
        }

        /// <summary>
        /// Combines type, NegotiableType, Name and both parties with the multiply-by-23-and-add
        /// scheme seeded at 17. Null Name or parties are skipped rather than hashed.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 17;
            hashCode = hashCode * 23 + GetType().GetHashCode();
            hashCode = hashCode * 23 + NegotiableType.GetHashCode();
            if (Name != null) hashCode = hashCode * 23 + Name.GetHashCode();
            if (Actor != null) hashCode = hashCode * 23 + Actor.GetHashCode();
            if (TargetCharacter != null) hashCode = hashCode * 23 + TargetCharacter.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// Drops the game, domains, parties, factors and mask resetter so a pooled instance keeps
        /// no game state. Name and NegotiableType stay until the next InitializeNegotiable
        /// overwrites them.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();
            Game = null;
            MoralityDom = null;
            NegotiationDom = null;
            Actor = null;
            TargetCharacter = null;
            FactorList.Clear();
            MaskResetter = null;
        }

        /// <summary>
        /// Also reachable through IInitializable. It caches MoralityDom and NegotiationDom, which
        /// the favour and refuse-favour factor helpers dereference.
        /// </summary>
        public virtual void Initialize(Game game)
        {
            Game = game;
            MoralityDom = Game.Domains.Get<MoralityDom>();
            NegotiationDom = Game.Domains.Get<NegotiationDom>();
        }

        /// <summary>
        /// Fills a pooled dictionary through PopulateTextGenerationDictionary, then has the parsing
        /// manager expand the template under GetTextKey into text. The using block disposes the
        /// dictionary afterwards.
        /// </summary>
        public virtual void AppendTo(LazyText text, TextContext context)
        {
            using (PooledDictionary<string, Object> textDictionary = PooledDictionary<string, object>.Get())
            {
                PopulateTextGenerationDictionary(textDictionary);
                Game.ParsingManager.AppendParsedTextByKey(GetTextKey(), textDictionary, text);
            }
        }

        /// <summary>
        /// Overriding this also moves the derived .ChoiceDescription and .RefuseConsequence keys,
        /// because both are built from it.
        /// </summary>
        protected virtual string GetTextKey()
        {
            return Name;
        }

        /// <summary>
        /// Overrides should call base to keep the Actor and TargetCharacter variables that
        /// templates can reference.
        /// </summary>
        protected virtual void PopulateTextGenerationDictionary(Dictionary<string, object> textDictionary)
        {
            textDictionary["Actor"] = Actor;
            textDictionary["TargetCharacter"] = TargetCharacter;
        }


        #region IUtilityFactor

        /// <summary>
        /// Explicit implementation so a negotiable can itself sit in a factor list; both members
        /// delegate to the protected hooks.
        /// </summary>
        float IUtilityFactor.GetValue(Character character)
        {
            return GetLocalUtilityValue(character);
        }

        void IUtilityFactor.AppendName(Character character, LazyText text, TextContext context)
        {
            AppendLocalUtilityName(character, text, context);
        }

        /// <summary>
        /// By default a negotiable used as a factor contributes 0.
        /// </summary>
        protected virtual float GetLocalUtilityValue(Character character)
        {
            return 0f;
        }

        /// <summary>
        /// The default label is the class name with every "Negotiable" removed, then passed through
        /// ExtraText.AddSpacesToSentence, e.g. FooNegotiable starts from Foo.
        /// </summary>
        protected virtual void AppendLocalUtilityName(Character character, LazyText text, TextContext context)
        {
            text.Append(ExtraText.AddSpacesToSentence(GetType().Name.Replace("Negotiable", ""), true));
        }
        #endregion IUtilityFactor

        #region ChoiceDescription
        /// <summary>
        /// Same flow as AppendTo but uses the key with .ChoiceDescription appended;
        /// NegotiableConsequence calls this.
        /// </summary>
        public virtual void AppendConsequenceTo(LazyText text, TextContext context)
        {
            using (PooledDictionary<string, Object> textDictionary = PooledDictionary<string, object>.Get())
            {
                PopulateTextGenerationDictionary(textDictionary);
                Game.ParsingManager.AppendParsedTextByKey(GetChoiceDescriptionKey.Map(GetTextKey()), textDictionary, text);
            }
        }

        /// <summary>
        /// Same flow again with the .RefuseConsequence key; NegotiableRefusedConsequence calls
        /// this.
        /// </summary>
        public virtual void AppendRefuseConsequenceTo(LazyText text, TextContext context)
        {
            using (PooledDictionary<string, Object> textDictionary = PooledDictionary<string, object>.Get())
            {
                PopulateTextGenerationDictionary(textDictionary);
                Game.ParsingManager.AppendParsedTextByKey(GetRefuseConsequenceKey.Map(GetTextKey()), textDictionary, text);
            }
        }
        #endregion

        /// <summary>
        /// Files the action under Politics, then Negotiation, then the other party. That is the
        /// target when the actor is the player character, otherwise the actor.
        /// </summary>
        public virtual string[] GetActionHierarchy()
        {
            return new[] { "Politics", "Negotiation", Actor.IsPlayerCharacter() ? TargetCharacter.ToString() : Actor.ToString() };
        }

        /// <summary>
        /// Only a plain Request is converted and any other type is left as is;
        /// FavourRequestToRequest is the inverse.
        /// </summary>
        public void RequestToFavourRequest()
        {
            if (NegotiableType == NegotiableType.Request)
                NegotiableType = NegotiableType.FavourRequest;
        }

        public void FavourRequestToRequest()
        {
            if (NegotiableType == NegotiableType.FavourRequest)
                NegotiableType = NegotiableType.Request;
        }

        /// <summary>
        /// A FavourRequest is compatible only when checked alone (other is null) and returns false
        /// against any other negotiable without calling IsCompatibleExt. Every other case defers to
        /// IsCompatibleExt.
        /// </summary>
        public bool IsCompatible(Negotiable other = null)
        {
            return NegotiableType != NegotiableType.FavourRequest || other == null
            ? IsCompatibleExt(other)
            : false;
        }

        public virtual bool IsCompatibleExt(Negotiable other)
        {
            return true;
        }

        /// <summary>
        /// Default is all-or-nothing: 1 for an equal negotiable, including a crosswise-equal
        /// request and offer, otherwise 0.
        /// </summary>
        public virtual float GetEquivalence(Negotiable other)
        {
            if (Equals(other))
            {
                return 1f;
            }
            return 0f;
        }

        #region Morals
        /// <summary>
        /// Each moral hook returns the list it was given, unchanged by default, so overrides add
        /// their MoralAct entries and return the same list.
        /// </summary>
        public virtual IList<MoralAct> AppendAcceptFavourMoralActs(IList<MoralAct> moralActList)
        {
            return moralActList;
        }

        public virtual IList<MoralAct> AppendAcceptMoralActs(Character character, IList<MoralAct> moralActList)
        {
            return moralActList;
        }

        public virtual IList<MoralAct> AppendRefuseMoralActs(Character character, IList<MoralAct> moralActList)
        {
            return moralActList;
        }

        public virtual IList<MoralAct> AppendMakeThreatMoralActs(Character character, IList<MoralAct> moralActList)
        {
            return moralActList;
        }

        public virtual IList<MoralAct> AppendDoThreatMoralActs(Character character, IList<MoralAct> moralActList)
        {
            return moralActList;
        }
        #endregion Morals

        /// <summary>
        /// Empty hooks that subclasses override to enrich decision updates and to react to being
        /// proposed, accepted or refused.
        /// </summary>
        public virtual void ExtendRequestDecisionUpdate(EventUpdate update)
        {
        }

        public virtual void ExtendResponseDecisionUpdate(EventUpdate update)
        {
        }

        public virtual void Proposed()
        {
        }

        #region Reactions
        #region Accept
        public virtual void ExtendAccepted(EventUpdate update)
        {
        }

        public virtual void Accepted(GiveContext context)
        {
        }
        #endregion Accept

        #region Refuse
        public virtual void ExtendRefused(EventUpdate update)
        {
        }
        public virtual void Refused()
        {
        }
        #endregion Refuse

        /// <summary>
        /// Base threat reaction attaches a threatened emotion to the update for the target, with
        /// the actor as sole responsible party at weight 1.
        /// </summary>
        public virtual void MakeThreat(EventUpdate demandDecisionUpdate)
        {
            Game.Domains.Get<EmotionDom>().AddEventEmotion(demandDecisionUpdate, "Negotiation.ThreatenedEmotion", TargetCharacter, ResponsibleParty.Solely(Actor, 1f));
        }

        public virtual void DoThreat()
        {
        }
        #endregion Reactions

        #region Value
        /// <summary>
        /// Grab all factors which affect the value of accepting this request from the specified character's POV.
        /// </summary>
        public virtual void AppendAcceptFactors(IList<IUtilityFactor> factorList, Character character)
        {
        }

        /// <summary>
        /// Grab all factors which affect the value of accepting this favour request from the specified character's POV.
        /// </summary>
        private void AppendFavourFactors(IList<IUtilityFactor> factorList, Character character)
        {
            // Only deals that create a favour add anything. The actor scores a favour owed to it
            // by the target, and any other character scores a favour it owes the actor, both at
            // FavourStrength.
            if (IsFavourIfOutrightAccept)
            {
                if (character == Actor)
                {
                    MoralityDom.OwedFavourUtilityFactor.AddTo(factorList, FavourStrength, TargetCharacter);
                }
                else
                {
                    MoralityDom.OwesFavourUtilityFactor.AddTo(factorList, FavourStrength, Actor);
                }
            }
        }

        /// <summary>
        /// Grab all factors which affect the value of refusing this request from the specified character's POV.
        /// </summary>
        protected virtual void AppendRefuseFactors(IList<IUtilityFactor> factorList, Character character)
        {
        }

        private void AppendRefuseFavourRequestFactors(List<IUtilityFactor> factorList, Character character)
        {
            // Scores only for the actor of a favour-creating deal. Refusal counts as a
            // RefuseFavourRequestCrime moral act built from the target, the actor and this
            // negotiable.
            if (IsFavourIfOutrightAccept && character == Actor)
            {
                MoralityDom.MoralActUtilityFactor.AddTo(factorList, new[] { NegotiationDom.RefuseFavourRequestCrime.GetMoralAct(TargetCharacter, Actor, this) });
            }
        }

        /// <summary>
        /// Grab all factors which affect the value of making this threat from the specified character's POV.
        /// </summary>
        protected virtual void AppendMakeThreatFactors(IList<IUtilityFactor> factorList, Character character)
        {
        }

        /// <summary>
        /// Grab all factors which affect the value of doing this threat from the specified character's POV.
        /// </summary>
        protected virtual void AppendDoThreatFactors(IList<IUtilityFactor> factorList, Character character)
        {
        }

        /// <summary>
        /// Determine the numeric value of accepting this request from the specified character's POV.
        /// </summary>
        public float GetAcceptValue(Character character)
        {
            float value = 0f;

            // Cached once and kept until OnRelease; the same lazy fetch opens every value and
            // visualization method.
            if (MaskResetter == null)
            {
                MaskResetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
            }

            AppendAcceptFactors(FactorList, character);

            // For the player's own side of the deal, the galaxy's PlayerValueBias adds its factor:
            // the actor of a Request or FavourRequest, or the target of an Offer.
            if (character.IsPlayerCharacter())
            {
                if ((NegotiableType == NegotiableType.FavourRequest || NegotiableType == NegotiableType.Request) && Actor == character
                    || NegotiableType == NegotiableType.Offer && TargetCharacter == character)
                    Game.Galaxy.Get<PlayerValueBias>().AddTo(FactorList, this);
            }

            // Plain sum of every factor's value for this character; an empty list gives 0.
            for (int i = 0; i < FactorList.Count; ++i)
            {
                value += FactorList[i].GetValue(character);
            }

            // Clearing and resetting here leaves the scratch list empty and the masks reset for
            // the next evaluation on this instance.
            FactorList.Clear();
            MaskResetter.Reset();

            return value;
        }

        /// <summary>
        /// Determine the numeric value of accepting this favour request from the specified character's POV.
        /// </summary>
        public float GetFavourIncrementValue(Character character)
        {
            float value = 0f;
            // A negotiable that creates no favour returns 0 without touching the list or the
            // resetter.
            if (IsFavourIfOutrightAccept)
            {

                if (MaskResetter == null)
                {
                    MaskResetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
                }
                AppendFavourFactors(FactorList, character);

                for (int i = 0; i < FactorList.Count; ++i)
                {
                    value += FactorList[i].GetValue(character);
                }

                FactorList.Clear();
                MaskResetter.Reset();
            }
            return value;
        }

        /// <summary>
        /// Determine the numeric value of refusing this request from the specified character's POV.
        /// </summary>
        public float GetRefuseValue(Character character)
        {
            float value = 0f;

            if (MaskResetter == null)
            {
                MaskResetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
            }

            AppendRefuseFactors(FactorList, character);
            // Refusing a favour request adds the crime factor on top of whatever the subclass
            // refuse hook supplied.
            if (NegotiableType == NegotiableType.FavourRequest)
            {
                AppendRefuseFavourRequestFactors(FactorList, character);
            }

            for (int i = 0; i < FactorList.Count; ++i)
            {
                value += FactorList[i].GetValue(character);
            }

            FactorList.Clear();
            MaskResetter.Reset();

            return value;
        }

        /// <summary>
        /// Determine the numeric value of making this threat from the specified character's POV.
        /// </summary>
        public float GetMakeThreatValue(Character character)
        {
            float value = 0f;

            if (MaskResetter == null)
            {
                MaskResetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
            }

            // Threat values come only from the subclass hooks; the base adds no factors, so an
            // unoverridden negotiable scores 0.
            AppendMakeThreatFactors(FactorList, character);

            for (int i = 0; i < FactorList.Count; ++i)
            {
                value += FactorList[i].GetValue(character);
            }

            FactorList.Clear();
            MaskResetter.Reset();

            return value;
        }

        /// <summary>
        /// Determine the numeric value of doing this threat from the specified character's POV.
        /// </summary>
        public float GetDoThreatValue(Character character)
        {
            float value = 0f;

            if (MaskResetter == null)
            {
                MaskResetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
            }

            AppendDoThreatFactors(FactorList, character);

            for (int i = 0; i < FactorList.Count; ++i)
            {
                value += FactorList[i].GetValue(character);
            }

            FactorList.Clear();
            MaskResetter.Reset();

            return value;
        }
        #endregion Value

        #region VisualizeValue
        /// <summary>
        /// Visualize all factors which affect the value of accepting this request from the specified character's POV.
        /// </summary>
        /// <param name="character"></param>
        public void AppendAcceptValueVisualization(Character character, LazyText text, TextContext context, bool showNumbers = true)
        {
            if (MaskResetter == null)
            {
                MaskResetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
            }

            // Gathers factors as GetAcceptValue does but prints them instead of summing. Here the
            // player bias is added only for Request, not FavourRequest.
            AppendAcceptFactors(FactorList, character);

            if (character.IsPlayerCharacter())
            {
                if (NegotiableType == NegotiableType.Request && Actor == character
                    || NegotiableType == NegotiableType.Offer && TargetCharacter == character)
                    Game.Galaxy.Get<PlayerValueBias>().AddTo(FactorList, this);
            }

            // The count only records whether a line was already written, so newlines go between
            // entries and never before the first.
            int count = 0;
            for (int i = 0; i < FactorList.Count; ++i)
            {
                float factor = FactorList[i].GetValue(character);

                // Factors worth exactly 0 are hidden, so an empty or all-zero list writes nothing.
                if (factor != 0f)
                {
                    if (count > 0) text.Append(Environment.NewLine);
                    // With numbers, each line is the colour-coded value plus two spaces before the
                    // name. Without numbers, the name is wrapped in a dash and an indent tag.
                    if (showNumbers)
                    {
                        text.AppendColorCoded(factor, 0, 8);
                        text.Append("  ");
                    }
                    else
                    {
                        text.Append(" - <indent=4em>");
                    }
                    FactorList[i].AppendName(character, text, context);
                    if (!showNumbers)
                    {
                        text.Append("</indent>");
                    }
                    ++count;
                }
            }

            FactorList.Clear();
            MaskResetter.Reset();
        }

        /// <summary>
        /// Visualize all factors which affect the value of accepting this favour request from the specified character's POV.
        /// </summary>
        /// <param name="character"></param>
        public void AppendFavourValueVisualization(Character character, LazyText text, TextContext context, bool showNumbers = true)
        {
            if (IsFavourIfOutrightAccept)
            {

                if (MaskResetter == null)
                {
                    MaskResetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
                }
                AppendFavourFactors(FactorList, character);

                int count = 0;
                for (int i = 0; i < FactorList.Count; ++i)
                {
                    float factor = FactorList[i].GetValue(character);

                    if (factor != 0f)
                    {
                        if (count > 0) text.Append(Environment.NewLine);
                        if (showNumbers)
                        {
                            text.AppendColorCoded(factor, 0, 8);
                            text.Append("  ");
                        }
                        else
                        {
                            text.Append(" - <indent=4em>");
                        }
                        FactorList[i].AppendName(character, text, context);
                        if (!showNumbers)
                        {
                            text.Append("</indent>");
                        }
                        ++count;
                    }
                }

                FactorList.Clear();
                MaskResetter.Reset();
            }
        }

        /// <summary>
        /// Visualize all factors which affect the value of accepting this outright request from the specified character's POV.
        /// </summary>
        /// <param name="character"></param>
        public void AppendAcceptOutrightValueVisualization(Character character, LazyText text, TextContext context, bool showNumbers = true)
        {
            // Writes accept factors, a line break, then favour factors. The break is written even
            // when the favour part prints nothing.
            AppendAcceptValueVisualization(character, text, context, showNumbers);
            text.Append(Environment.NewLine);
            AppendFavourValueVisualization(character, text, context, showNumbers);
        }

        /// <summary>
        /// Visualize all factors which affect the value of refusing this request from the specified character's POV.
        /// </summary>
        /// <param name="character"></param>
        public void AppendRefuseValueVisualization(Character character, LazyText text, TextContext context)
        {
            if (MaskResetter == null)
            {
                MaskResetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
            }

            // Uses only the subclass refuse factors, not the favour-request crime that
            // GetRefuseValue adds. It always shows numbers and names factors with
            // TextContext.Default instead of the given context.
            AppendRefuseFactors(FactorList, character);

            int count = 0;
            for (int i = 0; i < FactorList.Count; ++i)
            {
                float factor = FactorList[i].GetValue(character);

                if (factor != 0f)
                {
                    if (count > 0) text.Append(Environment.NewLine);
                    text.AppendColorCoded(factor, 0, 8);
                    text.Append("  ");
                    FactorList[i].AppendName(character, text, TextContext.Default);

                    ++count;
                }
            }

            FactorList.Clear();
            MaskResetter.Reset();
        }

        /// <summary>
        /// Visualize all factors which affect the value of making this threat from the specified character's POV.
        /// </summary>
        /// <param name="character"></param>
        public void AppendMakeThreatValueVisualization(Character character, LazyText text, TextContext context)
        {
            if (MaskResetter == null)
            {
                MaskResetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
            }

            // Same listing format as the refuse visualization, fed by the make-threat hook.
            AppendMakeThreatFactors(FactorList, character);

            int count = 0;
            for (int i = 0; i < FactorList.Count; ++i)
            {
                float factor = FactorList[i].GetValue(character);

                if (factor != 0f)
                {
                    if (count > 0) text.Append(Environment.NewLine);
                    text.AppendColorCoded(factor, 0, 8);
                    text.Append("  ");
                    FactorList[i].AppendName(character, text, TextContext.Default);
                    ++count;
                }
            }

            FactorList.Clear();
            MaskResetter.Reset();
        }

        /// <summary>
        /// Visualize all factors which affect the value of doing this threat from the specified character's POV.
        /// </summary>
        /// <param name="character"></param>
        public void AppendDoThreatValueVisualization(Character character, LazyText text, TextContext context)
        {
            if (MaskResetter == null)
            {
                MaskResetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
            }

            // Same listing format again, fed by the do-threat hook.
            AppendDoThreatFactors(FactorList, character);

            int count = 0;
            for (int i = 0; i < FactorList.Count; ++i)
            {
                float factor = FactorList[i].GetValue(character);

                if (factor != 0f)
                {
                    if (count > 0) text.Append(Environment.NewLine);
                    text.AppendColorCoded(factor, 0, 8);
                    text.Append("  ");
                    FactorList[i].AppendName(character, text, TextContext.Default);
                    ++count;
                }
            }

            FactorList.Clear();
            MaskResetter.Reset();
        }
        #endregion VisualizeValue
    }
}
