/*
 * Base class for an emotion a character carries. Other characters can approve or disapprove of it,
 * feel empathy for it, or take pride in it. It keeps an intensity, a list of responsible parties
 * with their portions, and a reference approval per character. Approval toward a responsible
 * character is that character's reference approval times the party's portion, and after Finish
 * records the end tick it decays as ticks pass. Game and domain references are not persisted, so
 * Initialize must run before any method reads them. Trim removes reference approvals for dead
 * characters and, once the emotion is finished, for approvals that have decayed out of the
 * player's view.
 */
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine
{
    internal abstract class InternalEmotion : IPersistable, IInitializable
    {
        /// <summary>
        /// The reference approval dictionary contains the approval of every other sentient in the galaxy.
        /// The dictionary is defaulted to null.
        /// </summary>
        [PersistableField]
        PersistableDictionary<Character, float> ReferenceApprovalDictionary;

        /// <summary>
        /// Null when the constructor received no responsible parties; every reader checks for null
        /// and treats it as an empty list. It is saved and loaded through
        /// ResponsiblePartyList_Persistence rather than as a field.
        /// </summary>
        PooledEnumeratorList<ResponsibleParty> _ResponsiblePartyList;

        /// <summary>
        /// Written only through the Intensity setter, so small values are already rounded to zero;
        /// GetEmpathyIntensity reads the field directly.
        /// </summary>
        [PersistableField]
        float _Intensity;

        /// <summary>
        /// int.MinValue while the emotion is running; Finish stores the current tick. IsFinished
        /// tests for a value of zero or more, and GetApproval and Trim measure decay from this
        /// tick.
        /// </summary>
        [PersistableField]
        int EndTick;

        /// <summary>
        /// The modifier impacts that apply to the effected character. See: <seealso cref="ModifierManager"/>
        /// </summary>
        XList<ModifierImpact> _ModifierImpactList;

        public abstract float CalcInitialReferenceApproval(Character character);

        public abstract float CalcIncrementalReferenceApproval(Character character);

        [PersistableProperty]
        public Character EffectedCharacter { get; private set; }


        [PersistableProperty]
        public string Name { get; private set; }


        /// <summary>
        /// Not persisted; Initialize sets these three, and the approval, empathy, visibility and
        /// description methods all depend on them.
        /// </summary>
        protected Game Game { get; private set; }
        protected RelationshipsDom RelationshipsDom { get; private set; }
        protected EmotionDom EmotionDom { get; private set; }


        public IList<ResponsibleParty> ResponsiblePartyList
        {
            get
            {
                // Callers get a read-only view, or a shared empty list instead of null when no
                // parties were given.
                return _ResponsiblePartyList != null ? _ResponsiblePartyList.AsReadOnly() : ExtraCollections.EmptyList<ResponsibleParty>();
            }
        }

        /// <summary>
        /// Persistence hook: the getter hands the live list to the saver, and the setter rebuilds a
        /// pooled list from the loaded sequence.
        /// </summary>
        [PersistableProperty]
        IEnumerable<ResponsibleParty> ResponsiblePartyList_Persistence
        {
            get { return _ResponsiblePartyList; }
            set { _ResponsiblePartyList = new PooledEnumeratorList<ResponsibleParty>(value); }
        }

        public InternalEmotion(Game game, string name, Character effectedCharacter, IEnumerable<ResponsibleParty> responsibleParties)
        {
            Name = name;
            EffectedCharacter = effectedCharacter;
            if (responsibleParties != null)
            {
                _ResponsiblePartyList = new PooledEnumeratorList<ResponsibleParty>(responsibleParties);
            }
            // Marks the emotion as running; see IsFinished.
            EndTick = int.MinValue;
            // Initialize is virtual, so an override runs here before the derived constructor's
            // body and cannot rely on fields that body assigns.
            Initialize(game);
        }

        #region Properties

        /// <summary>
        /// Intensity defaults to zero, each emotion can have its own definition of intensity.
        /// </summary>
        public float Intensity
        {
            get { return _Intensity; }
            // Needs EmotionDom, so Intensity cannot be assigned before Initialize has run.
            protected set { _Intensity = EmotionDom.RoundToZeroIfSmall(value); }
        }

        public bool IsFinished { get { return EndTick >= 0; } }

        public bool IsVisible
        {
            // The player's own emotions are always shown. Otherwise the subclass exception must
            // apply, or the emotion must not be hidden and EmotionDom must judge its intensity
            // visible for the character.
            get { return EffectedCharacter == Game.PlayerCharacter || IsExceptionallyVisibleToPlayer || (!IsHiddenToAllOther() && EmotionDom.IsVisibleToPlayer(EffectedCharacter, Intensity)); }
        }
        protected virtual bool IsExceptionallyVisibleToPlayer { get { return false; } }

        /// <summary>
        /// A constraint set controlling how this emotion effects other emotions
        /// </summary>
        public IList<ModifierImpact> ModifierImpactList
        {
            get
            {
                // Built on first read and then kept for the object's life; the field is not
                // persisted, so a loaded emotion rebuilds it on demand.
                if (_ModifierImpactList == null)
                {
                    _ModifierImpactList = GetModifierImpactList();
                }
                return _ModifierImpactList.AsReadOnlyReuse();
            }
        }
        #endregion

        public override string ToString()
        {
            // Intensity formatted with two decimals and group separators, followed by the
            // description text.
            return Intensity.ToString("n2") +" - "+ GetDescription().ToString();
        }

        #region Initialization

        /// <summary>
        /// Sets only the non-persisted references; overrides that read the domains need this base
        /// call to run first.
        /// </summary>
        public virtual void Initialize(Game game)
        {
            Game = game;
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
        }

        public virtual void Added() 
        { }

        protected virtual XList<ModifierImpact> GetModifierImpactList()
        {
            // Parses the script stored under Name plus ".ModifierImpact" and keeps only the
            // impacts whose modifier applies to EffectedCharacter, with no related character
            // passed.
            return ModifierImpact.FilterModifierImpactsFor(
                EmotionDom.ModifierManager.Parse(Parameters.GetString(Name + ".ModifierImpact")), EffectedCharacter);
        }

        #endregion

        #region Description and Display
        public virtual bool IsHiddenToAllOther()
        {
            return false;
        }

        /// <summary>
        /// Per-tick hook for subclasses; PreTickUpdate calls it only while the emotion is
        /// unfinished.
        /// </summary>
        protected virtual void PreTickUpdateExt()
        { }

        protected virtual string GetDescriptionScript()
        {
            // The script is looked up under Name plus ".Description"; a null result makes
            // GetDescription return empty text.
            return Parameters.GetString(Name + ".Description");
        }

        /// <summary>
        /// For displaying the emotion to the player
        /// </summary>
        /// <returns>Text for user display</returns>
        public virtual LazyText GetDescription()
        {
            var text = GetDescriptionScript();
            if (text != null)
            {
                // Parsed with the tokens from GetTextDictionary and a context stamped with the
                // current galaxy time.
                return Game.ParsingManager.AppendParsedText(text, GetTextDictionary(), new TextContext(false, Game.Galaxy.CurrentTime));
            }
            return LazyText.Get(null);
        }

        public virtual LazyText GetApprovalDescription(Character responsibleCharacter)
        { return GetDescription(); }

        /// <summary>
        /// Subclasses override this to expose more tokens to the description script; the base
        /// offers only Intensity.
        /// </summary>
        protected virtual Dictionary<string, object> GetTextDictionary()
        {
            return new Dictionary<string, object> { {"Intensity", Intensity } };
        }

        #endregion

        /// <summary>
        /// Linear search for a character's share of responsibility. If a character appears twice,
        /// the first entry wins. Returns 0 when the character is not responsible or when there is
        /// no party list.
        /// </summary>
        public float GetResponsibilityPortion(Character responsibleCharacter)
        {
            if (_ResponsiblePartyList != null)
            {
                for (int i = 0; i < _ResponsiblePartyList.Count; i++)
                {
                    if (_ResponsiblePartyList[i].Character == responsibleCharacter)
                    {
                        return _ResponsiblePartyList[i].Portion;
                    }
                }
            }
            return 0;
        }

        #region Approval

        /// <summary>
        /// Approval that character feels toward responsibleCharacter because of this emotion:
        /// reference approval scaled by the responsible party's portion. The effected character
        /// gets no approval for its own emotion, and a zero portion skips the lookup and leaves 0.
        /// </summary>
        public float GetApproval(Character character, Character responsibleCharacter)
        {
            var approval = 0f;
            if (responsibleCharacter != EffectedCharacter)
            {
                var responsibilityPortion = GetResponsibilityPortion(responsibleCharacter);
                if (responsibilityPortion != 0)
                {
                    approval = GetReferenceApproval(character) * responsibilityPortion;
                    if (IsFinished)
                    {
                        var currentTick = Game.Galaxy.CurrentTime.Tick;
                        // Once finished, decay is applied and the result is returned without the
                        // rounding step below. For example, with EndTick 100 the decay covers 1
                        // tick at tick 100 and 6 ticks at tick 105.
                        return EmotionDom.CalculateApprovalAfterTickDecay(approval, character, currentTick - EndTick + 1); //the +1 is because we should start decay next tick
                    }
                    approval = EmotionDom.RoundToZeroIfSmall(approval);
                }
            }
            return approval;
        }

        public float GetApproval(Character responsibleCharacter)
        {
            // Shorthand in which the approving character is the emotion's own bearer.
            return GetApproval(EffectedCharacter, responsibleCharacter);
        }

        public bool IsApprovalVisible(Character character, Character responsibleCharacter)
        {
            // Short-circuits: the approval is computed only when the player and exception checks
            // fail and both characters are visible.
            return EffectedCharacter == Game.PlayerCharacter || IsExceptionallyVisibleToPlayer || (!IsHiddenToAllOther() && character.IsVisible() && responsibleCharacter.IsVisible() && EmotionDom.IsVisibleToPlayer(character, GetApproval(character, responsibleCharacter)));
        }

        public bool IsNoLongerGeneratingAnyApproval()
        {
            // True once no reference approvals remain; Trim sets the dictionary to null when a
            // finished emotion has none left.
            return ReferenceApprovalDictionary == null || ReferenceApprovalDictionary.Count == 0;
        }

        #endregion

        #region Empathy

        public float GetEmpathyIntensity(Character empathisingCharacter)
        {
            var happinessEmpathy = RelationshipsDom.GetHappinessEmpathyFor(
                empathisingCharacter, EffectedCharacter);

            // Empathy scales this emotion's intensity. For example, intensity 4 with empathy 0.5
            // gives 2 before trait adjustments.
            var value = _Intensity * happinessEmpathy;

            //If the intensity is too small to show a visible change in intensity withing the default range of display naturalizing moodifiers 
            // then return zero intensity for performance and
            // so that the relationship doesn't drift
            if (EmotionDom.RoundToZeroIfSmall(value * 1.5f) == 0)
                return 0;

            // Each trait step below multiplies the running value by 1.25 or 0.75, and the steps
            // compound. With positive empathy, a Kind and Loyal character turns 2 into 2.5 and
            // then 3.125.
            var traits = empathisingCharacter.Get<CharacterTraits>();

            // Positive empathy: Kind and Loyal amplify, Cruel and Fickle dampen. Kind is tested
            // before Cruel and Loyal before Fickle, so only one trait of each pair counts.
            if (happinessEmpathy > 0)
            {
                if (traits.Is<Simulation.Traits.Core.Kind>())
                    value += value * 0.25f;
                else if (traits.Is<Simulation.Traits.Core.Cruel>())
                    value -= value * 0.25f;
                if (traits.Is<Simulation.Traits.Core.Loyal>())
                    value += value * 0.25f;
                else if (traits.Is<Simulation.Traits.Core.Fickle>())
                    value -= value * 0.25f;
            }
            else
            {
                // Reached only with negative empathy, because zero empathy has already returned 0.
                // Here Cruel and Vengeful amplify, and Kind and Forgiving dampen.
                if (traits.Is<Simulation.Traits.Core.Kind>())
                    value -= value * 0.25f;
                else if (traits.Is<Simulation.Traits.Core.Cruel>())
                    value += value * 0.25f;
                if (traits.Is<Simulation.Traits.Core.Forgiving>())
                    value -= value * 0.25f;
                else if (traits.Is<Simulation.Traits.Core.Vengeful>())
                    value += value * 0.25f;
            }
            return EmotionDom.RoundToZeroIfSmall(value);
        }

        public List<IFeelingModifier> GetEmpathyModifierListForDisplay(Character empathisingCharacter)
        {
            // Display counterpart of the trait adjustments in GetEmpathyIntensity, with one ±0.25
            // fraction-of-base entry per applied trait. Its branch structure and trait order must
            // stay in step with that method.
            List<IFeelingModifier> modifierList = new List<IFeelingModifier>();
            // Returns an empty list when the empathy rounds to zero, matching the early return in
            // GetEmpathyIntensity.
            if (GetEmpathyIntensity(empathisingCharacter) != 0)
            {
                var empathisingCharacterTraits = empathisingCharacter.Get<CharacterTraits>();
                if (RelationshipsDom.GetHappinessEmpathyFor(empathisingCharacter, EffectedCharacter) > 0)
                {
                    if (empathisingCharacterTraits.Is<Simulation.Traits.Core.Kind>())
                        modifierList.Add(new SimpleModifierImpact(FeelingModifierOperation.AddFractionOfBase, 0.25f, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Kind>().SubText, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Kind>().Text, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Kind>().Image, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Kind>().ContextObject));
                    else if (empathisingCharacterTraits.Is<Simulation.Traits.Core.Cruel>())
                        modifierList.Add(new SimpleModifierImpact(FeelingModifierOperation.AddFractionOfBase, -0.25f, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Cruel>().SubText, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Cruel>().Text, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Cruel>().Image, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Cruel>().ContextObject));
                    if (empathisingCharacterTraits.Is<Simulation.Traits.Core.Loyal>())
                        modifierList.Add(new SimpleModifierImpact(FeelingModifierOperation.AddFractionOfBase, 0.25f, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Loyal>().SubText, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Loyal>().Text, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Loyal>().Image, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Loyal>().ContextObject));
                    else if (empathisingCharacterTraits.Is<Simulation.Traits.Core.Fickle>())
                        modifierList.Add(new SimpleModifierImpact(FeelingModifierOperation.AddFractionOfBase, -0.25f, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Fickle>().SubText, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Fickle>().Text, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Fickle>().Image, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Fickle>().ContextObject));
                }
                else
                {
                    if (empathisingCharacterTraits.Is<Simulation.Traits.Core.Kind>())
                        modifierList.Add(new SimpleModifierImpact(FeelingModifierOperation.AddFractionOfBase, -0.25f, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Kind>().SubText, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Kind>().Text, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Kind>().Image, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Kind>().ContextObject));
                    else if (empathisingCharacterTraits.Is<Simulation.Traits.Core.Cruel>())
                        modifierList.Add(new SimpleModifierImpact(FeelingModifierOperation.AddFractionOfBase, 0.25f, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Cruel>().SubText, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Cruel>().Text, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Cruel>().Image, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Cruel>().ContextObject));
                    if (empathisingCharacterTraits.Is<Simulation.Traits.Core.Forgiving>())
                        modifierList.Add(new SimpleModifierImpact(FeelingModifierOperation.AddFractionOfBase, -0.25f, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Forgiving>().SubText, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Forgiving>().Text, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Forgiving>().Image, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Forgiving>().ContextObject));
                    else if (empathisingCharacterTraits.Is<Simulation.Traits.Core.Vengeful>())
                        modifierList.Add(new SimpleModifierImpact(FeelingModifierOperation.AddFractionOfBase, 0.25f, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Vengeful>().SubText, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Vengeful>().Text, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Vengeful>().Image, Game.Domains.Get<TraitDom>().GetTrait<Simulation.Traits.Core.Vengeful>().ContextObject));
                }
            }
            return modifierList;
        }


        public bool IsEmpathyVisible(Character empathisingCharacter)
		{
			// The player's own empathy is always shown. Otherwise the effected character must be
			// visible and EmotionDom must judge the empathy intensity visible.
			return empathisingCharacter == Game.PlayerCharacter || (
                !IsHiddenToAllOther() && 
                EffectedCharacter.IsVisible() && 
                EmotionDom.IsVisibleToPlayer(empathisingCharacter, GetEmpathyIntensity(empathisingCharacter)));
		}

        public LazyText GetEmpathyDescription()
        {
            return GetDescription();
        }

        #endregion

        #region Pride
        public float GetPrideIntensity(Character responsibleCharacter)
        {
            // Pride reuses empathy, weighted by how much of the emotion the character caused. For
            // example, empathy intensity 2 with portion 0.5 gives 1, and a character with no
            // portion gets 0.
            return GetEmpathyIntensity(responsibleCharacter) * GetResponsibilityPortion(responsibleCharacter);
        }

        public bool IsPrideVisible(Character responsibleCharacter)
        {
            return responsibleCharacter == Game.PlayerCharacter || (
                !IsHiddenToAllOther() && EffectedCharacter.IsVisible() &&
                EmotionDom.IsVisibleToPlayer(responsibleCharacter, GetPrideIntensity(responsibleCharacter)));
        }

        public LazyText GetEmpathyApprovalDescription(Character empathisingCharacter, Character responsibleCharacter)
        { return GetApprovalDescription(responsibleCharacter); }
        #endregion

        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(InternalEmotion));

        #region Trim

        public void Trim()
        {
            // Nothing is pruned unless both a party list and reference approvals exist; an emotion
            // with no party list keeps its whole dictionary.
            if (_ResponsiblePartyList != null && ReferenceApprovalDictionary != null)
            {
                // Removals are collected first and applied after the loop, so the dictionary isn't
                // changed while it is being enumerated; the list is allocated only when needed.
                List<Character> deadCharacterList = null;
                if (IsFinished)
                {
                    // The largest portion gives the highest approval any responsible party could
                    // still get, so an entry is dropped only when even that best case has decayed
                    // out of view. An empty party list gives 0.
                    float maxPortion = _ResponsiblePartyList.Count > 0 ? _ResponsiblePartyList.Max(r => r.Portion) : 0f;
                    // Unlike GetApproval, no +1 is added here, so at the same tick this check
                    // applies one tick less decay than GetApproval does.
                    var tickDelta = Game.Galaxy.CurrentTime.Tick - EndTick;
                    foreach (var referenceApproval in ReferenceApprovalDictionary)
                    {
                        if ((
                            !referenceApproval.Key.IsAlive() ||
                            !EmotionDom.IsVisibleToPlayer(1, EmotionDom.CalculateApprovalAfterTickDecay(
                                referenceApproval.Value * maxPortion, referenceApproval.Key, tickDelta))))
                        {
                            if (deadCharacterList == null)
                                deadCharacterList = new List<Character>();
                            deadCharacterList.Add(referenceApproval.Key);
                        }
                    }
                }
                else
                {
                    // Approvals don't decay while the emotion runs, so only dead characters are
                    // removed.
                    foreach (var deadCharacter in ReferenceApprovalDictionary.Keys)
                    {
                        if (!deadCharacter.IsAlive())
                        {
                            if (deadCharacterList == null)
                                deadCharacterList = new List<Character>();
                            deadCharacterList.Add(deadCharacter);
                        }
                    }
                }
                if (deadCharacterList != null)
                {
                    foreach (var deadCharacter in deadCharacterList)
                    {
                        ReferenceApprovalDictionary.Remove(deadCharacter);
                    }
                }
                // Dropping the empty dictionary of a finished emotion frees it and makes
                // IsNoLongerGeneratingAnyApproval true; a running emotion keeps its empty
                // dictionary.
                if (IsFinished && ReferenceApprovalDictionary.Count == 0)
                    ReferenceApprovalDictionary = null;

            }
        }

        #endregion

        #region Lifecycle and reference approval

        /// <summary>
        /// Records the end tick, which switches GetApproval to decayed values and lets Trim drop
        /// faded approvals. Calling it again restarts decay from the new tick.
        /// </summary>
        internal void Finish()
        {
            EndTick = Game.Galaxy.CurrentTime.Tick;
        }

        /// <summary>
        /// Returns to the running state, so approvals are again returned undecayed and only
        /// rounded.
        /// </summary>
        internal void Unfinish()
        {
            EndTick = int.MinValue;
        }

        internal void PreTickUpdate()
        {
            if (!IsFinished)
                PreTickUpdateExt();
        }

        /// <summary>
        /// Creates the dictionary on first use and overwrites any existing value for the character.
        /// </summary>
        internal void SetReferenceApproval(Character character, float value)
        {
            if (ReferenceApprovalDictionary == null)
                CreateReferenceApprovalDictionary();
            ReferenceApprovalDictionary[character] = value;
        }

        internal float GetReferenceApproval(Character character)
        {
            float referenceApproval;
            // A missing dictionary and a missing character both read as 0.
            if (ReferenceApprovalDictionary == null || !ReferenceApprovalDictionary.TryGetValue(character, out referenceApproval))
                referenceApproval = 0f;
            return referenceApproval;
        }

        void CreateReferenceApprovalDictionary()
        {
            // Capacity is twice the number of living characters that hold a relationship toward
            // the effected character. For example, 5 reverse relationships with 3 living sources
            // give a capacity of 6.
            int aliveCount = 0;
            var reverseRelationshipList = EffectedCharacter.ReverseRelationshipList;
            for (int i = 0; i < reverseRelationshipList.Count; i++)
            {
                if (reverseRelationshipList[i].SourceCharacter.IsAlive())
                    aliveCount++;
            }
            ReferenceApprovalDictionary = new PersistableDictionary<Character, float>(aliveCount * 2);
        }

        #endregion
    }
}
