/*
 * Models one character as an entity that holds family links, marriages, relationships, a location,
 * a house and a role. It keeps a timestamped snapshot history so that house, last name, last
 * spouse, divorce state, role and location can be read for past times. Setters for those
 * snapshotted fields change the live value and then call TakeHistoricalSnapshot, while Reset and
 * ResetLastName clear the history and restart it from the current time. Relationships are stored
 * in both directions, and after loading OnRetrieved rebuilds the lookup dictionary and both
 * known-character lists from the two persisted relationship lists. Name rendering chooses between
 * live state, a requested past time and the time of death, and shows rank-based placeholders
 * instead of real names when the player character is not aware of this character.
 */
namespace Telmetra.StarDynasties.Engine
{
    using Data.Entities;
    using DiplomacySys;
    using DomainComponentModel;
    using Memory;
    using Memory.Collections;
    using Persistence;
    using Relationships;
    using Simulation.Core;
    using Simulation.Politics;
    using Simulation.Roles;
    using System;
    using System.Collections.Generic;
    using Text;
    using Views;

    /// <summary>
    /// Represents a single character in the universe.
    /// </summary>
    internal class Character : Entity, ITextAppendable, IRetrievedHandler
    {
        #region Public Constants

        /// <summary>
        /// The max expected amount of known characters.
        /// </summary>
        public const int MaxExpectedKnownCharacters = 1024;

        /// <summary>
        /// The max expected amount of spouses.
        /// </summary>
        public const int MaxExpectedSpouses = 16;

        #endregion

        #region Private Member Variables

        /// <summary>
        /// Not persisted; Loaded fetches it from the game's domain registry, and
        /// DecayRelationshipApprovals passes it on to the per-tick relationship update.
        /// </summary>
        private EmotionDom EmotionDom;

        /// <summary>
        /// Lookup from target character to this character's relationship with them. It is not
        /// persisted: OnRetrieved rebuilds it from _RelationshipList, and AddRelationship writes to
        /// it alongside the lists.
        /// </summary>
        private Dictionary<Character, CharacterRelationship> CharacterRelationshipDictionary;

        /// <summary>
        /// Persisted key/value store behind SetAdditionalValue, GetAdditionalValue and
        /// IsAdditionalValueDefined.
        /// </summary>
        [PersistableField]
        private PersistableDictionary<string, object> AdditionalDataDictionary;

        /// <summary>
        /// Characters this one knows; not persisted, rebuilt in OnRetrieved from the targets of
        /// _RelationshipList.
        /// </summary>
        private PooledEnumeratorList<Character> _KnownCharacterList;

        /// <summary>
        /// Characters that know this one; not persisted, rebuilt in OnRetrieved from the sources of
        /// _ReverseRelationshipList, and appended to by another character's AddRelationship.
        /// </summary>
        private PooledEnumeratorList<Character> _CharactersThatKnowThisList;

        /// <summary>
        /// Relationships this character holds toward others, persisted through
        /// RelationshipList_Persistence.
        /// </summary>
        private PooledEnumeratorList<CharacterRelationship> _RelationshipList;

        /// <summary>
        /// Relationships other characters hold toward this one; filled from the other side when
        /// they call AddRelationship with this character as target.
        /// </summary>
        private PooledEnumeratorList<CharacterRelationship> _ReverseRelationshipList;

        private PooledEnumeratorList<Character> _ChildList;

        /// <summary>
        /// Live spouse list in order of addition; its last element is what each snapshot records as
        /// LastSpouse.
        /// </summary>
        private PooledEnumeratorList<Character> _SpouseList;

        /// <summary>
        /// History of CharacterSnapshot values written by TakeHistoricalSnapshot and read by the
        /// AtTime and WasBetween queries.
        /// </summary>
        [PersistableField]
        private SnapshotCollection<CharacterSnapshot> SnapshotCollection;

        #endregion

        #region Public Member Properties

        /// <summary>
        /// Gets the relationships module.
        /// </summary>
        internal RelationshipsDom RelationshipsDom { get; private set; }

        /// <summary>
        /// Gets the contact module.
        /// </summary>
        internal Relationships.Contact.ContactDom ContactDom { get; private set; }

        /// <summary>
        /// Gets the children of this character.
        /// </summary>
        public IList<Character> ChildList { get; private set; }

        /// <summary>
        /// Gets the spouses of this character.
        /// </summary>
        public IList<Character> SpouseList { get; private set; }

        /// <summary>
        /// Gets the characters this character knows.
        /// </summary>
        public IList<Character> KnownCharacterList { get; private set; }

        /// <summary>
        /// Gets the characters that know this character.
        /// </summary>
        public IList<Character> CharactersThatKnowThisList { get; private set; }

        /// <summary>
        /// Gets the list of relationships with other characters.
        /// </summary>
        public IList<CharacterRelationship> RelationshipList { get; private set; }

        /// <summary>
        /// Gets the list of relationships other characters have with this character.
        /// </summary>
        public IList<CharacterRelationship> ReverseRelationshipList { get; private set; }

        /// <summary>
        /// The character's first name.
        /// </summary>
        [PersistableProperty]
        public string FirstName { get; private set; }

        /// <summary>
        /// The character's last name.
        /// </summary>
        [PersistableProperty]
        internal string LastName { get; private set; }

        /// <summary>
        /// The character's sex.
        /// </summary>
        [PersistableProperty]
        public BiologicalSex Sex { get; private set; }

        /// <summary>
        /// The time the character was born.
        /// </summary>
        [PersistableProperty]
        public WorldTime BirthDate { get; private set; }

        /// <summary>
        /// The time the character died. Is not set if the character is alive.
        /// </summary>
        [PersistableProperty]
        internal WorldTime DeathDate { get; private set; }

        /// <summary>
        /// The character's father. May be null.
        /// </summary>
        [PersistableProperty]
        public Character Father { get; private set; }

        /// <summary>
        /// The character's mother. May be null.
        /// </summary>
        [PersistableProperty]
        public Character Mother { get; private set; }

        /// <summary>
        /// Gets the number of action points (AP) this character has remaining this turn.
        /// </summary>
        [PersistableProperty]
        public int ActionPoints { get; private set; }

        /// <summary>
        /// Returns the house this character belongs to. Could be the house of the character's father.
        /// </summary>
        [PersistableProperty]
        public House House { get; private set; }

        /// <summary>
        /// Returns the current star system this character is located in.
        /// </summary>
        [PersistableProperty]
        public StarSystem Location { get; private set; }

        /// <summary>
        /// True if this character is divorced and thus no longer seeking a new spouse.
        /// </summary>
        [PersistableProperty]
        public bool IsDivorced { get; private set; }

        /// <summary>
        /// Gets the member that describes what role this character plays in their house.
        /// </summary>
        [PersistableProperty]
        public HouseRole? Role { get; private set; }

        /// <summary>
        /// Gets or sets the persistable <see cref="ChildList"/>.
        /// </summary>
        [PersistableProperty]
        IEnumerable<Character> ChildList_Persistence
        {
            // Hands the backing list itself to persistence, not the read-only ChildList view.
            get
            {
                return this._ChildList;
            }
            set
            {
                // Loading replaces the backing list with a new one built from the stored sequence,
                // so the read-only views are taken in Loaded from whatever list is present when it
                // runs.
                this._ChildList = new PooledEnumeratorList<Character>(value);
            }
        }

        /// <summary>
        /// Gets or sets the persistable <see cref="SpouseList"/>.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<Character> SpouseList_Persistence
        {
            get
            {
                return _SpouseList;
            }
            set
            {
                // Same replacement pattern as the child list; the live spouse order comes back in
                // the stored order.
                _SpouseList = new PooledEnumeratorList<Character>(value);
            }
        }

        /// <summary>
        /// Gets or sets the persistable <see cref="RelationshipList"/>.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<CharacterRelationship> RelationshipList_Persistence
        {
            get
            {
                return _RelationshipList;
            }
            set
            {
                // The restored relationship list is the source OnRetrieved uses to rebuild the
                // dictionary and the known list.
                _RelationshipList = new PooledEnumeratorList<CharacterRelationship>(value);
            }
        }

        /// <summary>
        /// Gets or sets the persistable <see cref="ReverseRelationshipList"/>.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<CharacterRelationship> ReverseRelationshipList_Persistence
        {
            get
            {
                return _ReverseRelationshipList;
            }
            set
            {
                // The restored reverse list is the source OnRetrieved uses to rebuild the list of
                // characters that know this one.
                _ReverseRelationshipList = new PooledEnumeratorList<CharacterRelationship>(value);
            }
        }

        #endregion

        #region CTOR

        /// <summary>
        /// Constructors character.
        /// </summary>
        internal Character(
            Game game,
            WorldTime birthDate,
            BiologicalSex sex,
            Character father,
            Character mother)
            : base(game)
        {
            // initialize object stuff
            _ChildList = new PooledEnumeratorList<Character>();
            // All backing collections are created before Reset, because Reset adds this character
            // to its parents' child lists and takes a snapshot that reads _SpouseList.
            _SpouseList = new PooledEnumeratorList<Character>();
            AdditionalDataDictionary = new PersistableDictionary<string, object>();

            // Starts empty; entries are added only through AddRelationship.
            CharacterRelationshipDictionary = new PersistableDictionary<Character, CharacterRelationship>();
            _KnownCharacterList = new PooledEnumeratorList<Character>();
            _CharactersThatKnowThisList = new PooledEnumeratorList<Character>();
            _RelationshipList = new PooledEnumeratorList<CharacterRelationship>();
            _ReverseRelationshipList = new PooledEnumeratorList<CharacterRelationship>();

            // The history starts empty here and receives its first entry when Reset takes a
            // snapshot.
            SnapshotCollection = new SnapshotCollection<CharacterSnapshot>(true);

            // Father and Mother are still null at this point, so Reset has no previous parents to
            // unlink and only links to the new ones.
            Reset(
                birthDate,
                sex,
                father,
                mother);

            // Runs last so the domain references and read-only list views exist before the
            // character is used.
            Loaded();
        }

        #endregion

        /// <summary>
        /// Resets this character with the specified parameters and randomly regenerated first and last name.
        /// </summary>
        public void Reset(
            WorldTime birthDate,
            BiologicalSex sex,
            Character father,
            Character mother,
            string lastName = null,
            string firstName = null)
        {
            // unlink from previous parents
            if (this.Father != null)
            {
                // Unlinking from the old parents first keeps a reset character from staying in a
                // former parent's ChildList.
                this.Father.RemoveChild(this);
            }
            if (this.Mother != null)
            {
                this.Mother.RemoveChild(this);
            }

            // set parameters
            this.BirthDate = birthDate;
            this.Sex = sex;
            this.Father = father;
            this.Mother = mother;

            // link to new parents
            if (this.Father != null)
            {
                // Each non-null parent gets this character appended to its child list; a null
                // parent is skipped.
                this.Father.AddChild(this);
            }
            if (this.Mother != null)
            {
                this.Mother.AddChild(this);
            }

            // name the character appropriately
            if (firstName != null)
            {
                this.FirstName = firstName;
            }
            else
            {
                // A generated first name depends on Sex, which is why Sex is assigned above before
                // this call.
                this.RandomizeFirstName();
            }
            if (lastName != null)
            {
                this.LastName = lastName;
            }
            else
            {
                // With no explicit last name the mother's is preferred, then the father's, then a
                // generated one; a character with both parents takes the mother's last name.
                if (mother != null)
                {
                    this.LastName = mother.LastName;
                }
                else if (father != null)
                {
                    this.LastName = father.LastName;
                }
                else
                {
                    this.LastName = CharacterNameGenerator.GetLastName(this.Game.Random);
                }
            }

            // History is discarded and restarted with one snapshot at the current time, so later
            // past-time queries see only the reset state.
            this.SnapshotCollection.Clear();
            this.TakeHistoricalSnapshot();
        }

        /// <summary>
        /// Randomly reassigns this character's first name.
        /// </summary>
        public void RandomizeFirstName()
        {
            // Chooses a name from the game's random source for the current Sex; the first name is
            // not recorded in snapshots, so the change shows at every queried time.
            this.FirstName = CharacterNameGenerator.GetFirstName(
                this.Game.Random,
                Sex);
        }

        /// <summary>
        /// Changes the last name of this character. Typically used to coerce naming convention, e.g. to make sure the player character has their house's name.
        /// </summary>
        public void ResetLastName(string lastName)
        {
            // Unlike SetLastName, this clears the history before taking a new snapshot, so the
            // previous last name no longer appears for earlier times.
            this.LastName = lastName;
            this.SnapshotCollection.Clear();
            this.TakeHistoricalSnapshot();
        }

        public override string ToString()
        {
            // Passes forceVisibility, so ToString always gives the real name without checking the
            // player's awareness.
            return this.GetName(true);
        }

        #region Core Methods

        /// <summary>
        /// Fetches the domain modules and builds the public read-only views over the backing lists.
        /// Because the views come from the lists present when this runs, it has to run again after
        /// any backing list is replaced.
        /// </summary>
        internal override void Loaded()
        {
            this.EmotionDom = Game.Domains.Get<EmotionDom>();
            this.RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            this.ContactDom = Game.Domains.Get<Relationships.Contact.ContactDom>();

            this.ChildList = _ChildList.AsReadOnly();
            this.SpouseList = _SpouseList.AsReadOnly();
            this.KnownCharacterList = this._KnownCharacterList.AsReadOnly();
            this.CharactersThatKnowThisList = this._CharactersThatKnowThisList.AsReadOnly();
            this.RelationshipList = this._RelationshipList.AsReadOnly();
            this.ReverseRelationshipList = this._ReverseRelationshipList.AsReadOnly();
        }

        #endregion

        #region Loading

        /// <summary>
        /// After retrieval only the two relationship lists carry relationship state; this rebuilds
        /// the lookup dictionary and both known-character lists from them. Two forward
        /// relationships toward A and B give a dictionary keyed by A and B and a known list of [A,
        /// B].
        /// </summary>
        void IRetrievedHandler.OnRetrieved()
        {
            this.CharacterRelationshipDictionary = new Dictionary<Character, CharacterRelationship>();
            this._KnownCharacterList = new PooledEnumeratorList<Character>();
            this._CharactersThatKnowThisList = new PooledEnumeratorList<Character>();

            for (int i = 0; i < _RelationshipList.Count; i++)
            {
                // Indexer assignment means a second relationship with the same target overwrites
                // the dictionary entry, while the known list still gets that target added again.
                this.CharacterRelationshipDictionary[_RelationshipList[i].TargetCharacter] = _RelationshipList[i];
                this._KnownCharacterList.Add(_RelationshipList[i].TargetCharacter);
            }

            for (int i = 0; i < _ReverseRelationshipList.Count; i++)
            {
                // The characters that know this one are the source sides of the reverse
                // relationships.
                this._CharactersThatKnowThisList.Add(_ReverseRelationshipList[i].SourceCharacter);
            }
        }

        #endregion

        #region ITextElement Implementation

        /// <summary>
        /// Builds the name in a pooled TextBuilder and appends it as one element tied to this
        /// character's view, so the whole name forms a single element in the output.
        /// </summary>
        public void AppendTo(LazyText text, TextContext context)
        {
            using (TextBuilder innerText = TextBuilder.Get())
            {
                // A dead character asked about without a time is named as of one sub-tick before
                // death: death at tick 120 sub-tick 3 gives a lookup time of tick 120 sub-tick 2.
                if (context.AtTime == null && !this.IsAlive())
                {
                    this.AppendNameAtTime(
                        innerText,
                        new TextContext(
                            forceVisibility: context.ForceVisibility,
                            atTime: new WorldTime(DeathDate.Tick, DeathDate.SubTick - 1)));
                }
                else
                {
                    // Other cases go through AppendName, which itself handles a set DeathDate and
                    // a requested past time.
                    this.AppendName(innerText, context);
                }

                text.Append(PooledTextElement.Get(innerText.ToString(), this.Game.ViewManager.GetView<CharacterView>(this)));
            }
        }

        #endregion

        #region Relationships

        /// <summary>
        /// Updates both sides: this character's dictionary, known list and forward list, then the
        /// target's reverse list and knower list. Calling it twice for the same target replaces the
        /// dictionary entry but appends to all four lists again.
        /// </summary>
        public void AddRelationship(Character targetCharacter, CharacterRelationship relationship)
        {
            this.CharacterRelationshipDictionary[targetCharacter] = relationship;
            this._KnownCharacterList.Add(targetCharacter); // note that this character knows the target character
            this._RelationshipList.Add(relationship); // add target character to self's relationship list
            targetCharacter._ReverseRelationshipList.Add(relationship); // add self to target character's reverse relationship list
            // The knower recorded on the target is relationship.SourceCharacter, not this, so the
            // relationship object decides who is listed.
            targetCharacter._CharactersThatKnowThisList.Add(relationship.SourceCharacter); // note that the target character now knows this character
        }

        /// <summary>
        /// Returns null when no relationship with the target exists, which IsAwareOf relies on.
        /// </summary>
        public CharacterRelationship GetRelationship(Character targetCharacter)
        {
            CharacterRelationship relationship;
            this.CharacterRelationshipDictionary.TryGetValue(targetCharacter, out relationship);
            return relationship;
        }

        public void DecayRelationshipApprovals()
        {
            // Hands every relationship in the dictionary, with the relationships and emotion
            // domains, to the static pre-tick update.
            CharacterRelationship.PreTickUpdate(this.RelationshipsDom, this.EmotionDom, this.CharacterRelationshipDictionary.Values);
        }

        public bool IsAwareOf(Character targetCharacter)
        {
            // A character is always aware of itself; a null target gives false; otherwise
            // awareness means a relationship toward the target exists.
            return targetCharacter != null && (this == targetCharacter || this.GetRelationship(targetCharacter) != null);
        }

        #endregion

        #region Action Point Management

        public void SetActionPoints(int actionPoints)
        {
            // Negative values are clamped, so a request of -3 stores 0.
            this.ActionPoints = System.Math.Max(0, actionPoints);
        }

        /// <summary>
        /// Emits an AP delta formatted nicely for the player.
        /// </summary>
        public void SetActionPointsLoud(int actionPoints)
        {
            // The delta is taken against the unclamped request: going from 5 to 8 records a gain
            // of 3, and from 5 to -2 records a loss of 7 even though 0 is stored. A delta of zero
            // takes the loss branch with an amount of 0.
            int delta = actionPoints - this.ActionPoints;
            if (delta > 0)
            {
                Game.Events.AddChangeRecord("Core.GainAPRecord", this, delta);
            }
            else
            {
                Game.Events.AddChangeRecord("Core.LoseAPRecord", this, -delta);
            }
            this.SetActionPoints(actionPoints);
        }

        #endregion

        #region Setters

        public void SetDeathDate(WorldTime deathDate)
        {
            // Only sets the value and takes no snapshot; once it is non-null, GetName and
            // AppendName switch to naming as of this date.
            this.DeathDate = deathDate;
        }

        public void SetLastName(string lastName)
        {
            // Appends a snapshot instead of clearing history, so earlier times keep the previous
            // last name.
            this.LastName = lastName;
            this.TakeHistoricalSnapshot();
        }

        #endregion

        #region Parent/Child Methods

        public void AddChild(Character child)
        {
            // Child links are not part of the snapshot history, so no snapshot is taken here or in
            // RemoveChild.
            _ChildList.Add(child);
        }

        public void RemoveChild(Character child)
        {
            _ChildList.Remove(child);
        }

        #endregion

        #region Marriage Methods

        public void AddSpouse(Character spouse)
        {
            // Spouses are appended, so the most recent marriage is the last element, which the
            // snapshot records as LastSpouse.
            _SpouseList.Add(spouse);
            this.TakeHistoricalSnapshot();
        }

        public void RemoveSpouse(Character spouse)
        {
            // After removal the snapshot records whichever spouse is now last, or null if none
            // remain.
            _SpouseList.Remove(spouse);
            this.TakeHistoricalSnapshot();
        }

        public void SetIsDivorced(bool isDivorced)
        {
            this.IsDivorced = isDivorced;
            // Divorce state is snapshotted so WasDivorcedAtTime and AppendSpousesAtTime can replay
            // it.
            this.TakeHistoricalSnapshot();
        }

        public Character GetLastSpouseAtTime(WorldTime atTime)
        {
            // Unlike the location and house queries, a null time is passed straight to the
            // snapshot collection here.
            return this.SnapshotCollection.GetAtTime(atTime).LastSpouse;
        }

        public bool WasDivorcedAtTime(WorldTime atTime)
        {
            return this.SnapshotCollection.GetAtTime(atTime).IsDivorced;
        }

        /// <summary>
        /// Fills the given list, or a pooled one sized by MaxExpectedSpouses when none is passed,
        /// and returns it; a pooled list the caller did not supply becomes the caller's.
        /// </summary>
        public IList<Character> AppendSpousesAtTime(
            WorldTime atTime,
            IList<Character> spouseList = null)
        {
            if (spouseList == null)
            {
                spouseList = PooledList<Character>.Get(MaxExpectedSpouses);
            }

            // With no time or the current time the live spouse list is copied directly instead of
            // replaying history.
            if (atTime == null || atTime.IsTheSameAs(Game.Galaxy.CurrentTime))
            {
                spouseList.AddFromList(this._SpouseList);
            }
            else
            {
                // Otherwise history is replayed from the start, acting only on changes in divorce
                // state and last spouse between snapshots. Snapshots with LastSpouse A, then
                // IsDivorced true, then LastSpouse B give [A], then [], then [B].
                Character lastSpouse = null;
                bool isDivorced = false;
                var records = this.SnapshotCollection.GetSnapshotRecordList();
                for (int i = 0; i < records.Count; i++)
                {
                    // Replay stops at the first snapshot later than atTime, so a snapshot taken
                    // exactly at atTime still counts.
                    if (records[i].Timestamp.IsLaterThan(atTime))
                    {
                        break;
                    }

                    if (records[i].Snapshot.IsDivorced != isDivorced)
                    {
                        isDivorced = records[i].Snapshot.IsDivorced;
                        if (isDivorced && spouseList.Count > 0)
                        {
                            // A switch into divorced drops the most recently added spouse, if any;
                            // this assumes divorce always ends the latest marriage.
                            spouseList.RemoveAt(spouseList.Count - 1);
                        }
                    }

                    if (records[i].Snapshot.LastSpouse != lastSpouse)
                    {
                        lastSpouse = records[i].Snapshot.LastSpouse;
                        // The Contains check keeps a spouse who becomes last again from being
                        // listed twice.
                        if (lastSpouse != null && !spouseList.Contains(lastSpouse))
                        {
                            spouseList.Add(lastSpouse);
                        }
                    }
                }
            }

            return spouseList;
        }

        #endregion

        #region Location

        public void SetLocation(StarSystem targetLocation)
        {
            // Location is snapshotted so GetLocationAtTime and WasLocationBetween can answer for
            // past ticks.
            this.Location = targetLocation;
            this.TakeHistoricalSnapshot();
        }

        public StarSystem GetLocationAtTime(WorldTime atTime)
        {
            // A null time means now and skips the snapshot lookup.
            if (atTime == null)
            {
                return this.Location;
            }
            return this.SnapshotCollection.GetAtTime(atTime).Location;
        }

        public bool WasLocationBetween(StarSystem location, int startTick, int endTick)
        {
            // Delegates to the history with a predicate that compares each snapshot's location by
            // reference.
            return this.SnapshotCollection.WasBetween(
                s => s.Location == location,
                startTick,
                endTick);
        }

        #endregion

        #region House Methods

        public void SetHouse(House house)
        {
            this.House = house;
            this.TakeHistoricalSnapshot();
        }

        public House GetHouseAtTime(WorldTime atTime)
        {
            // A null time means now and returns the live house.
            if (atTime == null)
            {
                return this.House;
            }
            return this.SnapshotCollection.GetAtTime(atTime).House;
        }

        #endregion

        #region Role

        public void SetRole(HouseRole? role)
        {
            this.Role = role;
            this.TakeHistoricalSnapshot();
        }

        public HouseRole? GetRoleAtTime(WorldTime atTime)
        {
            // A null time is passed through to the snapshot collection, as in GetLastSpouseAtTime.
            return this.SnapshotCollection.GetAtTime(atTime).Role;
        }

        #endregion

        #region Additional Data

        public void SetAdditionalValue(string key, object value)
        {
            // Overwrites any value already stored under the key.
            this.AdditionalDataDictionary[key] = value;
        }

        public object GetAdditionalValue(string key)
        {
            object result;
            // Gives null for a missing key, which looks the same as a stored null;
            // IsAdditionalValueDefined tells the two apart.
            this.AdditionalDataDictionary.TryGetValue(key, out result);
            return result;
        }

        public bool IsAdditionalValueDefined(string key)
        {
            return this.AdditionalDataDictionary.ContainsKey(key);
        }

        #endregion

        #region State Properties

        /// <summary>
        /// Returns true if the character is the player character for the local client.
        /// </summary>
        /// <returns>If the character is the player character.</returns>
        public bool IsPlayerCharacter()
        {
            return this.Game != null && this == this.Game.PlayerCharacter;
        }

        public bool IsVisible()
        {
            // Visibility is the player character's awareness of this one; with no game or no
            // player character nobody is visible.
            return this.Game != null && this.Game.PlayerCharacter != null && this.Game.PlayerCharacter.IsAwareOf(this);
        }

        /// <summary>
        /// Returns true if the character is an adult; meaning they can have kids and marry.
        /// </summary>
        /// <returns>If the character is an adult.</returns>
        public bool IsAdult()
        {
            // Delegates the age rule to the personal domain.
            return this.Game != null && this.Game.Domains.Get<PersonalDom>().IsAdult(this);
        }

        /// <summary>
        /// Returns true if the character is alive.
        /// </summary>
        public bool IsAlive()
        {
            // Being alive is the entity's enabled flag; DeathDate is stored separately and is not
            // checked here.
            return IsEnabled;
        }

        public bool WasAliveAtTime(WorldTime atTime)
        {
            // Alive if still enabled, or if death came after the asked time; with a null time a
            // disabled character counts as dead.
            return this.IsEnabled || (atTime != null && this.DeathDate.IsLaterThan(atTime));
        }

        public IList<Character> AppendLivingCharactersThatKnowThis(IList<Character> charList = null)
        {
            if (charList == null)
            {
                charList = PooledList<Character>.Get(MaxExpectedKnownCharacters);
            }

            // Filters on each knower's live alive flag and appends after anything already in the
            // list, with no deduplication.
            for (int i = 0; i < this._CharactersThatKnowThisList.Count; i++)
            {
                if (this._CharactersThatKnowThisList[i].IsAlive())
                {
                    charList.Add(this._CharactersThatKnowThisList[i]);
                }
            }
            return charList;
        }

        public PooledList<Character> GetLivingCharactersThatKnowThis()
        {
            // With no list passed in, the result is the pooled list from PooledList.Get, which the
            // caller then owns.
            return this.AppendLivingCharactersThatKnowThis() as PooledList<Character>;
        }

        /// <summary>
        /// Returns true if this character is currently acting head of their house.
        /// </summary>
        public bool IsCurrent()
        {
            // Compares against the current head as the house computes it.
            return House != null && House.GetCurrentHead() == this;
        }

        /// <summary>
        /// Returns true if this character is the legal head of their house.
        /// </summary>
        public bool IsLegal()
        {
            return House != null && House.LegalHead == this;
        }

        /// <summary>
        /// Returns true if this character is the acting head of their house.
        /// </summary>
        public bool IsActing()
        {
            return House != null && House.GetActingHead() == this;
        }

        /// <summary>
        /// Returns true if this character is either the legal or acting head of their house. A character can only be one or the other.
        /// </summary>
        public bool IsHead()
        {
            // True for either head kind, unlike IsLegal and IsActing, which each check one.
            return House != null && (House.LegalHead == this || House.GetActingHead() == this);
        }

        public bool IsRuler()
        {
            // A ruler is a legal or acting head of a house that is ruling.
            return this.House != null && this.House.IsRuling() && (this.House.LegalHead == this || this.House.GetActingHead() == this);
        }

        public bool IsLeader()
        {
            if (this.House != null && (this.House.LegalHead == this || this.House.GetActingHead() == this))
            {
                StarSystem homeSystem = this.House.HomeSystem;
                // A leader is a legal or acting head whose house rules its home system, where that
                // system is also its faction's capital.
                return homeSystem != null && homeSystem.RulingHouse == this.House && homeSystem.Faction != null && homeSystem.Faction.CapitalSystem == homeSystem;
            }
            return false;
        }

        public bool IsArchon()
        {
            // An archon meets every leader condition and its faction is also the master faction of
            // its league.
            if (IsHead())
            {
                StarSystem homeSystem = this.House.HomeSystem;
                if (homeSystem != null && homeSystem.RulingHouse == this.House)
                {
                    Faction faction = homeSystem.Faction;
                    if (faction != null && faction.CapitalSystem == homeSystem)
                    {
                        if (faction.League != null && faction.League.MasterFaction == faction)
                        {
                            return true; // ARCHON!!!! OH YEAH!!!!
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Convenience Accessors

        /// <summary>
        /// Returns null when the character has no house, otherwise the house's current head; the
        /// accessors below follow the same null-then-delegate pattern.
        /// </summary>
        public Character GetCurrentHead()
        {
            if (this.House != null)
            {
                return this.House.GetCurrentHead();
            }
            return null;
        }

        public Character GetCurrentRuler()
        {
            // Needs both a house and a home system, and asks the home system, not the house, for
            // its ruler.
            if (this.House != null && this.House.HomeSystem != null)
            {
                return this.House.HomeSystem.GetCurrentRuler();
            }
            return null;
        }

        public Character GetLegalLeader()
        {
            // Goes through the faction of the house's home system rather than the house itself.
            Faction faction = this.GetFaction();
            if (faction == null)
            {
                return null;
            }
            return faction.GetLegalLeader();
        }

        public Character GetLegalArchon()
        {
            if (this.House == null)
            {
                return null;
            }
            return this.House.GetLegalArchon();
        }

        public Character GetCurrentLeader()
        {
            if (this.House == null)
            {
                return null;
            }
            return this.House.GetCurrentLeader();
        }

        public Character GetCurrentArchon()
        {
            if (this.House == null)
            {
                return null;
            }
            return this.House.GetCurrentArchon();
        }

        public Character GetLegalHead()
        {
            if (this.House == null)
            {
                return null;
            }
            return this.House.LegalHead;
        }

        #endregion

        #region Miscellaneous Methods

        /// <summary>
        /// String form of AppendName. A set DeathDate sends the request to GetNameAtTime at that
        /// date; otherwise a visible character gets the first non-empty of political title, council
        /// role title and Ambassador, then first and last name, and a hidden one gets a placeholder
        /// by rank.
        /// </summary>
        public string GetName(bool forceVisibility = false)
        {
            if (this.DeathDate != null)
            {
                return this.GetNameAtTime(forceVisibility, this.DeathDate);
            }

            string name;
            if (forceVisibility || this.IsVisible())
            {
                // Only the first non-empty title among these three is used; the others are still
                // computed.
                string title = this.Game.Domains.Get<PoliticsDom>().GetTitle(this);
                string roleTitle = (this.Game.Domains.Get<RolesDom>().IsCouncilMember(this))
                    ? this.Game.Domains.Get<RolesDom>().GetRoleTitle(this)
                    : null;
                string ambassadorTitle = this.IsAmbassador() ? "Ambassador" : null;
                if (!string.IsNullOrEmpty(title))
                {
                    name = title + ' ';
                }
                else if (!string.IsNullOrEmpty(roleTitle))
                {
                    name = roleTitle + ' ';
                }
                else if (!string.IsNullOrEmpty(ambassadorTitle))
                {
                    name = ambassadorTitle + ' ';
                }
                else
                {
                    name = string.Empty;
                }
                name += FirstName + ' ' + LastName;
            }
            else
            {
                // Rank checks nest: only a ruler is tested for leader, and only a leader for
                // archon, giving an unknown ruler, leader or archon, and otherwise an unknown
                // person.
                if (this.IsRuler())
                {
                    if (this.IsLeader())
                    {
                        if (this.IsArchon())
                        {
                            name = "an unknown archon";
                        }
                        else
                        {
                            name = "an unknown leader";
                        }
                    }
                    else
                    {
                        name = "an unknown ruler";
                    }
                }
                else
                {
                    name = "an unknown person";
                }
            }
            return name;
        }

        public void DebugSetAge(float ageInYears)
        {
            // Sets the birth date so the character has the given age now: birth tick equals
            // current tick minus the years converted to ticks, at sub-tick 0.
            this.BirthDate = new WorldTime(Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(ageInYears), 0);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Writes the same text GetName builds, but straight into the builder through the domains'
        /// append methods.
        /// </summary>
        private void AppendName(TextBuilder text, TextContext context)
        {
            // if the character is dead then we'll display their name at the time of their death
            if (this.DeathDate != null)
            {
                this.AppendNameAtTime(
                    text,
                    new TextContext(
                        context.ForceVisibility,
                        this.DeathDate));
                return;
            }
            // if a date was requested, we have to use slow GetAtTime methods that do a linear search
            else if (context.AtTime != null && !context.AtTime.IsTheSameAs(Game.Galaxy.CurrentTime))
            {
                this.AppendNameAtTime(text, context);
                return;
            }

            if (context.ForceVisibility || this.IsVisible())
            {
                // AppendTitle reports whether it wrote a title; the space is added only then, and
                // the role and ambassador fallbacks are tried only when it wrote none.
                if (this.Game.Domains.Get<PoliticsDom>().AppendTitle(text, this))
                {
                    text.Append(" ");
                }
                else if (this.Game.Domains.Get<RolesDom>().IsCouncilMember(this))
                {
                    this.Game.Domains.Get<RolesDom>().AppendRoleTitle(text, this);
                    text.Append(" ");
                }
                else if (this.IsAmbassador())
                {
                    text.Append("Ambassador ");
                }
                text.Append(FirstName).Append(" ").Append(LastName);
            }
            else
            {
                if (this.IsRuler())
                {
                    if (this.IsLeader())
                    {
                        if (this.IsArchon())
                        {
                            text.Append("an unknown archon");
                        }
                        else
                        {
                            text.Append("an unknown leader");
                        }
                    }
                    else
                    {
                        text.Append("an unknown ruler");
                    }
                }
                else
                {
                    text.Append("an unknown person");
                }
            }
        }

        /// <summary>
        /// Reads title, council role, ambassador status and last name as of atTime; the first name
        /// is always the live one because snapshots do not record it, and visibility is judged
        /// against the present.
        /// </summary>
        private string GetNameAtTime(bool forceVisibility, WorldTime atTime)
        {
            string name;
            if (forceVisibility || this.IsVisible())
            {
                string title = this.Game.Domains.Get<PoliticsDom>().GetTitleAtTime(this, atTime);
                string roleTitle = (this.Game.Domains.Get<RolesDom>().WasCouncilMember(this, atTime))
                    ? this.Game.Domains.Get<RolesDom>().GetRoleTitleAtTime(this, atTime)
                    : null;
                string ambassadorTitle = this.WasAmbassador(atTime) ? "Ambassador" : null;
                if (!string.IsNullOrEmpty(title))
                {
                    name = title + ' ';
                }
                else if (!string.IsNullOrEmpty(roleTitle))
                {
                    name = roleTitle + ' ';
                }
                else if (!string.IsNullOrEmpty(ambassadorTitle))
                {
                    name = ambassadorTitle + ' ';
                }
                else
                {
                    name = string.Empty;
                }
                name += this.FirstName + ' ' + this.GetLastNameAtTime(atTime);
            }
            else
            {
                // Hidden characters are ranked by the core domain's traversal as of atTime, nested
                // the same way as the live placeholders.
                var coreDom = Game.Domains.Get<CoreDom>();
                if (coreDom.Traversal.WasRuler(this, atTime))
                {
                    if (coreDom.Traversal.WasLeader(this, atTime))
                    {
                        if (coreDom.Traversal.WasArchon(this, atTime))
                        {
                            name = "an unknown archon";
                        }
                        else
                        {
                            name = "an unknown leader";
                        }
                    }
                    else
                    {
                        name = "an unknown ruler";
                    }
                }
                else
                {
                    name = "an unknown person";
                }
            }
            return name;
        }

        /// <summary>
        /// Builder form of GetNameAtTime, taking the time and the visibility override from the
        /// context.
        /// </summary>
        private void AppendNameAtTime(TextBuilder text, TextContext context)
        {
            if (context.ForceVisibility || this.IsVisible())
            {
                if (this.Game.Domains.Get<PoliticsDom>().AppendTitleAtTime(text, context,this))
                {
                    text.Append(" ");
                }
                else if (this.Game.Domains.Get<RolesDom>().WasCouncilMember(this, context.AtTime))
                {
                    this.Game.Domains.Get<RolesDom>().AppendRoleTitleAtTime(text, context, this);
                    text.Append(" ");
                }
                else if (this.WasAmbassador(context.AtTime))
                {
                    text.Append("Ambassador ");
                }
                text.Append(FirstName).Append(" ");
                this.AppendLastNameAtTime(text, context);
            }
            else
            {
                var coreDom = Game.Domains.Get<CoreDom>();
                if (coreDom.Traversal.WasRuler(this, context.AtTime))
                {
                    if (coreDom.Traversal.WasLeader(this, context.AtTime))
                    {
                        if (coreDom.Traversal.WasArchon(this, context.AtTime))
                        {
                            text.Append("an unknown archon");
                        }
                        else
                        {
                            text.Append("an unknown leader");
                        }
                    }
                    else
                    {
                        text.Append("an unknown ruler");
                    }
                }
                else
                {
                    text.Append("an unknown person");
                }
            }
        }

        private string GetLastNameAtTime(WorldTime atTime)
        {
            // Last name as held in the snapshot the history returns for the given time.
            return this.SnapshotCollection.GetAtTime(atTime).LastName;
        }

        private void AppendLastNameAtTime(TextBuilder text, TextContext context)
        {
            text.Append(this.SnapshotCollection.GetAtTime(context.AtTime).LastName);
        }

        /// <summary>
        /// Records the current house, last name, last spouse, divorce state, role and location
        /// under the galaxy's current time; each setter of those values calls it so past-time
        /// queries follow the change.
        /// </summary>
        private void TakeHistoricalSnapshot()
        {
            this.SnapshotCollection.AddAtTime(Game.Galaxy.CurrentTime, new CharacterSnapshot(this));
        }

        #endregion

        /// <summary>
        /// Logger for this class to log messages into.
        /// </summary>
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Character));

        /// <summary>
        /// Shifts the ID by one so its parity matches the look direction: facing right yields an
        /// even value and facing left an odd one. ID 7 facing right gives 8, ID 8 facing left gives
        /// 9, ID 8 facing right stays 8; any other direction keeps the ID.
        /// </summary>
        public int PortraitAdjustedID
        {
            get
            {
                // mirror if needed
                Appearance.Components.AppearanceComponent.LookDirection lookDir = base.Get<Appearance.Components.AppearanceComponent>().Direction;
                if ((lookDir == Appearance.Components.AppearanceComponent.LookDirection.Right && ID % 2 != 0) ||
                    (lookDir == Appearance.Components.AppearanceComponent.LookDirection.Left && ID % 2 != 1))
                {
                    return ID + 1;
                }
                else
                {
                    return ID;
                }
            }
        }

        #region Snapshotting

        /// <summary>
        /// Copy of the history-tracked fields at one moment; all six properties are persisted with
        /// the snapshot collection.
        /// </summary>
        private class CharacterSnapshot : IPersistable
        {
            [PersistableProperty]
            public House House { get; private set; }

            [PersistableProperty]
            public string LastName { get; private set; }

            [PersistableProperty]
            public Character LastSpouse { get; private set; }

            [PersistableProperty]
            public bool IsDivorced { get; private set; }

            [PersistableProperty]
            public HouseRole? Role { get; private set; }

            [PersistableProperty]
            public StarSystem Location { get; private set; }

            public CharacterSnapshot(Character character)
            {
                this.House = character.House;
                this.LastName = character.LastName;
                // Only the most recently added spouse is kept, which is why AppendSpousesAtTime
                // rebuilds the spouse list by replaying changes.
                this.LastSpouse = character._SpouseList.LastInListOrDefault();
                this.IsDivorced = character.IsDivorced;
                this.Role = character.Role;
                this.Location = character.Location;
            }

            public override string ToString()
            {
                // Comma-separated fields in declaration order, with empty text for null references
                // and Idle when no role is set.
                return this.LastName + ","
                     + (this.House == null ? "" : this.House.ToString()) + ","
                     + (this.LastSpouse == null ? "" : this.LastSpouse.ToString()) + ","
                     + this.IsDivorced.ToString() + ","
                     + (this.Location == null ? "" : this.Location.ToString()) + ","
                     + (!this.Role.HasValue ? "Idle" : this.Role.ToString());
            }
        }

        #endregion
    }

    /// <summary>
    /// Null-tolerant helpers: a null character or a missing house or home system gives null instead
    /// of an exception.
    /// </summary>
    internal static class CharacterExtensions
    {
        #region State Properties

        /// <summary>
        /// Gets the faction that this character's house belongs to.
        /// </summary>
        /// <param name="character">This character.</param>
        /// <returns>The faction, or null if the home system's faction is unknown.</returns>
        public static Faction GetFaction(this Character character)
        {
            if (character != null && character.House != null && character.House.HomeSystem != null)
            {
                return character.House.HomeSystem.Faction;
            }
            return null;
        }

        /// <summary>
        /// Returns the character's house's home system.
        /// </summary>
        /// <param name="character">This character.</param>
        /// <returns>The home system, or null.</returns>
        public static StarSystem GetHomeSystem(this Character character)
        {
            if (character != null && character.House != null)
            {
                return character.House.HomeSystem;
            }
            return null;
        }

        public static League GetLeague(this Character character)
        {
            if (character == null || character.House == null)
            {
                return null;
            }
            // League lookup is left to the house once character and house are known to be
            // non-null.
            return character.House.GetLeague();
        }

        #endregion
    }
}
