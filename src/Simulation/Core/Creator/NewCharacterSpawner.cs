/*
 * A story context element that creates one new character on demand and then keeps returning it.
 * The first Get, or an explicit Match, creates the character through the core domain. Age bounds,
 * sex, house and optional parents come from child nodes. The element always reports a single item
 * with a value, even before anything is spawned. Reset clears the spawned character so the next
 * Get creates another.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class NewCharacterSpawner : StoryNodeContextElement<Character> {
        /// <summary>
        /// This holds the created character, or null when nothing has been created yet or the house
        /// link was empty.
        /// </summary>
        private Character SpawnedCharacter;
        /// <summary>
        /// This is set after the first Match attempt whether or not a character was created, which
        /// prevents repeated attempts until Reset.
        /// </summary>
        private bool IsSpawned;
        /// <summary>
        /// This is a re-entry guard. While a Get is in progress, nested calls return the current
        /// value instead of starting another spawn.
        /// </summary>
        private bool IsRecursiveGet;

        private StoryNumberPairNode Age;
        private StoryNullableEnumSelectionNode<BiologicalSex> Sex;
        private Link<Character> FatherLink;
        private Link<Character> MotherLink;
        private Link<House> HouseLink;

        private CoreDom CoreDom;

        /// <summary>
        /// These values are fixed, so the context treats the element as a single, always-present
        /// value.
        /// </summary>
        public override bool IsList => false;
        public override int NumItems => 1;
        public override bool HasValue => true;

        public NewCharacterSpawner() {
            HelpInfo = "WARNING: DO NOT REFER TO THIS SPAWNER WITHIN THIS CONTEXT OR MTTH AS THIS WILL\r\nGENERATE CHARACTERS OUTSIDE OF STORY EXECUTION";
            IsMandatory = false;
            // The element is forced to be non-mandatory, and the editor cannot switch that back
            // on.
            DisableMandatoryToggle();

            // The age bounds default to 20 and 30, and each is limited to the range 0 to 70.
            AddFixedChild(Age = new StoryNumberPairNode("Age", "Min", "Max", 20.0f, 0.0f, 70.0f, 30.0f, 0.0f, 70.0f));
            AddFixedChild(Sex = new StoryNullableEnumSelectionNode<BiologicalSex>());
            AddFixedChild(HouseLink = new Link<House>(null, false));
            // Father and mother are labelled links whose second argument is true, unlike the house
            // link.
            AddFixedChild(FatherLink = new Link<Character>("Father", true));
            AddFixedChild(MotherLink = new Link<Character>("Mother", true));
        }

        protected override void OnRefsUpdated() {
            base.OnRefsUpdated();
            CoreDom = Game?.Domains.Get<CoreDom>();
        }

        public override string GetDefaultName() {
            return "NewCharacter";
        }

        public override void Populate(EventUpdate update) {
            // Populating triggers the spawn through Get, then stores the character under the
            // element's variable name.
            update.SetParameter(VariableName, Get());
        }

        public override string GetDescriptionScript() {
            // Once a character exists, the description becomes a placeholder for the variable
            // name, resolved later from the populated parameter.
            return SpawnedCharacter == null ? "an unknown character" : "{" + VariableName + "}";
        }

        public override string GetExplanationScript() {
            return null;
        }

        public override object GetUntyped() {
            // This returns whatever has been spawned so far and does not trigger a spawn.
            return SpawnedCharacter;
        }

        public override IVariable GetAsSavedResult() {
            return SavedMatcherResult<Character>.Get(this);
        }

        public override bool Match() {
            if (!IsSpawned) {
                House house = HouseLink.Get();

                if (house != null) {
                    int minAge = (int) Math.Round(Age.GetValueX());
                    // The maximum is raised to at least the minimum. For example, Min 20.4 and Max
                    // 18 give a minimum of 20 and a maximum of 20.
                    int maxAge = (int) Math.Max(minAge, Math.Round(Age.GetValueY()));

                    BiologicalSex? chosenSex = Sex.GetSelectedItem();
                    // Sex may be null when no value is selected, and the parent links may be
                    // empty. All of these are passed unchanged to CreateCharacter.
                    SpawnedCharacter = CoreDom.NodeChanges.CreateCharacter(minAge, maxAge, chosenSex, FatherLink.Get(), MotherLink.Get(), house);
                }

                // An empty house link still marks the element as spawned, so the character stays
                // null until Reset.
                IsSpawned = true;
            }

            // Match always succeeds, so this element never rejects a story.
            return true;
        }

        /// <summary>
        /// This is intentionally a no-op, so a spawned character survives a reset of valid matches.
        /// </summary>
        public override void ResetValidMatches() {}

        public override Character Get() {
            if (!IsRecursiveGet) {
                IsRecursiveGet = true;

                // The story context checks that reads are allowed before anything is spawned.
                Story.Context.EnsureCanGet();

                if (!IsSpawned) {
                    Match();
                }

                // The guard is cleared only after Match returns, so a child link that reads this
                // element during spawning gets null.
                IsRecursiveGet = false;
            }

            return SpawnedCharacter;
        }

        /// <summary>
        /// Clearing the guard, the spawned flag and the character together lets the next Get create
        /// a new character.
        /// </summary>
        public override void Reset() {
            base.Reset();
            IsRecursiveGet = false;
            IsSpawned = false;
            SpawnedCharacter = null;
        }
    }
}
