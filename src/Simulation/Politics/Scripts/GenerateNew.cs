/*
 * Builds new houses with optional generated heads and families, and new noble heirs, through the
 * core domain's node and edge changes. NewHouseArgs is a pooled argument object. It is taken with
 * Get, filled in, and disposed to return it to the pool, and OnRelease clears every field so a
 * reused instance starts from defaults. When GenerateRelativeNoble is set, NewHouse calls itself
 * once to create a related house whose head becomes the spouse's parent. NewNobleHeir derives an
 * heir's birth time from the house head's age and a random offset.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts {
    using System;
    using Telmetra.StarDynasties.Engine.Data.Entities;
    using Telmetra.StarDynasties.Engine.Memory;
    using Simulation.Core;

    /// <summary>
    /// Arguments used by NewHouse.
    /// </summary>
    internal class NewHouseArgs : DisposablePooledObject {
        public Boolean GenerateMembersAndHead;
        public Boolean HeadIsOlder;
        public Boolean GenerateFullFamily;
        public Boolean GenerateRelativeNoble;
        public Boolean SetAsRulingHouse;
        /// <summary>
        /// The instance comes from the pool or from the factory. HomeSystem is set after it is
        /// taken, because OnRelease cleared it.
        /// </summary>
        public static NewHouseArgs Get(StarSystem homeSystem) {
            NewHouseArgs resource = Get<NewHouseArgs>(()=> { return new NewHouseArgs();}, 128);
            resource.HomeSystem = homeSystem;
            return resource;
        }
        public StarSystem HomeSystem { get; private set; }

        protected NewHouseArgs() { }

        protected override void OnRelease() {
            this.GenerateMembersAndHead = false;
            this.HeadIsOlder = false;
            this.GenerateFullFamily = false;
            this.GenerateRelativeNoble = false;
            this.SetAsRulingHouse = false;
            this.HomeSystem = null;
        }
    }


    internal class GenerateNew {
        private Game                         Game;
        private CoreDom                      CoreDom;
        private PersonalDom                  PersonalDom;
        private Telmetra.StarDynasties.Engine.VisibilityDom VisibilityDom;
        private PoliticsDom                  PoliticsDom;

        public GenerateNew(Game game) {
            this.Game          = game;
            this.CoreDom          = this.Game.Domains.Get<CoreDom>();
            this.PersonalDom       = this.Game.Domains.Get<PersonalDom>();
            this.VisibilityDom = this.Game.Domains.Get<Telmetra.StarDynasties.Engine.VisibilityDom>();
            this.PoliticsDom    = this.Game.Domains.Get<PoliticsDom>();
        }

        internal House NewHouse(NewHouseArgs newHouseArgs) {
            House house = this.CoreDom.NodeChanges.CreateHouse();
            this.CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(house, newHouseArgs.HomeSystem);
            if(newHouseArgs.GenerateMembersAndHead) {
                // An elder character, with 50 and 60 passed as its first two values, is created
                // only for a full family whose head is not older. It is then used as the head's
                // father or mother according to its sex.
                Character firstWifeOrNull = newHouseArgs.HeadIsOlder || !newHouseArgs.GenerateFullFamily ? null : this.CoreDom.NodeChanges.CreateCharacter(50, 60, null, null, null, house);
                Int32 anyHeadAge = newHouseArgs.HeadIsOlder ? 45 : 29;
                // For example, a younger head with no elder gives the pair 29 and 44, and an older
                // head gives 45 and 60. With an elder, the second value is the elder's age minus
                // 14.
                Int32 parentAge  = firstWifeOrNull == null ? (anyHeadAge + 15) : (this.PersonalDom.GetAgeInYears(firstWifeOrNull) - 14);


                Character inHeadOrNull = this.CoreDom.NodeChanges.CreateCharacter(anyHeadAge, parentAge, null, father: firstWifeOrNull?.Sex == BiologicalSex.Male ? firstWifeOrNull : null, mother: firstWifeOrNull?.Sex == BiologicalSex.Female ? firstWifeOrNull : null, initialHouse: house);
                this.CoreDom.EdgeChanges.SetLegalHead(inHeadOrNull);
                if(newHouseArgs.GenerateFullFamily) {
                    Character formerHeaderOrNull = null;
                    if(newHouseArgs.GenerateRelativeNoble) {
                        // The relative house is built with a head only and no full family, so the
                        // recursion stops after one level. Because it is not a ruling house, it is
                        // also reported to the visibility domain. The using block returns its args
                        // to the pool.
                        using(NewHouseArgs relativeHouseArgs = NewHouseArgs.Get(newHouseArgs.HomeSystem)) {
                            relativeHouseArgs.GenerateMembersAndHead = true;
                            relativeHouseArgs.HeadIsOlder = true;
                            House relativeHouse = this.NewHouse(relativeHouseArgs);
                            formerHeaderOrNull = relativeHouse.GetCurrentHead();
                        }
                    }
                    // The spouse takes the opposite sex to the head. The spouse's second age value
                    // is 45, or the relative head's age minus 14, and the relative head becomes
                    // the spouse's father or mother by sex.
                    Character spouse       = this.CoreDom.NodeChanges.CreateCharacter(29, formerHeaderOrNull == null ? 45 : (this.PersonalDom.GetAgeInYears(formerHeaderOrNull) - 14), inHeadOrNull.Sex == BiologicalSex.Male ? BiologicalSex.Female : BiologicalSex.Male, formerHeaderOrNull?.Sex == BiologicalSex.Male ? formerHeaderOrNull : null, formerHeaderOrNull?.Sex == BiologicalSex.Female ? formerHeaderOrNull : null, house);
                    this.PersonalDom.Marry(inHeadOrNull, spouse);
                    spouse.SetLastName(inHeadOrNull.LastName);

                    // A sibling of the head is created with both age values 5 below and above the
                    // head's, and with the same elder as parent.
                    this.CoreDom.NodeChanges.CreateCharacter(anyHeadAge - 5, parentAge + 5, null, father: firstWifeOrNull?.Sex == BiologicalSex.Male ? firstWifeOrNull : null, mother: firstWifeOrNull?.Sex == BiologicalSex.Female ? firstWifeOrNull : null, initialHouse: house);

                    // Children are created only if the younger spouse is at least 15. For example,
                    // ages 29 and 31 give childAge 14, so child1 gets the pair 8 and 14. If child1
                    // turns out 10, child2 gets 3 and 9.
                    Int32 childAge = Math.Min(this.PersonalDom.GetAgeInYears(inHeadOrNull), this.PersonalDom.GetAgeInYears(spouse)) - 15;
                    if(childAge >= 0) {
                        Character child1 = this.CoreDom.NodeChanges.CreateCharacter(Math.Max(0, childAge - 6), childAge, null, inHeadOrNull.Sex == BiologicalSex.Male ? inHeadOrNull : spouse, inHeadOrNull.Sex == BiologicalSex.Female ? inHeadOrNull : spouse, house);

                        childAge = this.PersonalDom.GetAgeInYears(child1) - 1;
                        if(childAge >= 0) {
                            Character child2 = this.CoreDom.NodeChanges.CreateCharacter(Math.Max(0, childAge - 6), childAge, null, inHeadOrNull.Sex == BiologicalSex.Male ? inHeadOrNull : spouse, inHeadOrNull.Sex == BiologicalSex.Female ? inHeadOrNull : spouse, house);
                        }
                    }
                }
            }
            // A ruling house is set as the home system's ruler. Any other house is reported to the
            // visibility domain as a new aristocratic house.
            if(newHouseArgs.SetAsRulingHouse) {
                this.CoreDom.EdgeChanges.SetRulingHouse(house);
            } else {
                this.VisibilityDom.AristocraticHouseCreated(house);
            }


            PoliticsDom.SetName(house);
            return house;
        }

        internal Character NewNobleHeir(House nobleHouse, BiologicalSex? sex) {
            Character currentHead = nobleHouse.LegalHead;
            Int32 ageInYears = this.PersonalDom.GetAgeInYears(currentHead);
            Int32 relativeBirthTick;

            // Use the legal head as a parent if old enough.
            Character         wifeOrNull;
            Character         husbandOrNull;
            // A head at least twice the adult age becomes the heir's father or mother by sex. The
            // heir's age is then drawn between AdultAge and the smaller of AristocratMaxAge and
            // the head's age minus AdultAge, but never below AdultAge. A head aged exactly 2 ×
            // AdultAge therefore yields an heir of exactly AdultAge years.
            if(ageInYears >= PersonalDom.AdultAge * 2) {

                Int32 minPossibleAge = TimeDom.YearsToTicks(PersonalDom.AdultAge);
                Int32 maxPossibleAge = TimeDom.YearsToTicks(Math.Min(MarriageEvent.AristocratMaxAge, Math.Max(PersonalDom.AdultAge, (ageInYears - PersonalDom.AdultAge))));

                husbandOrNull = currentHead.Sex == BiologicalSex.Male ? currentHead : null;
                wifeOrNull = currentHead.Sex == BiologicalSex.Female ? currentHead : null;
                relativeBirthTick = minPossibleAge + this.Game.Random.Next(maxPossibleAge - minPossibleAge + 1);
            } else {
                husbandOrNull = null;
                wifeOrNull = null;
                // A younger head is not made a parent. The heir's age is drawn uniformly in whole
                // years from AdultAge to AristocratMaxAge inclusive, while the branch above draws
                // in ticks.
                relativeBirthTick = TimeDom.YearsToTicks(PersonalDom.AdultAge + this.Game.Random.Next(MarriageEvent.AristocratMaxAge - PersonalDom.AdultAge + 1));
            }

            // The birth time is the current tick minus the drawn age, keeping the current
            // sub-tick.
            WorldTime birthTime = new WorldTime(this.Game.Galaxy.CurrentTime.Tick - relativeBirthTick, this.Game.Galaxy.CurrentTime.SubTick);

            // A given sex is used as it is. Otherwise 0 or 1 is drawn with equal chance and cast
            // to BiologicalSex.
            BiologicalSex heirSex = (BiologicalSex)(sex.HasValue ? (Int32)sex : this.Game.Random.Next(2) == 0 ? 0 : 1);
            return this.CoreDom.NodeChanges.CreateCharacter(birthTime, heirSex, husbandOrNull, wifeOrNull, nobleHouse);
        }
    }
}
