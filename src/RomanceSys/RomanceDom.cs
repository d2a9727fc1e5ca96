/*
 * Manages illicit romances between characters and the reactions around them. Awake caches the
 * sibling domains and registers this domain's moral act factories, event, elimination motive,
 * static opinion, state checker, story event lists and importance rules; every other method relies
 * on those cached fields, so Awake must run first. StartRomance and EndRomance keep one shared
 * IllicitRomance object registered on both characters' CharacterRomance components. The query
 * methods answer partnership and visibility questions, where a romance counts as visible when it
 * is revealed or the observer is in its aware list. CanSuggestRomance and CanEndRomance gate the
 * matching actions, and ReactionsOnLoveInterestPublic turns a publicised attraction into emotions
 * and moral acts.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.RomanceSys;
using Telmetra.StarDynasties.Engine.Simulation.RomanceSys.AI;
using Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Ex = Telmetra.StarDynasties.Engine.Utility.ExtraCollections;

namespace Telmetra.StarDynasties.Engine.RomanceSys
{
    /// <summary>
    /// The After attribute orders this domain relative to TraitDom.
    /// </summary>
    [After(typeof(TraitDom))]
    internal class RomanceDom : Domain
    {
        private SecurityDom Security;
        private HealthSys.HealthDom Health;
        private RelationshipsDom Relationships;
        private PersonalDom Personal;
        private SocialRankDom SocialRankDom;
        private KinshipDom KinshipDom;
        private EmotionDom EmotionDom;
       
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(RomanceDom));

        /// <summary>
        /// Initial capacity requested when a pooled partner list is rented in
        /// AppendRomanticPartners.
        /// </summary>
        public const int MaxExpectedRomanticPartners = 16;

        /// <summary>
        /// Both story event lists are created and registered with StoryEventsDom in Awake; the
        /// private setters leave assignment to this class.
        /// </summary>
        internal StoryEventsList<StoryEventOnFormLoveInterest> StoryEventsOnFormLoveInterest { get; private set; }
        internal StoryEventsList<StoryEventOnEndSecretRelationship> StoryEventsOnEndSecretRelationship { get; private set; }

        #region Facts

        /// <summary>
        /// These factories are built in Awake; incest carries a fixed rule value of -3 and illicit
        /// romance and incest attraction -1, while the two affair crimes compute theirs from the
        /// target's social rank.
        /// </summary>
        public MoralActFactory IllicitRomanceShaltNot { get; private set; }
        public MoralActFactory IncestShaltNot { get; private set; }
        public MoralActFactory IncestAttractionShaltNot { get; private set; }
        public MoralActFactory AffairSpouseCrime { get; private set; }
        public MoralActFactory AffairThirdPartyCrime { get; private set; }

        #endregion

        #region Events
        
        public SuggestIllicitRomanceEvent SuggestIllicitRomanceEvent { get; private set; }

        #endregion

        /// <summary>
        /// Fields are filled here before any other registration, since the factories and checkers
        /// created below, and every later method, use them without null checks.
        /// </summary>
        public override void Awake()
        {
            this.Security = Game.Domains.Get<SecurityDom>();
            this.Health = Game.Domains.Get<HealthSys.HealthDom>();
            this.Relationships = Game.Domains.Get<RelationshipsDom>();
            this.Personal = Game.Domains.Get<PersonalDom>();
            this.SocialRankDom = Game.Domains.Get<SocialRank.SocialRankDom>();
            this.KinshipDom = Game.Domains.Get<KinshipDom>();
            this.EmotionDom = Game.Domains.Get<EmotionDom>();

            Game.IntegrityChecker.AddIntegrityChecker(new RomanceIntegrityChecker(Game));

            IllicitRomanceShaltNot = new SimpleMoralActFactory(Game, "Romance.IllicitRomanceShaltNot", MoralActType.ThouShaltNot,
                new MoralRuleFactory(Game, "Romance.IllicitRomanceShaltNotMoralRule", -1));
            IncestShaltNot = new SimpleMoralActFactory(Game, "Romance.IncestShaltNot", MoralActType.ThouShaltNot,
                new MoralRuleFactory(Game, "Romance.IncestShaltNotMoralRule", -3));
            IncestAttractionShaltNot = new SimpleMoralActFactory(Game, "Romance.IncestAttractionShaltNot", MoralActType.ThouShaltNot,
                new MoralRuleFactory(Game, "Romance.IncestAttractionShaltNotMoralRule", -1));
            // The spouse-affair rule value depends on the target t's CharacterSocialRank: Highest
            // or High gives -3, Medium or Low gives -2, and any other rank gives -1; a Medium-rank
            // target therefore yields -2.
            AffairSpouseCrime = new SimpleMoralActFactory(Game, "Romance.AffairSpouseCrime", MoralActType.Crime,
                new MoralRuleFactory(Game, "Romance.AffairSpouseCrimeMoralRule", (a, t, d) =>
                {
                    var targetSocialRank = t.Get<Simulation.SocialRank.Components.CharacterSocialRank>().Rank;
                    if (targetSocialRank == SocialRank.Rank.Highest || targetSocialRank == SocialRank.Rank.High)
                    {
                        return -3;
                    }
                    else if (targetSocialRank == SocialRank.Rank.Medium || targetSocialRank == SocialRank.Rank.Low)
                    {
                        return -2;
                    }
                    return -1;
                }));
            // Uses the same rank-to-value mapping as AffairSpouseCrime, so the two crimes weigh
            // equally for the same target.
            AffairThirdPartyCrime = new SimpleMoralActFactory(Game, "Romance.AffairThirdPartyCrime", MoralActType.Crime,
                new MoralRuleFactory(Game, "Romance.AffairThirdPartyCrimeMoralRule", (a, t, d) =>
                {
                    var targetSocialRank = t.Get<Simulation.SocialRank.Components.CharacterSocialRank>().Rank;
                    if (targetSocialRank == SocialRank.Rank.Highest || targetSocialRank == SocialRank.Rank.High)
                    {
                        return -3;
                    }
                    else if (targetSocialRank == SocialRank.Rank.Medium || targetSocialRank == SocialRank.Rank.Low)
                    {
                        return -2;
                    }
                    return -1;
                }));


            SuggestIllicitRomanceEvent = new SuggestIllicitRomanceEvent(Game);
            Game.Domains.Get<MurderDom>().AddEliminationMotive(new EliminateLoveRivalMotive(Game));

            Relationships.AddStaticOpinion(new LoveApprovalManager(Game), false);

            Game.Domains.Get<StateDom>().AddChecker(new RomanceStateChecker(Game));

			// The assignment inside the Add call both stores the list in the property and
			// registers it with StoryEventsDom.
			Game.Domains.Get<StoryEventsDom>().Add(StoryEventsOnFormLoveInterest = new StoryEventsList<StoryEventOnFormLoveInterest>(Game));
			Game.Domains.Get<StoryEventsDom>().Add(StoryEventsOnEndSecretRelationship = new StoryEventsList<StoryEventOnEndSecretRelationship>(Game));

            Game.Events.ImportanceCalculator.AddOverallRule(new LoveImportanceRule(Game));
            Game.Events.ImportanceCalculator.AddOverallRule(new RomanceImportanceRule(Game));
		}
        
        #region Romance
        
        /// <summary>
        /// Creates a single IllicitRomance shared by both characters and adds it to each side's
        /// CharacterRomance before it is marked as a secret and started; both characters must carry
        /// a CharacterRomance component, since the Get results are dereferenced directly.
        /// </summary>
        internal void StartRomance(Character character, Character otherCharacter)
        {
            var romance = new IllicitRomance(Game, character, otherCharacter);
            character.Get<CharacterRomance>().AddIllicitRomance(romance);
            otherCharacter.Get<CharacterRomance>().AddIllicitRomance(romance);
            // The romance is handed to the security domain as a secret before StartRomance runs on
            // it.
            Security.TriggerSecret(romance);

            romance.StartRomance();

            // Telemetry splits new romances into incest and non-incest by the kinship domain's
            // incest-distance test.
            if (KinshipDom.IsIncestDistance(character, otherCharacter))
            {
                Game.Telemetry.IncrementCounter("Romance", "Relationship.Incest");
            }
            else
            {
                Game.Telemetry.IncrementCounter("Romance", "Relationship.NonIncest");
            }

            // The IsDebugEnabled guard skips building the message string when debug logging is
            // off.
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Started romance between " + character.ToString() + " and " + otherCharacter.ToString());
            }
        }

        /// <summary>
        /// The romance is looked up from character's side only and then removed from both sides
        /// before its own EndRomance runs; the two must currently be partners (as CanEndRomance
        /// checks), since a missing romance leaves a null that romance.EndRomance dereferences.
        /// </summary>
        internal void EndRomance(Character character, Character otherCharacter, Character endingCharacter, bool showUpdate = true, bool allowReplacementEvents = true)
        {
            var romance = character.Get<CharacterRomance>().GetRomanceWith(otherCharacter);
            character.Get<CharacterRomance>().RemoveIllicitRomance(romance);
            otherCharacter.Get<CharacterRomance>().RemoveIllicitRomance(romance);
            romance.EndRomance(endingCharacter, showUpdate, allowReplacementEvents);

            if (Log.IsDebugEnabled)
            {
                Log.Debug("Ended the romance between " + character.ToString() + " and " + otherCharacter.ToString());
            }
        }

        /// <summary>
        /// The assert requires an existing, not yet revealed romance; revealingCharacter may stay
        /// null when nobody in particular revealed it.
        /// </summary>
        internal void RevealRomance(Character character, Character otherCharacter, Character revealingCharacter = null)
        {
            var romance = character.Get<CharacterRomance>().GetRomanceWith(otherCharacter);
            Error.Assert(romance != null && !romance.IsRevealed);

            romance.Revealed(revealingCharacter);
        }

        /// <summary>
        /// Characters without a CharacterRomance component count as not in any romance.
        /// </summary>
        internal bool IsInRomanticRelationship(Character character)
        {
            var characterRomance = character.Get<CharacterRomance>();
            return characterRomance != null && characterRomance.IllicitRomanceList.Count > 0;
        }

        /// <summary>
        /// True as soon as any one of the character's romances is revealed or lists
        /// observingCharacter as aware; for example, a hidden romance whose aware list contains the
        /// observer makes this true for that observer only.
        /// </summary>
        internal bool IsInVisibleRomanticRelationship(Character observingCharacter, Character character)
        {
            var characterRomance = character.Get<CharacterRomance>();
            if (characterRomance != null)
            {
                var romances = characterRomance.IllicitRomanceList;
                for (int i = 0; i < romances.Count; ++i)
                {
                    if (romances[i].IsRevealed || romances[i].AwareCharacterList.Contains(observingCharacter))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same visibility test as above but limited to the single romance between character and
        /// otherCharacter, looked up from character's side.
        /// </summary>
        internal bool AreInVisibleRomanticRelationship(Character observingCharacter, Character character, Character otherCharacter)
        {
            var characterRomance = character.Get<CharacterRomance>();
            if (characterRomance == null)
            {
                return false;
            }

            var romance = characterRomance.GetRomanceWith(otherCharacter);
            return romance != null && (romance.IsRevealed || romance.AwareCharacterList.Contains(observingCharacter));
        }
        
        /// <summary>
        /// Ignores aware lists: only a publicly revealed romance counts here.
        /// </summary>
        internal bool IsInRevealedRomanticRelationship(Character character)
        {
            var characterRomance = character.Get<CharacterRomance>();
            if (characterRomance != null)
            {
                var romances = characterRomance.IllicitRomanceList;
                for (int i = 0; i < romances.Count; ++i)
                {
                    if (romances[i].IsRevealed)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal bool AreInRevealedRomanticRelationship(Character character, Character otherCharacter)
        {
            var characterRomance = character.Get<CharacterRomance>();
            if (characterRomance == null)
            {
                return false;
            }

            var romance = characterRomance.GetRomanceWith(otherCharacter);
            return romance != null && romance.IsRevealed;
        }

        /// <summary>
        /// Appends the other partner of each of the character's romances without clearing the list,
        /// so existing entries stay; for a character A with romances (A,B) and (C,A) the list gains
        /// B then C. When no list is given, a pooled list is rented and the caller owns it.
        /// </summary>
        public IList<Character> AppendRomanticPartners(Character character, IList<Character> romanticPartnerList = null)
        {
            if (romanticPartnerList == null)
            {
                romanticPartnerList = PooledList<Character>.Get(MaxExpectedRomanticPartners);
            }

            var characterRomance = character.Get<CharacterRomance>();
            if (characterRomance != null)
            {
                var romances = characterRomance.IllicitRomanceList;
                for (int i = 0; i < romances.Count; ++i)
                {
                    // Each romance stores two partners in no fixed order, so the one that is not
                    // character is chosen.
                    romanticPartnerList.Add(romances[i].FirstPartner == character ? romances[i].SecondPartner : romances[i].FirstPartner);
                }
            }

            return romanticPartnerList;
        }

        /// <summary>
        /// Passing null makes AppendRomanticPartners rent a PooledList, so the cast yields a
        /// non-null list; callers dispose it, as the using blocks in this document do, to return it
        /// to the pool.
        /// </summary>
        public PooledList<Character> GetRomanticPartners(Character character)
        {
            return AppendRomanticPartners(character, null) as PooledList<Character>;
        }

        internal bool AreRomanticPartners(Character character, Character otherCharacter)
        {
            var characterRomance = character.Get<CharacterRomance>();
            return characterRomance != null && characterRomance.GetRomanceWith(otherCharacter) != null;
        }

        internal bool CanSuggestRomance(Character actor, Character character)
        {
            // A null invalidReason is passed, and only a Valid result counts as true.
            return CanSuggestRomance(actor, character, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Checks run in order and every failure returns InvalidHide; invalidReason is never
        /// written. The love test passes when the actor loves character, or otherwise when
        /// character loves the actor and character's Love reports IsAwareOfLoveInterest(actor); for
        /// example, an actor who loves someone else may still suggest a romance to a character who
        /// loves them and meets that awareness check.
        /// </summary>
        internal VisibleValidity CanSuggestRomance(Character actor, Character character, LazyText invalidReason)
        {
            if (actor == null || character == null || actor == character)
            {
                return VisibleValidity.InvalidHide;
            }

            if (!actor.IsAlive() || !character.IsAlive())
            {
                return VisibleValidity.InvalidHide;
            }

            if (!Personal.IsAdult(actor))
            {
                return VisibleValidity.InvalidHide;
            }

            if (actor.IsIll())
            {
                return VisibleValidity.InvalidHide;
            }

            if (!Personal.IsAdult(character))
            {
                return VisibleValidity.InvalidHide;
            }

            // Spouses are excluded, since marriage is not modelled as an illicit romance here.
            if (Personal.GetSpouse(actor) == character)
            {
                return VisibleValidity.InvalidHide;
            }

            // Already romantic partners?
            if (AreRomanticPartners(actor, character))
            {
                return VisibleValidity.InvalidHide;
            }

            // An actor without a Love component is hidden even if the other character loves them.
            var actorLove = actor.Get<Love>();
            if (actorLove == null)
            {
                return VisibleValidity.InvalidHide;
            }

            // Love interest?
            if (actorLove.LovedCharacter != character)
            {
                var characterLove = character.Get<Love>();
                if (characterLove == null)
                {
                    return VisibleValidity.InvalidHide;
                }

                if (characterLove.LovedCharacter != actor || !characterLove.IsAwareOfLoveInterest(actor))
                {
                    return VisibleValidity.InvalidHide;
                }
            }

            return VisibleValidity.Valid;
        }

        internal bool CanEndRomance(Character actor, Character character)
        {
            return CanEndRomance(actor, character, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Only identity, life and existing partnership are checked; adulthood and illness,
        /// required for suggesting, are not required for ending.
        /// </summary>
        internal VisibleValidity CanEndRomance(Character actor, Character character, LazyText invalidReason)
        {
            if (actor == null || character == null || actor == character)
            {
                return VisibleValidity.InvalidHide;
            }

            if (!actor.IsAlive() || !character.IsAlive())
            {
                return VisibleValidity.InvalidHide;
            }

            // Not romantic partners?
            if (!AreRomanticPartners(actor, character))
            {
                return VisibleValidity.InvalidHide;
            }

            return VisibleValidity.Valid;
        }
        
        #endregion

        /// <summary>
        /// Adds the reactions when admirer's attraction to loveInterest becomes known, skipping
        /// anyone in alreadyAwareList. Nothing beyond the related characters is added unless
        /// admirer's Love currently points at loveInterest.
        /// </summary>
        public void ReactionsOnLoveInterestPublic(Character revealingCharacter, EventUpdate containingUpdate, Character admirer, Character loveInterest, IList<Character> alreadyAwareList)
        {
            if (alreadyAwareList == null)
            {
                // A null list is replaced by an empty one so the Contains calls below need no null
                // checks.
                alreadyAwareList = Ex.EmptyList<Character>();
            }
            containingUpdate.AddRelatedCharacter(admirer, "Admirer");
            if (!loveInterest.IsPlayerCharacter())
            {
                containingUpdate.AddRelatedCharacter(loveInterest, MinimumImportance.PlayerOnly);
            }
            var love = admirer.Get<Love>();
            if (love != null && love.LovedCharacter == loveInterest)
            {
                // Direct emotion for the loved character
                bool detectedAdmirerAlready = false;
                // The love interest reacts with weight 4 when the love is mutual and 1 when it is
                // not and they are outside incest distance; a non-mutual attraction within incest
                // distance gives no emotion to the love interest.
                if(!alreadyAwareList.Contains(loveInterest))
                {
                    var loveInterestLove = loveInterest.Get<Love>();
                    if (loveInterestLove != null && loveInterestLove.LovedCharacter == admirer)
                    {
                        EmotionDom.AddEventEmotion(containingUpdate, "RomancySys.AdmirerEmotion", loveInterest, ResponsibleParty.Solely(admirer), 4);
                    }
                    else if (!KinshipDom.IsIncestDistance(admirer, loveInterest))
                    {
                        EmotionDom.AddEventEmotion(containingUpdate, "RomancySys.AdmirerEmotion", loveInterest, ResponsibleParty.Solely(admirer), 1);
                    }
                }

                // Moral crimes
                if (KinshipDom.IsIncestDistance(admirer, loveInterest))
                {
                    detectedAdmirerAlready = true;
                    IncestAttractionShaltNot.TriggerMoralActs(containingUpdate, admirer, loveInterest);
                }
                var spouse = Personal.GetSpouse(admirer);
                // A spouse who is the love interest is skipped, as the love interest already
                // reacted above.
                if (spouse != null && spouse != loveInterest && !alreadyAwareList.Contains(spouse))
                {
                    detectedAdmirerAlready = true;
                    EmotionDom.AddEventEmotion(containingUpdate, "Romance.JealousOfPartnerAttractionEmotion", spouse, ResponsibleParty.Equal(admirer, loveInterest), 1);
                }
                // The using block returns the pooled partner list after the loop.
                using (var partners = GetRomanticPartners(admirer))
                {
                    for (int i = 0; i < partners.Count; ++i)
                    {
                        if (!alreadyAwareList.Contains(partners[i]) && partners[i] != loveInterest)
                        {
                            detectedAdmirerAlready = true;
                            EmotionDom.AddEventEmotion(containingUpdate, "Romance.JealousOfPartnerAttractionEmotion", partners[i], ResponsibleParty.Equal(admirer, loveInterest), 1);
                        }
                    }
                }

                // Characters the admirer is attracted to also react with jealousy but, unlike
                // spouse and partners, do not set the flag.
                foreach (var attracted in love.AttractedCharacters)
                {
                    if (!alreadyAwareList.Contains(attracted) && attracted != loveInterest)
                    {
                        EmotionDom.AddEventEmotion(containingUpdate, "Romance.JealousOfPartnerAttractionEmotion", attracted, ResponsibleParty.Equal(admirer, loveInterest), 1);
                    }
                }

                // The admirer gets no emotion when they revealed the attraction themselves; with a
                // null revealing character the emotion has no responsible party.
                if(admirer != revealingCharacter && detectedAdmirerAlready)
                {
                    EmotionDom.AddEventEmotion(containingUpdate, "Romance.AttractionRevealedEmotion", admirer, revealingCharacter == null ? null : ResponsibleParty.Solely(revealingCharacter));
                }
            }
        }
    }
}
