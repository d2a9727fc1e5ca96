/*
 * Creates one new House, on demand, as a story context element and exposes it to the story. Match
 * spawns the house at most once per reset. If the linked legal head is null or PoliticsDom says
 * they cannot be current head, the head-generation options are copied into the args. When a
 * legal-head character is linked, they are then moved into the new house, hosted by it and set as
 * its legal head. Get and both Populate overloads call Match when needed, so reading the value
 * spawns the house. Reset clears the state so the next read spawns another.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator
{
    internal class NewHouseSpawner : StoryNodeContextElement<House>
    {
        /// <summary>
        /// Null until Match runs, and again after Reset.
        /// </summary>
        House SpawnedHouse;
        bool IsSpawned;
        /// <summary>
        /// True while Get is running. A Get reached again during EnsureCanGet or Match returns the
        /// current SpawnedHouse, which may still be null, instead of recursing.
        /// </summary>
        private bool IsRecursiveGet;
        private readonly Link<StarSystem> HomeSystemLink;
        private readonly Link<Character> LegalHeadLink;
        private readonly StoryBoolNode GenerateHeadIfNoneSpecifiedNode;
        private readonly StoryBoolNode GeneratedHeadIsOlderNode;
        private readonly StoryBoolNode GeneratedHeadHasFullFamilyNode;
        private readonly StoryBoolNode SetAsRulingHouseNode;

        #region Non-Initialize Refs
        CoreDom CoreDom;
        Simulation.Politics.PoliticsDom PoliticsDom;
        #endregion

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
            PoliticsDom = Game == null ? null : Game.Domains.Get<PoliticsDom>();
        }

        /// <summary>
        /// A single value that reports HasValue even before any house exists.
        /// </summary>
        public override bool IsList { get { return false; } }
        public override int NumItems { get { return 1; } }
        public override bool HasValue { get { return true; } }

        public NewHouseSpawner() : base(null, null)
        {
            HelpInfo = "WARNING: DO NOT REFER TO THIS SPAWNER WITHIN THIS CONTEXT OR MTTH AS THIS WILL\r\nGENERATE HOUSES OUTSIDE OF STORY EXECUTION. DO NOT USE PREDICTION FOR STORYLETS\r\nTHAT USE SPAWNED HOUSE.";
            IsMandatory = false;
            DisableMandatoryToggle();
            AddFixedChild(HomeSystemLink = new Link<StarSystem>("Home System", false));
            AddFixedChild(LegalHeadLink = new Link<Character>("Legal Head", "If this character cannot be the current head (e.g. they are underage), they will be ignored.", true));
            AddFixedChild(GenerateHeadIfNoneSpecifiedNode = new StoryBoolNode("Generate Head If None Specified"));
            AddFixedChild(GeneratedHeadIsOlderNode = new StoryBoolNode("Generate Head Is Older"));
            AddFixedChild(GeneratedHeadHasFullFamilyNode = new StoryBoolNode("Generate Head Has Full Family"));
            AddFixedChild(SetAsRulingHouseNode =new StoryBoolNode("Set As Ruling House"));
        }

        public override string GetDefaultName()
        {
            return "NewHouse";
        }

        public override void Populate(EventUpdate update)
        {
            // Get spawns the house if needed, so populating an update creates it.
            update.SetParameter(VariableName, Get());
        }

        public override void Populate(System.Collections.Generic.Dictionary<string, object> parameterDictionary)
        {
            parameterDictionary[VariableName] = Get();
        }

        public override string GetDescriptionScript()
        {
            // Before spawning, this returns the unknown-house text. After spawning, it returns a
            // placeholder named by VariableName.
            if (SpawnedHouse == null)
            {
                return Parameters.GetString("Type.House.Unknown", true, null);
            }
            return "{" + VariableName + "}";
        }

        public override string GetExplanationScript()
        {
            return null;
        }

        public override object GetUntyped()
        {
            // Returns the field directly, so it does not spawn a house and can be null.
            return SpawnedHouse;
        }

        public override IVariable GetAsSavedResult()
        {
            return SavedMatcherResult<House>.Get(this);
        }

        public override bool Match()
        {
            if (IsSpawned == false)
            {
                var generateCharacter = LegalHeadLink.Get();
                // The args come from a pool and are disposed once NewHouse has used them.
                using (var args = NewHouseArgs.Get(HomeSystemLink.Get()))
                {
                    // True when no head is linked or the linked one cannot be current head. Only
                    // then are the generation flags passed on.
                    var generateNew = generateCharacter == null || !PoliticsDom.Head.CanBeCurrentHead(generateCharacter);
                    if (generateNew)
                    {
                        args.GenerateMembersAndHead = GenerateHeadIfNoneSpecifiedNode.IsChecked;
                        args.HeadIsOlder = GeneratedHeadIsOlderNode.IsChecked;
                        args.GenerateFullFamily = GeneratedHeadHasFullFamilyNode.IsChecked;
                    }
                    SpawnedHouse = PoliticsDom.GenerateNew.NewHouse(args);
                }

                if (generateCharacter != null)
                {
                    // Order matters: the house membership changes first, then the hosting house,
                    // then the legal head of the new house is set.
                    CoreDom.EdgeChanges.ChangeHouseOfCharacter(generateCharacter, SpawnedHouse, null);
                    CoreDom.EdgeChanges.ChangeHostingHouse(generateCharacter, SpawnedHouse);
                    PoliticsDom.Head.SetLegalHead(generateCharacter, SpawnedHouse, null);
                }

                // Set only after the house is fully built, so later calls to Match return true
                // without spawning again.
                IsSpawned = true;
            }

            // Always returns true, because the element always produces a house.
            return true;
        }

        public override void ResetValidMatches()
        {
        }
        public override House Get()
        {
            if (IsRecursiveGet == false)
            {
                IsRecursiveGet = true;
                // Runs before any spawn, so a story context that cannot be read yet is checked
                // before a house is created.
                Story.Context.EnsureCanGet();
                if (IsSpawned == false)
                {
                    Match();
                }
                IsRecursiveGet = false;
            }

            return SpawnedHouse;
        }

        /// <summary>
        /// Clears all three state fields, so the next Match or Get builds a fresh house.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            IsRecursiveGet = false;
            IsSpawned = false;
            SpawnedHouse = null;
        }
    }
}
