/*
 * Assigns a starting age to every generated family member. Each CharRecord first gets a MinAge to
 * MaxAge window from its relatives: its next elder sibling or its parents cap it from above, and
 * its eldest child or next younger sibling raise it from below. Characters are then drawn in
 * random order and given an age inside their window, pulled toward a spouse who already has an
 * age. After each draw, the cascade methods spread the narrowed bounds to relatives still waiting,
 * so later draws stay consistent. Zero in Age, MinAge and MaxAge means the value has not been set
 * yet.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.InitialPopulation
{
    /// <summary>
    /// Keeps only the Game, for its random number source, so the same instance can process more
    /// than one house list.
    /// </summary>
    internal class AgeCalculation
    {
        private readonly Game Game;

        public AgeCalculation(Game game)
        {
            Game = game;
        }

        public void CalculateAges(PooledList<HouseRecord> houseList)
        {
            // Gathers the members of every house into one pooled work list; the capacity is only a
            // starting size, and the using block hands the list back when done.
            using (PooledList<CharRecord> allCharList = PooledList<CharRecord>.Get(houseList.Count * 13))
            {
                for (int i = 0; i < houseList.Count; i++)
                {
                    allCharList.AddFromList(houseList[i].MemberList);
                }

                // This first pass gives every character a window. Relatives whose bounds are still
                // zero are computed on demand by the recursion inside the local methods.
                for (int i = 0; i < allCharList.Count; i++)
                {
                    RecalculateMaxAgeLocal(allCharList[i]);
                    RecalculateMinAgeLocal(allCharList[i]);
                }

                // Random order changes which ages are fixed first, and so which windows constrain
                // the later draws. Each pass fixes one age and removes that character, so the loop
                // runs once per collected character.
                while (allCharList.Count > 0)
                {
                    int randomIndex = Game.Random.Next(allCharList.Count);
                    CharRecord character = allCharList[randomIndex];

                    // The age lands between the quarter and half points of the window. With MinAge
                    // 20 and MaxAge 60 the span is 40, so the result is 20 + 10 + up to 10, which
                    // is 30 to 40 after rounding.
                    character.Age = (int)System.Math.Round(character.MinAge + (character.MaxAge - character.MinAge) / 4f + (float)Game.Random.NextDouble() * (character.MaxAge - character.MinAge) / 4f);
                    // If you're spouses, then prefer to be within 10 years of your partner
                    if (character.Spouse != null && character.Spouse.Age != 0 && Math.Abs(character.Age - character.Spouse.Age) > 10)
                    {
                        // Only a spouse who has already been drawn counts. The average is clamped
                        // into this character's own window: own age 30 and spouse 50 give 40, but
                        // with MaxAge 35 the result is 35.
                        character.Age = Math.Max(character.MinAge, Math.Min(character.MaxAge, (character.Age + character.Spouse.Age) / 2));
                    }

                    // Now that Age is non-zero, the local recalculations pin MaxAge and MinAge to
                    // it. Any change then spreads to relatives who have not been drawn yet.
                    RecalculateMaxAgeCascade(character);
                    RecalculateMinAgeCascade(character);

                    allCharList.RemoveAt(randomIndex);
                }
            }
        }

        /// <summary>
        /// Computes the upper bound. An assigned age pins it; otherwise the bound starts at 65 and
        /// is tightened. A relative whose MaxAge is still 0 is computed recursively before it is
        /// used.
        /// </summary>
        private void RecalculateMaxAgeLocal(CharRecord character)
        {
            if (character.Age != 0)
            {
                character.MaxAge = character.Age;

                return;
            }

            int maxAge = 65;
            bool checkedSiblings = false;

            // Birth order is read from the father's child list when there is a father, otherwise
            // from the mother's. Index 0 is the eldest, because CharRecord.Get appends each child
            // as it is created.
            CharRecord parent = character.Father ?? character.Mother;
            if (parent != null)
            {
                int childIndex = parent.ChildList.IndexOf(character);
                // A younger child is capped one year below its next elder sibling, so an elder
                // aged 30 gives 29. Parents are not checked in this case, because the eldest child
                // already carries their limit.
                if (childIndex > 0)
                {
                    checkedSiblings = true;

                    CharRecord elderSibling = parent.ChildList[childIndex - 1];
                    if (elderSibling.Age != 0)
                    {
                        maxAge = Math.Min(maxAge, elderSibling.Age - 1);
                    }
                    else
                    {
                        if (elderSibling.MaxAge == 0)
                        {
                            RecalculateMaxAgeLocal(elderSibling);
                        }

                        maxAge = Math.Min(maxAge, elderSibling.MaxAge - 1);
                    }
                }
            }

            // Only the eldest child, or a character with no parents, is bounded by the parents
            // directly. It must be at least AdultAge + 1 years younger than each parent, so a
            // father aged 50 gives 50 - AdultAge - 1.
            if (!checkedSiblings)
            {
                if (character.Father != null)
                {
                    if (character.Father.Age != 0)
                    {
                        maxAge = Math.Min(maxAge, character.Father.Age - PersonalDom.AdultAge - 1);
                    }
                    else
                    {
                        if (character.Father.MaxAge == 0)
                        {
                            RecalculateMaxAgeLocal(character.Father);
                        }

                        maxAge = Math.Min(maxAge, character.Father.MaxAge - PersonalDom.AdultAge - 1);
                    }
                }

                if (character.Mother != null)
                {
                    if (character.Mother.Age != 0)
                    {
                        maxAge = Math.Min(maxAge, character.Mother.Age - PersonalDom.AdultAge - 1);
                    }
                    else
                    {
                        if (character.Mother.MaxAge == 0)
                        {
                            RecalculateMaxAgeLocal(character.Mother);
                        }

                        maxAge = Math.Min(maxAge, character.Mother.MaxAge - PersonalDom.AdultAge - 1);
                    }
                }
            }

            character.MaxAge = maxAge;
        }

        /// <summary>
        /// Recomputes the upper bound and, only when it changed, rechecks what it limits: the next
        /// younger sibling, which reaches the rest in turn, and every own child. An unchanged bound
        /// ends the recursion.
        /// </summary>
        private void RecalculateMaxAgeCascade(CharRecord character)
        {
            int oldMaxAge = character.MaxAge;

            RecalculateMaxAgeLocal(character);

            if (oldMaxAge != character.MaxAge)
            {
                CharRecord parent = character.Father ?? character.Mother;
                if (parent != null)
                {
                    int childIndex = parent.ChildList.IndexOf(character);
                    if(childIndex < parent.ChildList.Count - 1)
                    {
                        // Make sure next child does's exceed this child
                        RecalculateMaxAgeCascade(parent.ChildList[childIndex + 1]);
                    }
                }

                for (int i = 0; i < character.ChildList.Count; i++)
                {
                    // Make sure children aren't too old compared to new age for this character
                    RecalculateMaxAgeCascade(character.ChildList[i]);
                }
            }
        }

        /// <summary>
        /// Mirrors the upper-bound method for the lower bound. The floor starts at 1, or at
        /// AdultAge + 1 for anyone who has a spouse.
        /// </summary>
        private void RecalculateMinAgeLocal(CharRecord character)
        {
            if (character.Age != 0)
            {
                character.MinAge = character.Age;

                return;
            }

            int minAge = character.Spouse == null ? 1 : PersonalDom.AdultAge + 1;

            // Force to be the same or older than children
            if (character.ChildList.Count > 0)
            {
                // Only the eldest child is checked, since every younger sibling is already bounded
                // below it. An eldest child aged 10 raises the minimum to 10 + AdultAge + 1.
                CharRecord firstChild = character.ChildList[0];
                if (firstChild.Age != 0)
                {
                    minAge = Math.Max(minAge, firstChild.Age + PersonalDom.AdultAge + 1);
                }
                else
                {
                    if (firstChild.MinAge == 0)
                    {
                        RecalculateMinAgeLocal(firstChild);
                    }

                    minAge = Math.Max(minAge, firstChild.MinAge + PersonalDom.AdultAge + 1);
                }
            }

            // Force to be older than younger sibling
            CharRecord parent = character.Father ?? character.Mother;
            if (parent != null)
            {
                int childIndex = parent.ChildList.IndexOf(character);
                if(childIndex < parent.ChildList.Count - 1)
                {
                    // A younger sibling aged 12 forces this character to be at least 13.
                    CharRecord youngerSibling = parent.ChildList[childIndex + 1];
                    if (youngerSibling.Age != 0)
                    {
                        minAge = Math.Max(minAge, youngerSibling.Age + 1);
                    }
                    else 
                    {
                        if (youngerSibling.MinAge == 0)
                        {
                            RecalculateMinAgeLocal(youngerSibling);
                        }

                        minAge = Math.Max(minAge, youngerSibling.MinAge + 1);
                    }
                }
            }

            character.MinAge = minAge;
        }

        /// <summary>
        /// When the lower bound changed, an eldest child pushes up both parents. Any other child
        /// pushes up only its next elder sibling, and that push reaches the eldest and then the
        /// parents in turn.
        /// </summary>
        private void RecalculateMinAgeCascade(CharRecord character)
        {
            int oldMinAge = character.MinAge;

            RecalculateMinAgeLocal(character);

            if (oldMinAge != character.MinAge)
            {
                CharRecord parent = character.Father ?? character.Mother;
                if (parent != null)
                {
                    if (parent.ChildList[0] == character)
                    {
                        // Make sure parent is old enough to have this child
                        if (character.Father != null)
                        {
                            RecalculateMinAgeCascade(character.Father);
                        }
                        if (character.Mother != null)
                        {
                            RecalculateMinAgeCascade(character.Mother);
                        }
                    }
                    else
                    {
                        // Make sure previous child isn't too young compared to new age for this character
                        int childIndex = parent.ChildList.IndexOf(character);

                        RecalculateMinAgeCascade(parent.ChildList[childIndex - 1]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pooled working record for one generated person. It links parents, children, house and
    /// spouse, and carries the age window that AgeCalculation fills in.
    /// </summary>
    internal class CharRecord : DisposablePooledObject
    {
        private CharRecord()
        {
            // ChildList is a read-only view created once over _ChildList, so later adds and clears
            // show through it, while only Get can add children.
            ChildList = _ChildList.AsReadOnly();
        }

        public static CharRecord Get(BiologicalSex sex, int generation, CharRecord father, CharRecord mother)
        {
            CharRecord returnValue = Get(() => new CharRecord());
            returnValue.Sex = sex;
            returnValue.Generation = generation;
            returnValue.Father = father;
            returnValue.Mother = mother;

            // Registering the new record with its parents here makes child-list order equal to
            // creation order, which the age logic reads as eldest first.
            if(returnValue.Father != null)
            {
                returnValue.Father._ChildList.Add(returnValue);
            }
            if(returnValue.Mother != null)
            {
                returnValue.Mother._ChildList.Add(returnValue);
            }

            // OnRelease does not reset the ages, so a reused record is zeroed here, restoring the
            // not-set marker the age logic tests.
            returnValue.Age = 0;
            returnValue.MinAge = 0;
            returnValue.MaxAge = 0;

            return returnValue;
        }

        public int Generation { get; private set; }
        public BiologicalSex Sex { get; private set; }
        public CharRecord Father { get; private set; }
        public CharRecord Mother { get; private set; }
        public IList<CharRecord> ChildList { get; private set; }
        private List<CharRecord> _ChildList = new List<CharRecord>();

        public Character ActualCharacter; // Kept here for simplicity

        public HouseRecord House; // Kept for simplicity
        public CharRecord Spouse; // Kept for simplicity
        public bool IsDominantSpouse; // Kept for simplicity

        public int Age; // Kept for simplicity, but is exclusive from MinAge or MaxAge, so don't use alongside
        public int MinAge; // Kept for simplicity
        public int MaxAge; // Kept for simplicity

        /// <summary>
        /// Drops every reference so a pooled record keeps no other records or characters alive.
        /// Generation and Sex are left as they are; the next Get overwrites them.
        /// </summary>
        protected override void OnRelease()
        {
            _ChildList.Clear();
            ActualCharacter = null;

            House = null;
            Spouse = null;
            Father = null;
            Mother = null;
        }
    }

    /// <summary>
    /// Pooled record of one generated house, holding its home system, its type and its ordered
    /// member records.
    /// </summary>
    internal class HouseRecord : DisposablePooledObject
    {
        private HouseRecord()
        {
            MemberList = _MemberList.AsReadOnly();
        }

        public static HouseRecord Get(StarSystem homeSystem, House actualHouse, HouseType houseType)
        {
            HouseRecord returnValue = Get(() => new HouseRecord());
            returnValue.HomeSystem = homeSystem;
            returnValue.ActualHouse = actualHouse;
            returnValue.HouseType = houseType;

            return returnValue;
        }

        public House ActualHouse { get; private set; }
        public StarSystem HomeSystem { get; private set; }
        public HouseType HouseType { get; private set; }

        public IList<CharRecord> MemberList { get; private set; }
        private List<CharRecord> _MemberList = new List<CharRecord>();

        /// <summary>
        /// Riarch is the first member added, and Head is that member's eldest child; each is null
        /// when missing.
        /// </summary>
        public CharRecord Riarch { get { return _MemberList.Count > 0 ? _MemberList[0] : null; } }
        public CharRecord Head { get { return Riarch == null ? null : Riarch.ChildList.Count > 0 ? Riarch.ChildList[0] : null; } }

        protected override void OnRelease()
        {
            // Members are disposed together with the house, so the house record owns the member
            // records it holds.
            _MemberList.DisposeContentsAndClear();

            ActualHouse = null;
            HomeSystem = null;
        }

        public void AddMember(CharRecord character)
        {
            _MemberList.Add(character);
        }

        public void RemoveMember(CharRecord character)
        {
            _MemberList.Remove(character);
        }
    }
}
