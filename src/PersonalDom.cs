/*
 * Handles per-character life facts: whether a character is alive or abroad, age, marriage
 * eligibility, attraction, children and siblings, plus the acts of marrying and divorcing. Awake
 * must run first. It resolves the Kinship and Emotion domains, builds the social-rank comparer and
 * the domain-wide spouse-changed event, and registers the "spouseOf" parsing hook. Marry and
 * Divorce update both characters' spouse lists and divorce flags, recompute kin distances and
 * adjust partner emotions. They then publish a spouse-changed event on each character and on the
 * domain-wide event. Spouse lookups read the last SpouseList entry, and count it only while that
 * spouse is alive and the character is not divorced.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{

    internal class PersonalDom : Domain
    {

        /// <summary>
        /// Built in Awake. It sorts characters from highest to lowest social rank.
        /// </summary>
        public CharacterSocialRankComparer SortBySocialRankDesc;
        private VisibilityDom Visibility;
        private KinshipDom Kinship;
        private EmotionDom EmotionDom;
        /// <summary>
        /// Created in Awake. Marry and Divorce each publish to it twice, once per spouse, right
        /// after that spouse's own per-character event.
        /// </summary>
        public CharacterSpouseChangedEvent CharacterSpouseChangedEvent { get; private set; }

        /// <summary>
        /// Read once from Parameters when the type initializes. Ages are compared with &gt;=, so a
        /// character who is exactly AdultAge whole years old counts as adult.
        /// </summary>
        internal static readonly int AdultAge = Parameters.GetInt("Character.AdultAge");
        /// <summary>
        /// The inclusive lower bound on genetic distance that CanBeMarriedToEachOther requires.
        /// </summary>
        private static readonly int MarriageMinGeneticDistance = Parameters.GetInt("Marriage.MinGeneticDistance");

        private static readonly ILog Log = LogManager.GetLogger(typeof(PersonalDom));
        /// <summary>
        /// Every method that uses Kinship, EmotionDom, SortBySocialRankDesc or
        /// CharacterSpouseChangedEvent depends on this having run.
        /// </summary>
        public override void Awake()
        {
            Visibility = Game.Domains.Get<VisibilityDom>();
            Kinship = Game.Domains.Get<KinshipDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            SortBySocialRankDesc = new CharacterSocialRankComparer(Game);
            CharacterSpouseChangedEvent = new CharacterSpouseChangedEvent();

            //Parsing
            Game.ParsingManager.AddDelegate("spouseOf", ParseSpouseOf);
        }

        #region Query
        public bool IsAbroad(Character character)
        {
            // Dead characters are never abroad. A living one is abroad whenever its Location
            // differs from its home system.
            return character.IsAlive() && character.Location != character.GetHomeSystem();
        }

        public bool WasAliveAtTime(Character character, WorldTime atTime)
        {
            // A living character counts as alive at any atTime, even one before its birth. A dead
            // one counts only if its death date is later than atTime.
            return character.IsAlive() || character.DeathDate.IsLaterThan(atTime);
        }

        internal void MarkAsDead(Character character, WorldTime deathDate)
        {
            // The death date is set before the house is notified, so MemberDied already sees the
            // recorded death date. Disable runs last.
            character.SetDeathDate(deathDate);
            character.House.MemberDied(character);
            character.Disable();
        }

        #endregion

        #region Query - Age
        public bool IsAdult(Character character)
        {
            // Uses floored whole years. With AdultAge 16, a character aged 15.9 years floors to 15
            // and is not adult.
            return GetAgeInYears(character) >= AdultAge;
        }

        public bool WasAdultAtTime(Character character, WorldTime currentWorldTime)
        {
            // Measures from the birth date straight to the given time without checking death, so a
            // dead character's age keeps growing here.
            return GetAgeInYears(character.BirthDate, currentWorldTime) >= AdultAge;
        }

        public int GetAgeInYears(Character character)
        {
            // If the character's alive, age is current time minus the birth year
            if (character.IsAlive())
            {
                // Measured up to the galaxy's current time.
                return GetAgeInYears(character.BirthDate, Game.Galaxy.CurrentTime);
            }
            // Else it's the death year minus the birth year
            else
            {
                // For the dead, age is frozen at the death date.
                return GetAgeInYears(character.BirthDate, character.DeathDate);
            }
        }

        public float GetAgeInYearsFractional(Character character)
        {
            // If the character's alive, age is current time minus the birth year
            if (character.IsAlive())
            {
                return GetAgeInYearsFractional(character.BirthDate, Game.Galaxy.CurrentTime);
            }
            // Else it's the death year minus the birth year
            else
            {
                return GetAgeInYearsFractional(character.BirthDate, character.DeathDate);
            }
        }

        /// <summary>
        /// If the character had died before atTime, the age stops at the death date instead of
        /// running on to atTime.
        /// </summary>
        public int GetAgeInYears(Character character, WorldTime atTime)
        {
            // If the character is alive, age is requested time minus the birth year
            if (WasAliveAtTime(character, atTime))
            {
                return GetAgeInYears(character.BirthDate, atTime);
            }
            // Else it's the death year minus the birth year
            else
            {
                return GetAgeInYears(character.BirthDate, character.DeathDate);
            }
        }

        public float GetAgeInYearsFractional(Character character, WorldTime atTime)
        {
            // If the character is alive, age is requested time minus the birth year
            if (WasAliveAtTime(character, atTime))
            {
                return GetAgeInYearsFractional(character.BirthDate, atTime);
            }
            // Else it's the death year minus the birth year
            else
            {
                return GetAgeInYearsFractional(character.BirthDate, character.DeathDate);
            }
        }

        private int GetAgeInYears(WorldTime birthDate, WorldTime currentWorldTime)
        {
            // Whole years, floored by TimeDom.FloorDifferenceInYears.
            return TimeDom.FloorDifferenceInYears(birthDate, currentWorldTime);
        }

        private float GetAgeInYearsFractional(WorldTime birthDate, WorldTime currentWorldTime)
        {
            // The raw tick difference converted to years, without flooring. It is negative if the
            // time is before the birth date.
            return TimeDom.TicksToYears(currentWorldTime.Tick - birthDate.Tick);
        }

        /// <summary>
        /// Counts raw ticks up to now, or up to the death date for the dead. The result is not
        /// clamped.
        /// </summary>
        internal int GetAgeInTicks(Character character)
        {
            // If the character is alive, age is requested time minus the birth year
            if (character.IsAlive())
            {
                return Game.Galaxy.CurrentTime.Tick - character.BirthDate.Tick;
            }
            // Else it's the death year minus the birth year
            else
            {
                return character.DeathDate.Tick - character.BirthDate.Tick;
            }
        }

        #endregion

        #region Query - Relations and Marriage
        internal bool CanBeMarried(Character character)
        {
            // A divorced or widowed character passes the marriage check, because GetSpouse returns
            // null for both.
            return character.IsAlive() && IsAdult(character) && !IsMarried(character);
        }

        internal bool CanBeMarriedToEachOther(Character character, Character otherCharacter)
        {
            // Both characters must be free to marry and at least MarriageMinGeneticDistance apart.
            // If the minimum were 3, a distance of 2 would fail.
            return CanBeMarried(character) && CanBeMarried(otherCharacter) && Kinship.GetGeneticDistanceBetween(character, otherCharacter) >= MarriageMinGeneticDistance;
        }

        internal bool IsSexuallyAttractedTo(Character character, Character targetCharacter)
        {
            // A Bisexual character is attracted to anyone. Otherwise the Gay trait decides: with
            // it, only the same sex; without it, only the opposite sex.
            var traits = character.Get<EntityTraits>();
            return traits.Is<Bisexual>()
                   || (character.Sex != targetCharacter.Sex && !traits.Is<Gay>())
                   || (character.Sex == targetCharacter.Sex && traits.Is<Gay>());
        }

        public bool IsMarried(Character character)
        {
            return GetSpouse(character) != null;
        }

        internal bool WasEverUndivorcedSpouseOf(Character character, Character otherCharacter)
        {
            // Checks every entry still in SpouseList, including dead spouses. Divorce removes the
            // partner from the list, so a divorced spouse is not found.
            return character.SpouseList.Contains(otherCharacter);
        }

        internal bool IsParentOf(Character character, Character possibleChild)
        {
            return possibleChild.Father == character || possibleChild.Mother == character;
        }

        public int GetNumChildren(Character character)
        {
            return character.ChildList.Count;
        }

        internal IEnumerable<Character> GetCommonChildren(Character character, Character pastOrCurrentSpouse)
        {
            // Filters only this character's ChildList. A child counts if the other person is its
            // father or its mother.
            return character.ChildList.Where(c => c.Father == pastOrCurrentSpouse || c.Mother == pastOrCurrentSpouse);
        }

        internal IEnumerable<Character> GetChildrenWithCurrentSpouse(Character character)
        {
            var currentSpouse = GetSpouse(character);
            // Precondition: the character must currently have a living, undivorced spouse.
            Error.Assert(currentSpouse != null);
            return GetCommonChildren(character, currentSpouse);
        }

        /// <summary>
        /// Adds the father's other children first, then the mother's other children. With
        /// onlyFullSiblings, a half-sibling is kept only if it also shares the other parent. Only
        /// the mother's pass checks Contains, which stops full siblings found through both parents
        /// from being added twice.
        /// </summary>
        internal IList<Character> AppendSiblings(Character character, IList<Character> siblingList = null, bool onlyFullSiblings = false)
        {
            if (siblingList == null)
            {
                // When no list is supplied, one is taken from PooledList with capacity 64.
                siblingList = PooledList<Character>.Get(64);
            }

            if (character.Father != null)
            {
                for (var i = 0; i < character.Father.ChildList.Count; i++)
                {
                    if (character.Father.ChildList[i] != character)
                    {
                        if (!onlyFullSiblings || character.Father.ChildList[i].Mother == character.Mother)
                        {
                            siblingList.Add(character.Father.ChildList[i]);
                        }
                    }
                }
            }

            if (character.Mother != null)
            {
                for (var i = 0; i < character.Mother.ChildList.Count; i++)
                {
                    if (character.Mother.ChildList[i] != character)
                    {
                        if (!onlyFullSiblings || character.Mother.ChildList[i].Father == character.Father)
                        {
                            if (!siblingList.Contains(character.Mother.ChildList[i]))
                            {
                                siblingList.Add(character.Mother.ChildList[i]);
                            }
                        }
                    }
                }
            }

            return siblingList;
        }

        internal PooledList<Character> GetSiblings(Character character, bool onlyFullSiblings = false)
        {
            // The cast always succeeds, because passing null makes AppendSiblings create a
            // PooledList.
            return AppendSiblings(character, null, onlyFullSiblings) as PooledList<Character>;
        }
        #endregion

        #region Action
        /// <summary>
        /// Marries the two specified characters together.
        /// </summary>
        internal void Marry(Character firstSpouse, Character secondSpouse)
        {
            // The old spouses are captured before AddSpouse changes what GetSpouse returns. The
            // log lines and event arguments below need them.
            var oldSpouseOfFirst = GetSpouse(firstSpouse);
            var oldSpouseOfSecond = GetSpouse(secondSpouse);

            firstSpouse.AddSpouse(secondSpouse);
            secondSpouse.AddSpouse(firstSpouse);
            // IsDivorced must be cleared, or GetSpouse would still return null despite the new
            // list entry.
            firstSpouse.SetIsDivorced(false);
            secondSpouse.SetIsDivorced(false);

            // Recalculate kin distances
            Kinship.RecalculateKinDistancesInLocality(firstSpouse, secondSpouse);

            // Add the "Living with Partner" emotion to each character
            if (firstSpouse.Sex != secondSpouse.Sex || firstSpouse.Get<EntityTraits>().Is<Bisexual>() || firstSpouse.Get<EntityTraits>().Is<Gay>())
            {
                // Add the "Living with Partner" emotion, and the "apart from Partner" emotion to the first spouse
                var livingWithPartner = new LivingWithPartnerEmotion(Game, firstSpouse);
                // Each spouse gets this pair of emotions if the two differ in sex, or if that
                // spouse is Bisexual or Gay. The ApartFromPartner emotion is built from the
                // LivingWithPartner instance just added.
                EmotionDom.AddEmotion(livingWithPartner);
                EmotionDom.AddEmotion(new ApartFromPartnerEmotion(Game, livingWithPartner));
            }
            // The second spouse is tested against its own traits, so one spouse can receive the
            // emotions while the other does not.
            if (firstSpouse.Sex != secondSpouse.Sex || secondSpouse.Get<EntityTraits>().Is<Bisexual>() || secondSpouse.Get<EntityTraits>().Is<Gay>())
            {
                // Add the "Living with Partner" emotion, and the "apart from Partner" emotion to the second spouse
                var livingWithPartner = new LivingWithPartnerEmotion(Game, secondSpouse);
                EmotionDom.AddEmotion(livingWithPartner);
                EmotionDom.AddEmotion(new ApartFromPartnerEmotion(Game, livingWithPartner));
            }

            Log.Info("The spouse of " + firstSpouse + " is now " + secondSpouse
                + " (previously " + (oldSpouseOfFirst == null ? "NULL" : oldSpouseOfFirst.ToString()) + ")");
            var args = new CharacterSpouseChangedEventArgs(firstSpouse, oldSpouseOfFirst, secondSpouse);
            // The per-character event fires before the domain-wide one, first for firstSpouse and
            // then for secondSpouse.
            firstSpouse.Get<CharacterSpouseChangedEvent>().Publish(args);
            CharacterSpouseChangedEvent.Publish(args);

            Log.Info("The spouse of " + secondSpouse + " is now " + firstSpouse
             + " (previously " + (oldSpouseOfSecond == null ? "NULL" : oldSpouseOfSecond.ToString()) + ")");
            args = new CharacterSpouseChangedEventArgs(secondSpouse, oldSpouseOfSecond, firstSpouse);
            secondSpouse.Get<CharacterSpouseChangedEvent>().Publish(args);
            CharacterSpouseChangedEvent.Publish(args);
        }

        /// <summary>
        /// Divorces the two specified characters from one another.
        /// </summary>
        internal void Divorce(Character firstSpouse, Character secondSpouse)
        {
            // After this, GetSpouse returns null for both through the divorce flag. The flag stays
            // set until Marry clears it.
            firstSpouse.RemoveSpouse(secondSpouse);
            secondSpouse.RemoveSpouse(firstSpouse);
            firstSpouse.SetIsDivorced(true);
            secondSpouse.SetIsDivorced(true);

            // Recalculate kin distances
            Kinship.RecalculateKinDistancesInLocality(firstSpouse, secondSpouse);

            // end all living-with-spouse emotions
            EmotionDom.EndEmotion<LivingWithPartnerEmotion>(firstSpouse);
            // Ends the living-with-partner emotion on both sides, whichever of them had received
            // it.
            EmotionDom.EndEmotion<LivingWithPartnerEmotion>(secondSpouse);

            Log.Info("The spouse of " + firstSpouse + " is now NULL (previously " + secondSpouse + ")");
            // The two-argument form carries only the character and the former spouse, with no new
            // spouse.
            var args = new CharacterSpouseChangedEventArgs(firstSpouse, secondSpouse);
            firstSpouse.Get<CharacterSpouseChangedEvent>().Publish(args);
            CharacterSpouseChangedEvent.Publish(args);

            Log.Info("The spouse of " + secondSpouse + " is now NULL (previously " + firstSpouse + ")");
            args = new CharacterSpouseChangedEventArgs(secondSpouse, firstSpouse);
            secondSpouse.Get<CharacterSpouseChangedEvent>().Publish(args);
            CharacterSpouseChangedEvent.Publish(args);
        }

        #endregion

        #region Basic Queries
        public Character GetSpouse(Character character)
        {
            // The divorce flag overrides the list entirely.
            if (character.IsDivorced)
            {
                return null;
            }
            // The last entry is taken as the current spouse. If it is dead, earlier entries are
            // not tried, so a widowed character reads as unmarried.
            var spouse = character.SpouseList.LastOrDefault();
            if (spouse != null && spouse.IsAlive())
            {
                return spouse;
            }
            return null;
        }

        internal Character GetSpouseAtTime(Character character, WorldTime atTime)
        {
            // The historical version of GetSpouse, using divorce state, last spouse and being
            // alive at atTime.
            if (character.WasDivorcedAtTime(atTime))
            {
                return null;
            }
            var spouse = character.GetLastSpouseAtTime(atTime);
            if (spouse != null && WasAliveAtTime(spouse, atTime))
            {
                return spouse;
            }
            return null;
        }
        #endregion Queries

        #region Parsing Hooks
        private Character ParseSpouseOf(ParsingContext parsingContext, Character character)
        {
            Character spouse = null;
            if (character != null)
            {
                // Without AtTime, the current spouse is returned. A null character yields null.
                if (parsingContext.AtTime == null)
                {
                    // No at time- just get current spouse of this character
                    spouse = GetSpouse(character);
                }
                else
                {
                    // At time present- get spouse of this character at the specified time
                    spouse = GetSpouseAtTime(character, parsingContext.AtTime);
                }
            }
            return spouse;
        }
        #endregion Parsing Hooks

        #region Classes
        public class CharacterSocialRankComparer : IComparer<Character>
        {
            private KinshipDom Kinship;
            internal CharacterSocialRankComparer(Game game)
            {
                Kinship = game.Domains.Get<KinshipDom>();
            }
            private float CalculateSocialRank(Character character)
            {
                var house = character.House;
                float rankOfHouse;
                if (house.IsRuling())
                {
                    // House band: 10 for the leading ruling house, 9 for any other ruling house, 8
                    // for a non-ruling house.
                    rankOfHouse = house.GetHouseType() == HouseType.Leading ? 10f : 9f;
                }
                else
                {
                    rankOfHouse = 8f;
                }
                // A house head gets 6, anyone else 2.1. A kin-closeness term from
                // ExtraMath.Get1div2toX, applied to the kin distance to the house's LegalHead, is
                // then added.
                float rankWithinHouse = character.IsHead() ? 6f : 2.1f;
                float rankKinClosenessInHouse = ExtraMath.Get1div2toX(Kinship.GetKinDistanceBetween(character, house.LegalHead));
                return rankOfHouse + rankWithinHouse + rankKinClosenessInHouse;
            }
            public int Compare(Character x, Character y)
            {
                var xSocialRank = CalculateSocialRank(x);
                var ySocialRank = CalculateSocialRank(y);
                // The higher rank sorts first. Ranks are recalculated for both characters on every
                // comparison, and ties fall back to BirthDate.CompareTo.
                if (xSocialRank > ySocialRank) return -1;
                else if (xSocialRank < ySocialRank) return 1;
                else return x.BirthDate.CompareTo(y.BirthDate);
            }
        }


        #endregion Classes
    }
}
