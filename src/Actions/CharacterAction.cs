/*
 * Defines the behaviour every character action shares and the variants that add one target: a
 * character, faction, house, league, star system, or system plus faction. Identity is the exact
 * runtime type, the actor and, in each variant, the target; Equals, GetHashCode and IsSubsetOf are
 * layered so each subclass first defers to its base and then adds its own target check. Display
 * text comes from parameter keys built from Name, parsed with a dictionary of named values that
 * each variant extends. GetValidity combines a subclass's own validity test with the tutorial
 * lock.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Actions
{
    abstract class CharacterAction : ICharacterAction, IPersistable, IInitializable
    {
        public abstract void Do();

        /// <summary>
        /// Set to GeneralActions in the constructor; GetValidity reports the action as locked until
        /// the tutorial state manager unlocks this lock.
        /// </summary>
        protected TutorialLock TutorialLock { get; set; }
        /// <summary>
        /// Carries no PersistableProperty attribute, unlike Actor; Initialize sets it on an
        /// existing instance, and the text and validity methods read it.
        /// </summary>
        protected Game Game { get; private set; }

        [PersistableProperty]
        public Character Actor { get; private set; }

        public CharacterAction(Game game, Character actor)
        {
            Error.Assert(game != null, "NULL 'game' passed to CharacterAction");
            Error.Assert(actor != null, "NULL 'actor' passed to CharacterAction");
            this.Game = game;
            this.Actor = actor;

            this.TutorialLock = TutorialLock.GeneralActions;
        }

        #region Virtual data and functionality unlikely to be overriden.

        /// <summary>
        /// Defaults to the runtime class name, which also prefixes every parameter key the text
        /// methods look up, such as Name + ".Title".
        /// </summary>
        public virtual string Name
        {
            get { return GetType().Name; }
        }

        public virtual Cost Cost
        {
            get { return Actions.Cost.Free; }
        }

        public virtual bool IsDangerous
        {
            // Any moral act at all marks the action dangerous, whatever its kind or strength.
            get { return this.GetMoralActs().Any(); }
        }

        public virtual string HelpTopic
        {
            get
            {
                // Returns null rather than an empty string when the key is missing or has no
                // value.
                return Parameters.IsKeyPresentWithValue(this.Name + ".HelpTopic")
                    ? Parameters.GetString(this.Name + ".HelpTopic")
                    : null;
            }
        }

        #endregion

        #region Virtual functionality that will require derived classes to translate themselves into language they understand.

        public override string ToString()
        {
            // Uses the context-free title with visibility forced, and disposes the LazyText once
            // its string is taken.
            using (LazyText value = this.GetTitle(null, true))
            {
                return value.ToString();
            }
        }

        public override bool Equals(object obj)
        {
            CharacterAction other = obj as CharacterAction;
            // Exact type match, not assignability, so two different subclasses with the same actor
            // are never equal; targets are compared by the subclasses.
            return other != null && this.GetType() == other.GetType() && this.Actor == other.Actor;
        }

        public override int GetHashCode()
        {
            // Combines type and actor with the 17/23 scheme: type hash 1 and actor hash 2 give
            // (17*23+1)*23+2 = 9018; in the default unchecked context large values wrap instead of
            // throwing.
            return (17 * 23 + this.GetType().GetHashCode()) * 23 + this.Actor.GetHashCode();
        }

        public void Initialize(Game game)
        {
            this.Game = game;
        }

        public virtual bool IsSubsetOf(ICharacterAction otherAction)
        {
            CharacterAction other = otherAction as CharacterAction;
            // Same test as Equals at this level; subclasses widen it by letting a null target
            // match any target.
            return other != null && this.GetType() == other.GetType() && this.Actor == other.Actor;
        }

        public virtual string[] GetHierarchy()
        {
            // With the default empty hierarchy, Split yields a one-element array holding an empty
            // string, not an empty array.
            return this.GetSCDelimitedHierarchy().Split(';');
        }
        
        public virtual string GetCategory(Entity context)
        {
            return string.Empty;
        }

        protected virtual string GetSCDelimitedHierarchy()
        {
            return string.Empty;
        }

        public virtual LazyText GetTitle(Entity context, bool forceVisibility)
        {
            // The key may be specialised by the context entity's type; parameters come from
            // GetTextParameterDictionary, so each subclass's targets are available to the script.
            return this.Game.ParsingManager.AppendParsedTextByKey(this.GetTitleScriptKey(context), this.GetTextParameterDictionary(), 
                new TextContext(forceVisibility));
        }

        public virtual LazyText GetDescription(bool forceVisibility)
        {
            string key = this.GetDescriptionScriptKey();
            // A missing description key yields an empty LazyText instead of a parse; here only
            // presence is checked, not a value as for the title and help keys.
            return Parameters.IsKeyPresent(key) 
                ? this.Game.ParsingManager.AppendParsedTextByKey(key, this.GetTextParameterDictionary(), 
                    new TextContext(forceVisibility)) 
                : LazyText.Get();
        }

        public virtual IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            return Enumerable.Empty<SuggestedInfo>();
        }

        public virtual IEnumerable<MoralAct> GetMoralActs()
        {
            MoralAct moralAct = this.GetMoralAct();
            // Wraps the single act from GetMoralAct, so subclasses with at most one act override
            // only that; null gives an empty sequence.
            return moralAct == null ? Enumerable.Empty<MoralAct>() : new List<MoralAct> {moralAct};
        }

        public virtual VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            // The default is binary, valid or hidden entirely, and invalidReason is not written.
            return this.IsValidSimple() ? VisibleValidity.Valid : VisibleValidity.InvalidHide;
        }

        public virtual IEnumerable<Character> GetRelatedCharacters()
        {
            return Enumerable.Empty<Character>();
        }

        protected virtual string GetTitleScriptKey(Entity context)
        {
            // Example: Name "Gift" with a House context tries "Gift.Title.House" and falls back to
            // "Gift.Title" when that key has no value.
            if (context == null)
            {
                return this.Name + ".Title";
            }
            string specificKey = this.Name + ".Title." + context.GetType().Name;
            return Parameters.IsKeyPresentWithValue(specificKey) ? specificKey : this.Name + ".Title";
        }

        protected virtual Dictionary<string, object> GetTextParameterDictionary()
        {
            // A new dictionary each call, so subclasses can add their keys without affecting other
            // calls.
            return new Dictionary<string, object> { { "Actor", this.Actor } };
        }

        protected virtual string GetDescriptionScriptKey()
        {
            return this.Name + ".Description";
        }

        protected virtual MoralAct GetMoralAct()
        {
            return null;
        }

        protected virtual bool IsValidSimple()
        {
            return true;
        }

        public VisibleValidity GetValidity(LazyText invalidReason)
        {
            // The subclass result is checked first, so an action that is both invalid and locked
            // reports the subclass's validity.
            VisibleValidity visibleValidity = this.GetValidityExt(invalidReason);
            if (visibleValidity != VisibleValidity.Valid)
            {
                return visibleValidity;
            }
            if (!this.Game.TutorialStateManager.IsUnlocked(this.TutorialLock))
            {
                // Locked actions stay visible but invalid; the reason is appended only when a
                // reason buffer was supplied.
                invalidReason?.Append("This action is currently locked");
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        #endregion
    }

    abstract class CharacterActionOnTargetCharacter : CharacterAction
    {
        [PersistableProperty]
        protected Character TargetCharacter { get; private set; }

        public CharacterActionOnTargetCharacter(Game game, Character actor, Character targetCharacter) :
            base(game, actor)
        {
            this.TargetCharacter = targetCharacter;
        }

        public override bool Equals(object obj)
        {
            // The base check already requires the same runtime type, so the pattern match only
            // binds other for the target comparison.
            return base.Equals(obj) && obj is CharacterActionOnTargetCharacter other && this.TargetCharacter == other.TargetCharacter;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            // A null target leaves the base hash unchanged; equal objects still hash alike because
            // both targets are null.
            if (this.TargetCharacter != null)
            {
                hash = hash * 23 + this.TargetCharacter.GetHashCode();
            }
            return hash;
        }

        public override bool IsSubsetOf(ICharacterAction otherAction)
        {
            // A null target here matches any target; the cast runs only after the base check
            // confirmed the same runtime type, through the short-circuit &&.
            return base.IsSubsetOf(otherAction) &&
                   (this.TargetCharacter == null || this.TargetCharacter == ((CharacterActionOnTargetCharacter)otherAction).TargetCharacter);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            Dictionary<string, object> textDictionary = base.GetTextParameterDictionary();
            // Adds or overwrites the key on the dictionary built by the base class.
            textDictionary["TargetCharacter"] = this.TargetCharacter;
            return textDictionary;
        }
        
        public override IEnumerable<Character> GetRelatedCharacters()
        {
            // A single-element list built at call time, holding whatever TargetCharacter is.
            return new List<Character> { this.TargetCharacter };
        }
    }

    abstract class CharacterActionOnTargetFaction : CharacterAction
    {
        [PersistableProperty]
        public Faction TargetFaction { get; private set; }

        public CharacterActionOnTargetFaction(Game game, Character actor, Faction targetFaction) :
            base(game, actor)
        {
            this.TargetFaction = targetFaction;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && obj is CharacterActionOnTargetFaction other && this.TargetFaction == other.TargetFaction;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            if (this.TargetFaction != null)
            {
                hash = hash * 23 + this.TargetFaction.GetHashCode();
            }
            return hash;
        }

        public override bool IsSubsetOf(ICharacterAction otherAction)
        {
            return base.IsSubsetOf(otherAction) &&
                   (this.TargetFaction == null || this.TargetFaction == ((CharacterActionOnTargetFaction)otherAction).TargetFaction);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            Dictionary<string, object> textDictionary = base.GetTextParameterDictionary();
            textDictionary["TargetFaction"] = this.TargetFaction;
            return textDictionary;
        }
        
        public override IEnumerable<Character> GetRelatedCharacters()
        {
            // The related character is the faction's leader at the time of the call, looked up
            // each time rather than stored.
            return new List<Character> { this.TargetFaction.GetCurrentLeader() };
        }
    }

    abstract class CharacterActionOnTargetHouse : CharacterAction
    {
        [PersistableProperty]
        protected House TargetHouse { get; private set; }

        public CharacterActionOnTargetHouse(Game game, Character actor, House targetHouse) :
            base(game, actor)
        {
            this.TargetHouse = targetHouse;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && obj is CharacterActionOnTargetHouse other && this.TargetHouse == other.TargetHouse;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            if (this.TargetHouse != null)
            {
                hash = hash * 23 + this.TargetHouse.GetHashCode();
            }
            return hash;
        }

        public override bool IsSubsetOf(ICharacterAction otherAction)
        {
            return base.IsSubsetOf(otherAction) &&
                   (this.TargetHouse == null || this.TargetHouse == ((CharacterActionOnTargetHouse)otherAction).TargetHouse);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            Dictionary<string, object> textDictionary = base.GetTextParameterDictionary();
            textDictionary["TargetHouse"] = this.TargetHouse;
            return textDictionary;
        }
        
        public override IEnumerable<Character> GetRelatedCharacters()
        {
            // The house's head is looked up at call time.
            return new List<Character> { this.TargetHouse.GetCurrentHead() };
        }
    }

    abstract class CharacterActionOnTargetLeague : CharacterAction
    {
        [PersistableProperty]
        protected League TargetLeague { get; private set; }

        public CharacterActionOnTargetLeague(Game game, Character actor, League targetLeague) :
            base(game, actor)
        {
            this.TargetLeague = targetLeague;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && obj is CharacterActionOnTargetLeague other && this.TargetLeague == other.TargetLeague;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            if (this.TargetLeague != null)
            {
                hash = hash * 23 + this.TargetLeague.GetHashCode();
            }
            return hash;
        }

        public override bool IsSubsetOf(ICharacterAction otherAction)
        {
            return base.IsSubsetOf(otherAction) &&
                   (this.TargetLeague == null || this.TargetLeague == ((CharacterActionOnTargetLeague)otherAction).TargetLeague);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            Dictionary<string, object> textDictionary = base.GetTextParameterDictionary();
            textDictionary["TargetLeague"] = this.TargetLeague;
            return textDictionary;
        }
        
        public override IEnumerable<Character> GetRelatedCharacters()
        {
            // The league's archon is looked up at call time.
            return new List<Character> { this.TargetLeague.GetCurrentArchon() };
        }
    }

    abstract class CharacterActionOnTargetSystem : CharacterAction
    {
        [PersistableProperty]
        public StarSystem TargetSystem { get; private set; }

        public CharacterActionOnTargetSystem(Game game, Character actor, StarSystem targetSystem) :
            base(game, actor)
        {
            this.TargetSystem = targetSystem;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && obj is CharacterActionOnTargetSystem other && this.TargetSystem == other.TargetSystem;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            if (this.TargetSystem != null)
            {
                hash = hash * 23 + this.TargetSystem.GetHashCode();
            }
            return hash;
        }

        public override bool IsSubsetOf(ICharacterAction otherAction)
        {
            return base.IsSubsetOf(otherAction) &&
                   (this.TargetSystem == null || this.TargetSystem == ((CharacterActionOnTargetSystem)otherAction).TargetSystem);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            Dictionary<string, object> textDictionary = base.GetTextParameterDictionary();
            textDictionary["TargetSystem"] = this.TargetSystem;
            return textDictionary;
        }
        
        public override IEnumerable<Character> GetRelatedCharacters()
        {
            // Returned as a List; CharacterActionOnTargetSystemAndFaction casts to that type and
            // appends to it.
            return new List<Character> { this.TargetSystem.GetCurrentRuler() };
        }
    }

    /// <summary>
    /// Adds a faction on top of a star-system target; its TargetFaction is a separate property from
    /// the one in CharacterActionOnTargetFaction.
    /// </summary>
    abstract class CharacterActionOnTargetSystemAndFaction : CharacterActionOnTargetSystem
    {
        [PersistableProperty]
        protected Faction TargetFaction { get; private set; }

        public CharacterActionOnTargetSystemAndFaction(Game game, Character actor, StarSystem targetSystem, Faction targetFaction) :
            base(game, actor, targetSystem)
        {
            this.TargetFaction = targetFaction;
        }

        public override bool Equals(object obj)
        {
            // Chains through the system-level check, so equality needs the same type, actor,
            // system and faction.
            return base.Equals(obj) && obj is CharacterActionOnTargetSystemAndFaction other && this.TargetFaction == other.TargetFaction;
        }

        public override int GetHashCode()
        {
            // Targets fold in order: the system hash comes from the base, then the faction is
            // added.
            int hash = base.GetHashCode();
            if (this.TargetFaction != null)
            {
                hash = hash * 23 + this.TargetFaction.GetHashCode();
            }
            return hash;
        }

        public override bool IsSubsetOf(ICharacterAction otherAction)
        {
            // A null faction matches any faction, independently of how the system was matched.
            return base.IsSubsetOf(otherAction) &&
                   (this.TargetFaction == null || this.TargetFaction == ((CharacterActionOnTargetSystemAndFaction)otherAction).TargetFaction);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            Dictionary<string, object> textDictionary = base.GetTextParameterDictionary();
            textDictionary["TargetFaction"] = this.TargetFaction;
            return textDictionary;
        }
        
        public override IEnumerable<Character> GetRelatedCharacters()
        {
            // The cast holds because CharacterActionOnTargetSystem returns a new List; the result
            // holds the system ruler, then the faction leader.
            List<Character> list = (List<Character>)base.GetRelatedCharacters();
            list.Add(this.TargetFaction.GetCurrentLeader());
            return list;
        }
    }
}
