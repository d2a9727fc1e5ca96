#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Relationships;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
#endregion

namespace Telmetra.StarDynasties.Engine.SecuritySys
{
    /// <summary>
    /// Represents a secret that is discoverable and can do harm
    /// </summary>
    class Secret : IInitializable, IPersistable, IEventUpdateReference, ITextAppendable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Secret));

        protected Game Game { get; private set; }

        /// <summary>
        /// The characters responsible for this secret
        /// </summary>
        PooledEnumeratorList<Character> _PerpetratorList;
        [PersistableField]
        PersistableList<Character> VictimList;
        /// <summary>
        /// The characters that are currently aware of this secret (include the perpetrator)
        /// </summary>
        PooledEnumeratorList<Character> _AwareCharacterList;

        /// <summary>
        /// Updates that are associated with this secret
        /// These updates are basically flags to change unseen updates to seen when a
        /// secret is revealed
        /// </summary>
        [PersistableField]
        PersistableList<EventUpdate> RevealableUpdateList;

        [PersistableField]
        WorldTime RevealedTime;
        [PersistableField]
        int CreatedTick;
        [PersistableField]
        int LastActiveTick;
        [PersistableField]
        int NumCoveredUpTimes;

        protected SecurityDom Security { get; private set; }
        protected VisibilityDom VisibilityDom { get; private set; }
        protected RolesDom Roles { get; private set; }
        protected EmotionDom EmotionDom { get; private set; }
        protected PersonalDom Personal { get; private set; }
        protected TutorialDom TutorialDom { get; private set; }
        protected RelationshipsDom RelationshipsDom { get; private set; }

        /// <summary>
        /// Strictly for book keeping
        /// </summary>
        [PersistableProperty]
        public string SecretName { get; protected set; }
        /// <summary>
        /// Indicates if this secret has been revealed
        /// </summary>
        [PersistableProperty]
        public bool IsRevealed { get; protected set; }

        /// <summary>
        /// For persistence
        /// </summary>
        [PersistableProperty]
        IEnumerable<Character> PerpetratorList_Persistence
        {
            get { return _PerpetratorList; }
            set { _PerpetratorList = new PooledEnumeratorList<Character>(value); }
        }

        /// <summary>
        /// For persistence
        /// </summary>
        [PersistableProperty]
        IEnumerable<Character> AwareCharacterList_Persistence
        {
            get { return _AwareCharacterList; }
            set { _AwareCharacterList = new PooledEnumeratorList<Character>(value); }
        }

        /// <summary>
        /// A list of perpetrators in this secret
        /// </summary>
        public IList<Character> PerpetratorList { get { return _PerpetratorList.AsReadOnly(); } }
        /// <summary>
        /// A list of characters aware of this secret
        /// </summary>
        public IList<Character> AwareCharacterList { get { return _AwareCharacterList.AsReadOnly(); } }
        /// <summary>
        /// Where the secret took place: the location of its first revealable update, if any
        /// </summary>
        public StarSystem Location { get { return RevealableUpdateList.Count > 0 ? RevealableUpdateList[0].Location : null; } }

        /// <summary>
        /// The base difficulty to discovery this secret before any other factors kick in
        /// </summary>
        public virtual SecretDiscoveryDifficulty BaseDiscoveryDifficulty
        {
            get { return SecretDiscoveryDifficulty.Easy; }
        }
        /// <summary>
        /// The difficulty to discovery this secret AFTER factors such as being covered up times and being inactive have affected it
        /// </summary>
        public SecretDiscoveryDifficulty EffectiveDiscoveryDifficulty
        {
            get
            {
                SecretDiscoveryDifficulty newDifficulty = BaseDiscoveryDifficulty;
                // Difficulty is an ordered enum; each cover-up moves it one step harder, capped at
                // Never. For example, Easy with two cover-ups becomes two steps above Easy.
                newDifficulty = (SecretDiscoveryDifficulty)Math.Min((int)SecretDiscoveryDifficulty.Never, (int)BaseDiscoveryDifficulty + NumCoveredUpTimes);

                // LastActiveTick stays -1 until MarkInactive is first called, so idle hardening
                // and expiry only apply after that.
                if (LastActiveTick != -1)
                {
                    // The +1 counts the current tick as idle. With a period of 10 and
                    // LastActiveTick 100, the secret becomes undiscoverable from tick 110 onward.
                    if (InactiveNonExpiredPeriodInTicks != -1 && Game.Galaxy.CurrentTime.Tick - LastActiveTick + 1 > InactiveNonExpiredPeriodInTicks)
                    {
                        newDifficulty = SecretDiscoveryDifficulty.Never;
                    }
                    else if (InactiveHardeningPeriodInTicks != -1)
                    {
                        // A hardening period of zero jumps straight to Never so the division below
                        // never divides by zero.
                        int hardenDelta = (InactiveHardeningPeriodInTicks == 0
                            ? (int)SecretDiscoveryDifficulty.Never
                            : (Game.Galaxy.CurrentTime.Tick - LastActiveTick) / InactiveHardeningPeriodInTicks);
                        // The idle steps stack on top of the cover-up steps and are capped at
                        // Never again.
                        newDifficulty = (SecretDiscoveryDifficulty)Math.Min((int)newDifficulty + hardenDelta, (int)SecretDiscoveryDifficulty.Never);
                    }
                }

                return newDifficulty;
            }
        }

        /// <summary>
        /// A reference into the secret domain for this secret
        /// </summary>
        public virtual string Reference { get { return SecretName; } }

        [PersistableProperty]
        IEnumerable<Character> CannotRevealSet_Persistence
        {
            get { return CannotRevealSet; }
            set { CannotRevealSet = new HashSet<Character>(value); }
        }

        HashSet<Character> CannotRevealSet;

        /// <summary>
        /// All secrets have a name
        /// </summary>
        /// <param name="game"></param>
        /// <param name="name"></param>
        public Secret(Game game, string name)
        {
            SecretName = name;
            LastActiveTick = -1;
            Initialize(game);

            _PerpetratorList = new PooledEnumeratorList<Character>();
            VictimList = new PersistableList<Character>();
            _AwareCharacterList = new PooledEnumeratorList<Character>();
            RevealableUpdateList = new PersistableList<EventUpdate>();

            CreatedTick = game.Galaxy.CurrentTime.Tick;

            CannotRevealSet = new HashSet<Character>();
        }

        /// <summary>
        /// A multiplier for how much this secret effects relationships and such
        /// </summary>
        public virtual float Severity
        {
            get { return 1; }
        }

        /// <summary>
        /// The minimum level of a character to be affected by known that this secret has been revealed
        /// Defaults to a medium level
        /// </summary>
        protected virtual MinimumImportance RevealedVisibility { get { return MinimumImportance.Medium; } }

        /// <summary>
        /// Gets the characters that are victims to this secret
        /// </summary>
        public IEnumerable<Character> Victims { get { return VictimList; } }

        /// <summary>
        /// Determines if this secret is visible to the player
        /// </summary>
        public bool IsVisible
        {
            // && binds tighter than ||, so this is true either when the secret is revealed and the
            // player knows a perpetrator, or whenever the player is in the aware list, revealed or
            // not.
            get { return IsRevealed && _PerpetratorList.Any(c => Game.PlayerCharacter.IsAwareOf(c)) || _AwareCharacterList.Any(c => c.IsPlayerCharacter()); }
        }

        /// <summary>
        /// Can this secret be revealed to any character?
        /// </summary>
        public virtual bool IsRevealable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating if this secret can be covered up
        /// </summary>
        public virtual bool IsCoverUpAble
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this secret is trimmable and if a call to MarkInactive can trigger removal
        /// If false, the secret may still be removed, but it must mange doing so on its own
        /// </summary>
        public virtual bool IsTrimmable
        {
            // This uses >= while EffectiveDiscoveryDifficulty uses >, so a secret becomes
            // trimmable on the same tick it turns Never.
            get { return LastActiveTick != -1 && InactiveNonExpiredPeriodInTicks != -1 && Game.Galaxy.CurrentTime.Tick - LastActiveTick + 1 >= InactiveNonExpiredPeriodInTicks; }
        }

        /// <summary>
        /// Inactive hardening values
        /// The number of ticks that must pass before extra hardening is applied
        /// Note that it isn't granular (i.e. at 10 it might not change anything, but subsequent
        /// calls could suddenly cause it to become hardened if applicable).  To be specific
        /// this value is used in modulo maths to determine hardening.
        /// </summary>
        public virtual int InactiveHardeningPeriodInTicks { get { return -1; } }
        /// <summary>
        /// The number of ticks that must pass without an active call to MarkInactive before
        /// this secret no longer exists in the world.  Once again, not making this grandular.
        /// </summary>
        public virtual int InactiveNonExpiredPeriodInTicks { get { return -1; } }

        /// <summary>
        /// Description function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return GetType().Name + "(" + SecretName + ")";
        }

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="game"></param>
        public virtual void Initialize(Game game)
        {
            Game = game;
            Security = Game.Domains.Get<SecurityDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            Roles = Game.Domains.Get<RolesDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            Personal = Game.Domains.Get<PersonalDom>();
            TutorialDom = Game.Domains.Get<TutorialDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();

            if (CannotRevealSet == null)
            {
                CannotRevealSet = new HashSet<Character>();
            }
        }

        /// <summary>
        /// IEventUpdateReference implementation... This one is always alive
        /// the act of revealing it serves as death
        /// </summary>
        /// <returns></returns>
        bool IEventUpdateReference.IsAlive()
        {
            return true;
        }

        /// <summary>
        /// Should set by individual secrets with things such as 
        ///     the more cover ups you do on this secret the harder it will be to discover
        ///     if left alone, it will be come more difficult to discover
        /// </summary>
        /// <returns></returns>
        public virtual LazyText GetBaseDifficultyRules()
        {
            return null;
        }

        /// <summary>
        /// Gets the description of the difficulty of discovering the secret
        /// </summary>
        /// <returns></returns>
        public LazyText GetDifficultyRules()
        {
            // This sums the base and cover-up steps without the cap used in
            // EffectiveDiscoveryDifficulty, so the result can go past Never. The comparisons
            // against Never below depend on that.
            SecretDiscoveryDifficulty theNewDifficulty = (SecretDiscoveryDifficulty)((int)BaseDiscoveryDifficulty + NumCoveredUpTimes);
            // The text is only built when cover-ups, hardening or expiry apply. Otherwise only the
            // subclass base text is returned, which may be null.
            if (NumCoveredUpTimes > 0 || (theNewDifficulty != SecretDiscoveryDifficulty.Never && (LastActiveTick != -1 && InactiveHardeningPeriodInTicks != -1) || (LastActiveTick != -1 && InactiveNonExpiredPeriodInTicks != -1)))
            {
                // needsNewLines makes sure a blank line goes only between sections, never before
                // the first one.
                bool needsNewLines = false;
                LazyText text = LazyText.Get();

                LazyText baseText = GetBaseDifficultyRules();
                if (baseText != null)
                {
                    text.Append(baseText);
                    needsNewLines = true;
                }
                if (NumCoveredUpTimes > 0)
                {
                    if (needsNewLines) { text.Append(Environment.NewLine + Environment.NewLine); }
                    needsNewLines = true;
                    text.Append("This secret has been covered up <v>" + NumCoveredUpTimes.ToString() + "</v> time(s)");
                }

                if (InactiveHardeningPeriodInTicks != -1 && InactiveHardeningPeriodInTicks != 0 && theNewDifficulty < SecretDiscoveryDifficulty.Never)
                {
                    if (needsNewLines) { text.Append(Environment.NewLine + Environment.NewLine); }
                    needsNewLines = true;
                    // This is the time left until the next hardening step. With a period of 5 and
                    // 7 idle ticks, 5 - 7 % 5 = 3 turns remain.
                    int ticksLeft = InactiveHardeningPeriodInTicks - (Game.Galaxy.CurrentTime.Tick - LastActiveTick) % InactiveHardeningPeriodInTicks;
                    if (theNewDifficulty == SecretDiscoveryDifficulty.Easy)
                    {
                        text.Append("Will become " + SecurityDom.SecretMediumName + " to discover in <v>" + ticksLeft.ToString() + "</v> turns");
                    }
                    else if (theNewDifficulty == SecretDiscoveryDifficulty.Medium)
                    {
                        text.Append("Will become " + SecurityDom.SecretHardName + " to discover in <v>" + ticksLeft.ToString() + "</v> turns");
                    }
                    else if (theNewDifficulty == SecretDiscoveryDifficulty.Hard)
                    {
                        text.Append("Will become " + SecurityDom.SecretVeryHardName + " to discover in <v>" + ticksLeft.ToString() + "</v> turns");
                    }
                    else if (theNewDifficulty == SecretDiscoveryDifficulty.VeryHard)
                    {
                       text.Append("Will become " + SecurityDom.SecretUndiscoverableName + " in <v>" + ticksLeft.ToString() + "</v> turns");
                    }
                }

                if (InactiveNonExpiredPeriodInTicks != -1 && InactiveNonExpiredPeriodInTicks != 0)
                {
                    if (needsNewLines) { text.Append(Environment.NewLine + Environment.NewLine); }
                    needsNewLines = true;
                    // This is computed the same way as the hardening countdown, with the remainder
                    // taken against the expiry period.
                    int ticksLeft = InactiveNonExpiredPeriodInTicks - (Game.Galaxy.CurrentTime.Tick - LastActiveTick) % InactiveNonExpiredPeriodInTicks;
                    text.Append("Will be completely forgotten in <v>" + ticksLeft.ToString() + "</v> turns");
                }
                    
                return text;
            }
            return GetBaseDifficultyRules();
        }

        /// <summary>
        /// Should be overridden by sub classes to return parameters for a method call with parsed text
        /// </summary>
        /// <returns></returns>
        protected virtual Dictionary<string, object> GetParameterDictionary() { return new Dictionary<string, object>(); }

        #region General Secret Logic

        /// <summary>
        /// Prevents a character from revealing a secret
        /// </summary>
        /// <param name="character"></param>
        public void TrackAsCannotReveal(Character character)
        {
            // Characters in this set can never reveal the secret. Revealed returns silently for
            // them, and CanReveal returns false.
            CannotRevealSet.Add(character);
        }

        /// <summary>
        /// Determines if a character can reveal the secret
        /// </summary>
        /// <param name="character"></param>
        public bool CanReveal(Character character)
        {
            return IsRevealable && !CannotRevealSet.Contains(character);
        }

        /// <summary>
        /// Becomes aware by any means
        ///     Sets the character to be aware
        /// This is DIFFERENT than Revealed because Revealed is explicity about when it is released
        /// this maintains the secret to remain secret, but the character is "aware" of the secret
        /// </summary>
        /// <param name="character"></param>
        public void BecomeAware(Character character)
        {
            // Callers must check both conditions before calling. Calling this for an already aware
            // character, or after the secret is revealed, breaks this assertion.
            Error.Assert(!IsRevealed && !_AwareCharacterList.Contains(character));
            EventUpdate update = Game.Events.OpenUpdate("SecuritySys.SecretBecomeAwareUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(character.Location);
            update.AddRelatedCharacter(character, "BecomeAwareCharacter");
            update.AddRelatedCharacters(PerpetratorList, MinimumImportance.PlayerOnly);
            update.SetParameter("Secret", this);
            // The update stays hidden until Revealed unhides every tracked update, so awareness is
            // not shown early.
            update.IsHidden = true;

            // The update has to be tracked before it closes, so a later reveal can unhide it.
            TrackRevealableUpdate(update);

            MakeAware(character, update);
            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Hook for extension
        /// </summary>
        /// <param name="character"></param>
        /// <param name="containingUpdate"></param>
        protected virtual void BecomeAwareExt(Character character, EventUpdate containingUpdate) { }

        #endregion

        #region Discovery Logic

        /// <summary>
        /// This method should be run when Security discovers a secret
        /// what your house's security institution actually discovers a secret
        /// BEWARE: ACTUAL SECURITY DISCOVERY SHOULD NEVER OCCUR FOR THE PLAYER'S HOUSE
        /// </summary>
        /// <param name="character"></param>
        public void SecurityDiscovery(Character character)
        {
            Error.Assert(!IsRevealed);
            if (Game.TutorialStateManager.IsUnlocked(TutorialLock.SecretDiscovery))
            {
                Character head = character.GetCurrentHead();
                // If the head of the house already knows, or is a perpetrator, there is no new
                // discovery event. The discovering character just becomes aware.
                if (_AwareCharacterList.Contains(head) || _PerpetratorList.Contains(head))
                {
                    if (!_AwareCharacterList.Contains(character))
                    {
                        BecomeAware(character);
                    }
                    return;
                }

                if (head.IsPlayerCharacter())
                {
                    TutorialDom.EnsureShown<SecretsTutorial>();
                }

                EventUpdate update = Game.Events.OpenUpdate("SecuritySys.SecretDiscoveredBySecurityUpdate",
                    ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetLocation(character.Location);
                update.AddRelatedCharacter(character, "DiscoveringCharacter");
                // If the reveal visibility is player-only and the head is the player, the head is
                // not attached to the update.
                if (RevealedVisibility != MinimumImportance.PlayerOnly || !head.IsPlayerCharacter())
                {
                    update.AddRelatedCharacter(head, "CurrentHead");
                }
                update.AddRelatedCharacters(PerpetratorList, MinimumImportance.PlayerOnly);
                update.SetParameter("Secret", this);
                update.IsHidden = true;

                TrackRevealableUpdate(update);

                // When the player is a perpetrator and another house finds out, the update
                // switches to the "NonPC" description and passes the player as "PC".
                if (!head.IsPlayerCharacter() && PerpetratorList.Contains(Game.PlayerCharacter))
                {
                    update.SetParameter("PC", Game.PlayerCharacter);
                    update.ClearDescription();
                    update.AddDescription("NonPC");
                }

                // Each character is checked separately, because the discovering character and the
                // head can be the same character, or either one can already be aware.
                if (!_AwareCharacterList.Contains(character))
                {
                    MakeAware(character, update);
                }
                if (!_AwareCharacterList.Contains(head))
                {
                    MakeAware(head, update);
                }

                Game.Events.CloseUpdate(update);
            }
        }


        /// <summary>
        /// Dead characters are skipped, so they are never added to the aware list or given the
        /// secret.
        /// </summary>
        void MakeAware(Character character, EventUpdate containingUpdate)
        {
            if (character.IsAlive())
            {
                // The character's own secret record, the aware list, and visibility of the
                // perpetrators and victims must all be updated together. RemoveThisSecret later
                // undoes the record for everyone in the aware list.
                character.Get<CharacterSecrets>().AddKnownSecret(this);
                _AwareCharacterList.Add(character);
                VisibilityDom.EnsureAwarenessOf(character, _PerpetratorList);
                VisibilityDom.EnsureAwarenessOf(character, VictimList);

                BecomeAwareExt(character, containingUpdate);
            }
        }

        #endregion

        /// <summary>
        /// Whenever a secret is revealed
        /// </summary>
        /// <param name="revealingCharacter">The character that actually reveals the secret, can be null</param>
        public void Revealed(Character revealingCharacter)
        {
            // A blocked or unrevealable reveal returns without doing anything, before the
            // assertion and before any update is opened.
            if (!IsRevealable || (revealingCharacter != null && CannotRevealSet.Contains(revealingCharacter)))
            {
                return;
            }

            Error.Assert(!IsRevealed);
            RevealedTime = Game.Galaxy.CurrentTime;
            EventUpdate update = Game.Events.OpenUpdate(revealingCharacter == null ? "SecuritySys.SecretRevealedUpdate.NonSpecific" : "SecuritySys.SecretRevealedUpdate",
                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            if (revealingCharacter != null)
            {
                update.AddRelatedCharacter(revealingCharacter, "RevealingCharacter");
                update.SetLocation(revealingCharacter.Location);
            }
            else
            {
                // With no revealing character, the location is taken from the first perpetrator,
                // so at least one perpetrator must be tracked.
                update.SetLocation(_PerpetratorList[0].Location);
            }
            update.AddRelatedCharacters(PerpetratorList, RevealedVisibility);
            update.AddRelatedCharacters(VictimList, RevealedVisibility);
            update.SetParameter("Secret", this);

            // The flag is set before RevealedExt runs and before any TrackRevealableUpdate calls,
            // so updates tracked after this point are shown right away instead of being stored.
            IsRevealed = true;

            //First reveal all the revealable updates
            foreach (EventUpdate u in RevealableUpdateList)
            {
                // Hidden updates are unhidden before the references are cleared in
                // RemoveThisSecret. Reversing that order would leave them hidden.
                u.IsHidden = false;
            }

            //After we reveal everything, make sure everyone generally aware
            using (PooledList<Character> charactersToMakeAware = PooledList<Character>.Get(_PerpetratorList.Count + VictimList.Count))
            {
                // This pooled list has an initial capacity of 1000 for the characters who know any
                // perpetrator or victim. A character may be added more than once.
                using (PooledList<Character> charactersThatKnowPeopleInDisgrace = PooledList<Character>.Get(1000))
                {
                    //Add the update to know PER and VIC
                    MemoryHelper.AddFromList(charactersToMakeAware, _PerpetratorList);
                    MemoryHelper.AddFromList(charactersToMakeAware, VictimList);

                    //Add everyone alive that knows about PER and VIC
                    for (int i = 0; i < _PerpetratorList.Count; i++)
                    {
                        _PerpetratorList[i].AppendLivingCharactersThatKnowThis(charactersThatKnowPeopleInDisgrace);
                    }
                    for (int i = 0; i < VictimList.Count; i++)
                    {
                        VictimList[i].AppendLivingCharactersThatKnowThis(charactersThatKnowPeopleInDisgrace);
                    }

                    // Everyone who knows a perpetrator or victim now becomes aware of all of them.
                    VisibilityDom.EnsureAwarenessOf(charactersThatKnowPeopleInDisgrace, charactersToMakeAware);
                }
            }

            //If someone revealed this secret, emotions kick in, but only if he did it (not if it revealed itself such as a rebellion)
            if (revealingCharacter != null && !_PerpetratorList.Contains(revealingCharacter))
            {
                // The revealer is weighted as the responsible party with a weight of 2.
                List<ResponsibleParty> reasons = new List<ResponsibleParty>() { new ResponsibleParty(revealingCharacter, 2f) };
                foreach (Character victim in VictimList)
                {
                    if (victim.IsAlive())
                    {
                        EmotionDom.AddEventEmotion(update, "Security.SecretRevealedEmotion", victim, reasons, 1f);
                    }
                }
            }

            // Subclass reveal logic runs while the update is still open and before references are
            // removed, so it can still see the perpetrators and aware characters.
            RevealedExt(revealingCharacter, update);

            //Now perform the clean up
            RemoveThisSecret();

            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// This removes all references to this secret from all other objects
        /// </summary>
        public void RemoveThisSecret()
        {
            for (int i = 0; i < RevealableUpdateList.Count; i++)
            {
                // This drops the reference from each tracked update. Since IsAlive always returns
                // true, this removal is what ends the link.
                RevealableUpdateList[i].RemoveReference(this);
            }
            foreach (Character pChar in _PerpetratorList)
            {
                pChar.Get<CharacterSecrets>().RemoveSecret(this);
            }
            foreach (Character pChar in _AwareCharacterList)
            {
                CharacterSecrets charSecrets = pChar.Get<CharacterSecrets>();
                // Aware characters may have no CharacterSecrets component, so null is allowed
                // here. Perpetrators are not checked the same way.
                if (charSecrets != null)
                {
                    charSecrets.RemoveKnownSecret(this);
                }
            }
        }

        /// <summary>
        /// For extension by subclasses
        /// </summary>
        /// <param name="revealingCharacter"></param>
        /// <param name="containingUpdate"></param>
        protected virtual void RevealedExt(Character revealingCharacter, EventUpdate containingUpdate) { }

        /// <summary>
        /// Appends the outcomes of the moral acts that revealing this secret would have other
        /// commit, without triggering them
        /// </summary>
        public virtual void AppendOutcomes(Character other, List<MoralActOutcome> list) { }

        /// <summary>
        /// Tracks a character as aware without the usual awareness handling
        /// </summary>
        /// <param name="character"></param>
        protected void TrackAbnormallyAwareCharacter(Character character)
        {
            // This adds the character to the aware list only. It does not update the character's
            // known secrets, visibility, or call BecomeAwareExt.
            if (!_AwareCharacterList.Contains(character))
            {
                _AwareCharacterList.Add(character);
                return;
            }

            Log.Warn(character.ToString() + " is already aware of {" + ToString() + "}");
        }

        /// <summary>
        /// Track a character as a perpetrator and as aware of this secret
        /// </summary>
        /// <param name="character"></param>
        public void TrackPerpetrator(Character character)
        {
            // Perpetrators are always also in the aware list. Duplicates are logged as warnings
            // instead of being added twice.
            if (!_PerpetratorList.Contains(character))
            {
                _PerpetratorList.Add(character);
            }
            else { Log.Warn(character.ToString() + " is already a perpetrator in {" + ToString() + "}"); }

            if (!_AwareCharacterList.Contains(character))
            {
                _AwareCharacterList.Add(character);
            }
            else { Log.Warn(character.ToString() + " is already aware of {" + ToString() + "}"); }
        }

        /// <summary>
        /// Tracks a victim
        /// </summary>
        /// <param name="character"></param>
        public void TrackVictim(Character character)
        {
            if (!VictimList.Contains(character))
            {
                VictimList.Add(character);
            }
            else { Log.Warn(character.ToString() + " is already a victim in {" + ToString() + "}"); }
        }
        /// <summary>
        /// Removes a victim
        /// </summary>
        /// <param name="character"></param>
        protected void RemoveVictim(Character character)
        {
            if (!VictimList.Remove(character)) { Log.Warn(character.ToString() + " was not a victim in {" + ToString() + "}"); }
        }

        /// <summary>
        /// Every secret has the ability to track revealable updates such that i can un-"seen" the update
        /// if the secret is revealed... This defers the logging of those "hidden" updates until the secret
        /// is unveiled.  Use this to track any updates related to a secret but are unobvious until someone identifies
        /// the secret
        /// </summary>
        /// <param name="update"></param>
        public void TrackRevealableUpdate(EventUpdate update)
        {
            // After a reveal there is nothing left to defer, so the update is unhidden right away
            // instead of being tracked.
            if (IsRevealed)
            {
                update.IsHidden = false;
            }
            else
            {
                RevealableUpdateList.Add(update);
                update.AddReference(this);
            }
        }
        #region Discovery Logic

        /// <summary>
        /// Should be called whenever is time to check if someone becomes aware of a secret before a character's turn
        /// </summary>
        /// <param name="character"></param>
        public void PreTurnDiscoveryCheck(Character character)
        {
            // Discovery by an acquaintance is rolled first. The house security check only runs if
            // nobody who knows the character becomes aware.
            if (EffectiveDiscoveryDifficulty != SecretDiscoveryDifficulty.Never && Game.TutorialStateManager.IsUnlocked(TutorialLock.SecretDiscovery))
            {
                Character charToBecomeAware = IdentifyWhoIfAnyoneBecomesAware(character);
                if (charToBecomeAware != null)
                {
                    BecomeAware(charToBecomeAware);
                }
                else
                {
                    PreTurnDiscoveryCheckInternal(character);
                }
            }
        }

        /// <summary>
        /// The actual per turn check for "become aware"
        /// </summary>
        /// <param name="character"></param>
        void PreTurnDiscoveryCheckInternal(Character character)
        {
            // The check is made against the hosting house, which can differ from the character's
            // own house.
            House hostingHouse = character.Get<CharacterCore>().HostingHouse;

            //The heads of house don't check this explicitly, they are checked when turn is a standard (before other chars) or is the head character themselves
            if (character.House != hostingHouse || !character.IsHead())
            {
                //Check to see if the secret is discovered
                if (Game.Random.NextFloat() < Security.GetProbabilityOfDiscoveringSecret(hostingHouse, this.PerpetratorList, this.EffectiveDiscoveryDifficulty))
                {
                    //Become aware by house security
                    Character sec = Roles.GetCouncilMember(hostingHouse, HouseRole.Security);
                    // If security is missing or already aware, the head is tried instead through
                    // BecomeAware. That path skips the security discovery event.
                    if (sec != null && !_AwareCharacterList.Contains(sec))
                    {
                        SecurityDiscovery(sec);
                    }
                    else
                    {
                        //Become aware by the head of house if there is not security in the house
                        Character head = hostingHouse.GetCurrentHead();
                        if (!_AwareCharacterList.Contains(head))
                        {
                            BecomeAware(head);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Identifies the character that becomes aware (if anyone)
        /// first IsAlive and IsAdult then is who's ever gonna become aware
        /// </summary>
        /// <param name="owningCharacter"></param>
        Character IdentifyWhoIfAnyoneBecomesAware(Character owningCharacter)
        {
            // Each acquaintance rolls independently, and the first success wins. The order of the
            // relationships affects who is chosen but not the overall chance.
            foreach (CharacterRelationship rel in RelationshipsDom.GetReverseRelationshipsFromLiving(owningCharacter))
            {
                if (rel.SourceCharacter.IsAdult() && !_AwareCharacterList.Contains(rel.SourceCharacter))
                {
                    float chance = Security.GetProbabilityOfDiscoveringSecret(rel, this.EffectiveDiscoveryDifficulty);
                    if (Game.Random.NextFloat() < chance)
                    {
                        return rel.SourceCharacter;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Calculates the probability, per perpetrator, that a character who knows them becomes aware of the secret
        /// </summary>
        /// <param name="probByPerpetratorList"></param>
        /// <returns></returns>
        public void CalculateProbabilityThatSomeoneBecomesAware(IList<float> probByPerpetratorList)
        {
            probByPerpetratorList.Clear();
            for (int x = 0; x < _PerpetratorList.Count; x++)
            {
                Character perp = _PerpetratorList[x];
                float notProb = 1f;
                foreach (CharacterRelationship rel in RelationshipsDom.GetReverseRelationshipsFromLiving(perp))
                {
                    if (rel.SourceCharacter.IsAdult() && !_AwareCharacterList.Contains(rel.SourceCharacter))
                    {
                        float ourProb = Security.GetProbabilityOfDiscoveringSecret(rel, this.EffectiveDiscoveryDifficulty);
                        // The chance that at least one acquaintance finds out is 1 minus the
                        // product of their misses. For example, 0.2 and 0.5 give 1 - 0.8 * 0.5 =
                        // 0.6.
                        notProb *= 1f - ourProb;
                    }
                }

                // One entry is added per perpetrator, in the same order as PerpetratorList.
                // GetChanceText depends on that order.
                probByPerpetratorList.Add(1f - notProb);
            }
        }

        /// <summary>
        /// Calculates the Probability that the secret will be discoved by investigation process
        /// </summary>
        /// <param name="houseList"></param>
        /// <param name="probabilityList"></param>
        public void CalculateProbabilitiesOfInvestigatingHouses(IList<House> houseList, IList<float> probabilityList)
        {
            houseList.Clear();
            probabilityList.Clear();

            for (int x = 0; x < _PerpetratorList.Count; x++)
            {
                Character perp = _PerpetratorList[x];

                House hostingHouse = perp.Get<CharacterCore>().HostingHouse;

                //The heads of house don't check this explicitly, they are checked when turn is a standard (before other chars) or is the head character themselves
                if (perp.House != hostingHouse || !perp.IsHead())
                {
                    //Check to see if the secret is discovered
                    float ourProb = Security.GetProbabilityOfDiscoveringSecret(hostingHouse, this.PerpetratorList, this.EffectiveDiscoveryDifficulty);

                    // Perpetrators hosted by the same house are merged into one entry, combined as
                    // independent chances, so each house appears only once.
                    int index = houseList.IndexOf(hostingHouse);
                    if (index == -1)
                    {
                        houseList.Add(hostingHouse);
                        probabilityList.Add(ourProb);
                    }
                    else
                    {
                        // For example, 0.3 and 0.5 combine to 1 - 0.7 * 0.5 = 0.65.
                        probabilityList[index] = 1f - ((1f - probabilityList[index]) * (1f - ourProb));
                    }
                }
            }
        }
        #endregion

        #region ITextAppendable Members

        void ITextAppendable.AppendTo(LazyText text, TextContext context)
        {
            // The description text is looked up by the key SecretName + ".Description", with the
            // parameters supplied by the subclass.
            Game.ParsingManager.AppendParsedTextByKey(SecretName + ".Description", GetParameterDictionary(), context, text);
        }

        #endregion

        /// <summary>
        /// This should be called whenever the secret is doing something that indicates that cover ups are valid
        /// </summary>
        public void MarkInactive()
        {
            // Only the first call sets the idle start, so later calls do not reset the hardening
            // or expiry timers.
            if (LastActiveTick == -1)
            {
                LastActiveTick = Game.Galaxy.CurrentTime.Tick;
            }
        }

        /// <summary>
        /// Should be called whenever you do a cover up action on this action to make the secret more secret
        /// </summary>
        public void CoverUp()
        {
            NumCoveredUpTimes++;
        }

        /// <summary>
        /// Gets the "Chance To Become Discoved" Text
        /// </summary>
        public LazyText GetChanceText()
        {
            LazyText text = LazyText.Get();

            using (PooledList<float> probForChars = PooledList<float>.Get(8))
            {
                using (PooledList<House> housesInvestigating = PooledList<House>.Get(32))
                {
                    float probOfDiscoveryThisTurn = Game.Domains.Get<SecurityDom>().CalculateProbabilityOfDiscovery(this);

                    LazyText chanceText = LazyText.Get("Chance of Being Discovered This Turn" + Environment.NewLine);
                    CalculateProbabilityThatSomeoneBecomesAware(probForChars);
                    for (int x = 0; x < PerpetratorList.Count; x++)
                    {
                        chanceText.Append(Environment.NewLine).AppendPositive(probForChars[x] * 100, 1, "%").Append(" by characters that know ", PerpetratorList[x]);
                    }

                    // The same float list is reused. The method clears it before filling it with
                    // house chances, after the per-perpetrator lines have already been written.
                    CalculateProbabilitiesOfInvestigatingHouses(housesInvestigating, probForChars);
                    for (int x = 0; x < probForChars.Count; x++)
                    {
                        chanceText.Append(Environment.NewLine).AppendPositive(probForChars[x] * 100, 1, "%").Append(" by security team of ", housesInvestigating[x]);
                    }

                    // The overall line is only shown when there is more than one source of
                    // discovery.
                    if (PerpetratorList.Count() + probForChars.Count() > 1)
                    {
                        chanceText.Append(Environment.NewLine + Environment.NewLine).AppendColorCoded(probOfDiscoveryThisTurn * 100, 1, "%").Append(" Overall (not a sum)");
                    }
                    // Very small chances are shown as "Never" so the expected interval below does
                    // not blow up.
                    if (probOfDiscoveryThisTurn <= 0.0001f)
                    {
                        chanceText.Append(Environment.NewLine + "Never");
                    }
                    else
                    {
                        // The expected interval is 1/p rounded to two significant digits and at
                        // least 1. For example, p = 0.037 gives 27.03, which rounds to 27 turns.
                        int roundedFreq = Math.Max(1, (int)Math.Round(ExtraMath.RoundToSignificantDigits(1 / probOfDiscoveryThisTurn, 2)));
                        chanceText.Append(Environment.NewLine + "Once in ").AppendPositive("~", roundedFreq).Append(" turns");
                    }

                    text.Append(
                        new SimpleTextElement(
                            (probOfDiscoveryThisTurn * 100).ToString("n1") + "%", chanceText));
                }
            }

            return text;
        }
    }
}
