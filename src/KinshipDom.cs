/*
 * Computes and caches two measures of how closely characters are related: a genetic distance over
 * blood links, and a wider kin distance that also crosses marriages. Both come from graph
 * traversals capped at parameter-defined maxima, and any pair beyond the cap is marked unrelated.
 * Results are stored on each CharacterRelationship. The getters read the source's relationship,
 * then the reverse one, and traverse only when both are uncalculated. Recalculation walks the kin
 * around a changed character, rewrites the stored distances and publishes a change event per
 * altered relationship. Band helpers sort distances into close, normal and distant kin, and a
 * power curve turns a distance into a kinship factor.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
    [After(typeof(PersonalDom))]
    internal class KinshipDom : Domain
    {
        /// <summary>
        /// int.MaxValue marks a relationship whose distance has not been computed yet. The getters
        /// test for this literal value before falling back to the reverse relationship or a
        /// traversal.
        /// </summary>
        internal const int GeneticDistanceNotCalculated = int.MaxValue;
        internal const int KinDistanceNotCalculated = int.MaxValue;
        /// <summary>
        /// Traversal results above the configured maximum are replaced with these, so a returned
        /// distance is either within the maximum or exactly this value. The Are*Related checks
        /// compare for equality with it.
        /// </summary>
        internal const int GeneticDistanceUnrelated = 1000000;
        internal const int KinDistanceUnrelated = 1000000;

        /// <summary>
        /// Dijkstra search over the family graph as it stood at AtTime. Children and siblings born
        /// after AtTime are skipped, and the spouses used are those at AtTime. In genetic mode a
        /// node steps to its parents and siblings only if it is the start or one of its ancestors;
        /// other nodes may only step down to their children. Paths therefore climb through
        /// ancestors and then descend, which reaches cousins but never in-laws.
        /// </summary>
        private class CharacterGraphAtTimeTraverser : DijkstraGraphTraverser<Character>
        {
            private bool OnlyTraverseGeneticLinks;
            /// <summary>
            /// Rebuilt on each genetic-mode call. It holds the start plus every node reached as the
            /// father or mother of a member.
            /// </summary>
            private HashSet<Character> StartingCharacterAndTheirAncestors;
            /// <summary>
            /// Reused across nodes and cleared before each fill, so no list is allocated per
            /// visited node.
            /// </summary>
            private List<Character> SpouseScratchList = new List<Character>();
            private WorldTime AtTime;

            public CharacterGraphAtTimeTraverser() : base()
            {
            }
            
            public int GetKinDistance(Character startCharacter, int maxTraversalDistance, Character targetCharacter, bool onlyTraverseGeneticLinks, WorldTime atTime)
            {
                return Traverse(startCharacter, maxTraversalDistance, targetCharacter, onlyTraverseGeneticLinks, atTime);
            }

            /// <summary>
            /// Stores the mode and time in fields before the base search runs, because the
            /// overrides below read them on every expansion. One instance therefore serves one
            /// traversal at a time.
            /// </summary>
            protected int Traverse(Character startCharacter, int maxTraversalDistance, Character targetCharacter, bool onlyTraverseGeneticLinks, WorldTime atTime)
            {
                OnlyTraverseGeneticLinks = onlyTraverseGeneticLinks;
                AtTime = atTime;
                if (OnlyTraverseGeneticLinks)
                {
                    // A fresh set is needed so ancestors of an earlier start do not unlock upward
                    // steps in this search.
                    StartingCharacterAndTheirAncestors = new HashSet<Character>();
                    StartingCharacterAndTheirAncestors.Add(startCharacter);
                }
                
                return Traverse(startCharacter, maxTraversalDistance, targetCharacter);
            }
            
            /// <summary>
            /// Parent, full-sibling and child steps cost 2, and spouse steps cost 3. For example,
            /// in genetic mode a first cousin is self→parent (2), parent→parent's sibling (2), then
            /// sibling→child (2), giving 6.
            /// </summary>
            protected override void AddAllNeighboursToFrontier(Character currentNode, int distance)
            {
                if (!OnlyTraverseGeneticLinks || StartingCharacterAndTheirAncestors.Contains(currentNode))
                {
                    Character father = currentNode.Father;
                    Character mother = currentNode.Mother;
                    
                    if (father != null)
                        AddNeighbourToFrontier(currentNode, father, distance + 2);

                    if (mother != null)
                    {
                        AddNeighbourToFrontier(currentNode, mother, distance + 2);
                        if (father != null)
                        {
                            // Only full siblings, the children shared by both parents, are linked
                            // directly. Half-siblings are reached through the shared parent at
                            // cost 4.
                            foreach(Character sibling in father.ChildList.Intersect(mother.ChildList))
                                if (sibling != currentNode && AtTime.IsLaterThanOrTheSame(sibling.BirthDate))
                                    AddNeighbourToFrontier(currentNode, sibling, distance + 2);
                        }
                    }
                }
                
                // Children are added from every node in both modes, as long as they were born by
                // AtTime. This is what lets non-ancestors extend the path downward.
                foreach(Character child in currentNode.ChildList)
                    if (AtTime.IsLaterThanOrTheSame(child.BirthDate))
                        AddNeighbourToFrontier(currentNode, child, distance + 2);

                // Marriage links are skipped in genetic mode. In kin mode a spouse sits at 3 and a
                // parent-in-law at 5.
                if (!OnlyTraverseGeneticLinks)
                {
                    this.SpouseScratchList.Clear();
                    currentNode.AppendSpousesAtTime(AtTime, SpouseScratchList);
                    for (int i = 0; i < SpouseScratchList.Count; i++)
                        AddNeighbourToFrontier(currentNode, SpouseScratchList[i], distance + 3);
                }
            }

            /// <summary>
            /// Grows the ancestor set. A node joins when it has no predecessor (the start), or when
            /// it was reached as the father or mother of a node already in the set. Siblings and
            /// children of ancestors stay out, so they can only extend downward.
            /// </summary>
            protected override void VisitUpdateAction(Character parentNode, Character thisNode)
            {
                if (OnlyTraverseGeneticLinks)
                {
                    if (parentNode == null || ((parentNode.Father == thisNode || parentNode.Mother == thisNode) && StartingCharacterAndTheirAncestors.Contains(parentNode)))
                        StartingCharacterAndTheirAncestors.Add(thisNode);
                }

            }
        }
        
        /// <summary>
        /// Collects every node the base traversal explores within the given range.
        /// </summary>
        private class GetAllKinGraphTraverser : CharacterGraphTraverser
        {
            private HashSet<Character> ExploredSet;

            public GetAllKinGraphTraverser()
                : base()
            {
                this.ExploredSet = new HashSet<Character>();
            }

            public HashSet<Character> GetAllKin(Character character, int maxTraversalDistance, bool onlyTraverseGeneticLinks)
            {
                // A new set is made per call because the set itself is returned.
                // RecalculateKinDistancesInLocality merges two results, which relies on them being
                // separate objects.
                this.ExploredSet = new HashSet<Character>();
                
                this.Traverse(character, maxTraversalDistance, null, onlyTraverseGeneticLinks);

                return this.ExploredSet;
            }

            protected override void ExploreNode(Character currentNode, int lengthOfShortestPath)
            {
                this.ExploredSet.Add(currentNode);
            }
        }

        /// <summary>
        /// Writes the distance from one start character to every node within MaxKinDistance. It
        /// then resets to unrelated any character the start knows, or is known by, that the
        /// traversal did not reach, such as kin whose link has since disappeared.
        /// </summary>
        private class UpdateKinDistancesGraphTraverser : CharacterGraphTraverser
        {
            private Character StartCharacter;
            /// <summary>
            /// Holds the characters reached during the current Update and is cleared at its end, so
            /// the instance can be reused.
            /// </summary>
            private HashSet<Character> RemainedKinSet;
            private KinshipDom Kinship;

            public UpdateKinDistancesGraphTraverser(Game game) : base()
            {
                Kinship = game.Domains.Get<KinshipDom>();
                this.RemainedKinSet = new HashSet<Character>();
            }

            public void Update(Character startCharacter)
            {
                this.StartCharacter = startCharacter;
                this.Traverse(this.StartCharacter, KinshipDom.MaxKinDistance, null, false);
                
                // ModifyKinDistance writes only where a relationship exists and the value differs.
                // Characters already marked unrelated therefore publish no event.
                foreach (Character knowCharacter in startCharacter.KnownCharacterList.Where(c => !this.RemainedKinSet.Contains(c)))
                    Kinship.ModifyKinDistance(StartCharacter, knowCharacter, KinshipDom.KinDistanceUnrelated);

                foreach (Character knowsCharacter in startCharacter.CharactersThatKnowThisList.Where(c => !this.RemainedKinSet.Contains(c)))
                    Kinship.ModifyKinDistance(StartCharacter, knowsCharacter, KinshipDom.KinDistanceUnrelated);
                
                this.RemainedKinSet.Clear();
            }

            protected override void ExploreNode(Character currentNode, int lengthOfShortestPath)
            {
                // Updates both directions of the pair, not just the start character's
                // relationship.
                Kinship.ModifyKinDistance(StartCharacter, currentNode, lengthOfShortestPath);
                this.RemainedKinSet.Add(currentNode);
            }
        }

        /// <summary>
        /// Unlike the unmasked updater, this one only writes entries for characters it reaches; it
        /// never resets entries for characters outside range.
        /// </summary>
        private class UpdateMaskedKinDistancesGraphTraverser : CharacterGraphTraverserMasked
        {
            private Character StartCharacter;
            private KinshipDom Kinship;

            public UpdateMaskedKinDistancesGraphTraverser(Game game) : base()
            {
                Kinship = game.Domains.Get<KinshipDom>();
            }

            public void Update(Character startCharacter)
            {
                this.StartCharacter = startCharacter;
                this.Traverse(this.StartCharacter, KinshipDom.MaxKinDistance, null, false);
            }

            protected override void ExploreNode(Character currentNode, int lengthOfShortestPath)
            {
                Kinship.MaskedKinDistance.Set(StartCharacter, currentNode, lengthOfShortestPath);
            }
        }
        
        /// <summary>
        /// Denominator and shift fix the curve in CalculateKinshipFactor; see the worked numbers
        /// there.
        /// </summary>
        private static readonly float KinshipFactor_Denominator;

        private static readonly float KinshipFactor_KinDistanceShift;

        /// <summary>
        /// Inclusive upper bounds of the close, normal and distant kin bands used by the Are*Kin
        /// and Were*Kin helpers.
        /// </summary>
        internal static readonly int CloseKinAtDistanceLE;

        internal static readonly int NormalKinAtDistanceLE;

        /// <summary>
        /// Read from the same parameter as MaxKinDistance, so the distant band ends exactly where
        /// kin traversals stop.
        /// </summary>
        internal static readonly int DistantKinAtDistanceLE;

        internal static readonly int MaxGeneticDistance;

        internal static readonly int MaxKinDistance;

        /// <summary>
        /// Pairs each kin type name with its partial kin term string, both loaded in the static
        /// constructor.
        /// </summary>
        private static readonly List<Tuple<string, string>> KinTypeTermMapping;

        public FamilyTreeHelper FamilyTreeHelper { get; private set; }

        /// <summary>
        /// Game-wide channel. Each change published here is also published on the source
        /// character's own CharacterKinship component.
        /// </summary>
        public CharacterKinship KinDistanceChangedEvent { get; private set; }

        public CharactersAwareOfCloseKin CharactersAwareOfCloseKin { get; private set; }

        public KinMemberUtilityFactor KinMemberUtilityFactor { get; private set; }

        public AllKinUtilityFactor AllKinUtilityFactor { get; private set; }

        public GeneticVisibilityRule GeneticVisibilityRule { get; private set; }

        private RelationshipsDom Relationships;

        private PersonalDom Personal;

        private KinshipParserExtensions parserExtensions;

        private CharacterGraphTraverser GetKinDistanceTraverser;

        private CharacterGraphAtTimeTraverser GetKinDistanceAtTimeTraverser;

        /// <summary>
        /// Each GetAllKin call on this shared traverser returns a new set, so earlier results stay
        /// intact after later calls.
        /// </summary>
        private GetAllKinGraphTraverser GetAllKinTraverser;

        private UpdateKinDistancesGraphTraverser AllKinDistancesUpdater;

        /// <summary>
        /// Created in Start rather than Awake, so masked lookups and masked updates need Start to
        /// have run first.
        /// </summary>
        private MaskedKinDistance MaskedKinDistance;

        private UpdateMaskedKinDistancesGraphTraverser AllKinDistancesUpdaterMasked;

        private PostLoadKinDistancesUpdater PostLoadKinDistancesUpdater;

        /// <summary>
        /// Reads all tuning values once, when the type is first used.
        /// </summary>
        static KinshipDom()
        {
            KinshipFactor_Denominator = Parameters.GetFloat("AI.KinshipFactor_Denominator");
            KinshipFactor_KinDistanceShift = Parameters.GetFloat("AI.KinshipFactor_KinDistanceShift");
            CloseKinAtDistanceLE = Parameters.GetInt("Kinship.MaxCloseKinDistance");
            NormalKinAtDistanceLE = Parameters.GetInt("Kinship.MaxNormalKinDistance");
            DistantKinAtDistanceLE = Parameters.GetInt("Kinship.MaxKinDistance");
            MaxGeneticDistance = Parameters.GetInt("Kinship.MaxGeneticDistance");
            MaxKinDistance = Parameters.GetInt("Kinship.MaxKinDistance");

            KinTypeTermMapping = new List<Tuple<string,string>>();
            // Each kin type name found in keys of the form KinType.<name>.PartialKinTerm is then
            // paired with that key's string value.
            List<string> kinTypes = Parameters.GetKeySubstringList("KinType[.](.*)[.]PartialKinTerm", "PartialKinTerm");
            for (int k = 0; k < kinTypes.Count; k++)
                KinTypeTermMapping.Add(new Tuple<string, string>(kinTypes[k], Parameters.GetString("KinType." + kinTypes[k] + ".PartialKinTerm")));
        }

        public KinRelationshipVerbalizer Verbalizer
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds the traversers and helpers and registers this domain's state checker, map mode,
        /// the kinRel parser delegate, the Family panel and two visibility rules.
        /// </summary>
        public override void Awake()
        {
            this.GetKinDistanceTraverser = new CharacterGraphTraverser();
            this.GetKinDistanceAtTimeTraverser = new CharacterGraphAtTimeTraverser();
            this.GetAllKinTraverser = new GetAllKinGraphTraverser();
            // The updater's constructor looks this domain up through the registry, so it receives
            // this same instance.
            this.AllKinDistancesUpdater = new UpdateKinDistancesGraphTraverser(this.Game);
            this.Verbalizer = new KinRelationshipVerbalizer(this.Game);
            this.Relationships = this.Game.Domains.Get<RelationshipsDom>();
            this.Personal = this.Game.Domains.Get<PersonalDom>();
            this.KinDistanceChangedEvent = new CharacterKinship();
            this.Game.Domains.Get<StateDom>().AddChecker(new KinshipStateChecker(this.Game));
            this.Game.Domains.Get<MapDom>().AddMapMode(new KinMapMode(this.Game));

            this.parserExtensions = new KinshipParserExtensions(this.Game);
            
            this.Game.ParsingManager.AddDelegate("kinRel", this.parserExtensions.kinRel);

            // The Family sub-panel is offered only for entities that are characters.
            this.Game.UIManager.AddEntitySubPanelFactory(
                typeof(FamilyPanel), "Family", 
                e => e is Character, 
                "minions", 
                "Panel.Family.Button.Tooltip");

            this.FamilyTreeHelper = new FamilyTreeHelper(this.Game);
            this.AllKinDistancesUpdaterMasked = new UpdateMaskedKinDistancesGraphTraverser(this.Game);

            this.KinMemberUtilityFactor = new KinMemberUtilityFactor(this.Game);
            this.AllKinUtilityFactor = new AllKinUtilityFactor(this.Game);
            this.PostLoadKinDistancesUpdater = new PostLoadKinDistancesUpdater();
            this.CharactersAwareOfCloseKin = new CharactersAwareOfCloseKin(this.Game);
            Game.Domains.Get<VisibilityDom>().AddRule(CharactersAwareOfCloseKin);

            this.GeneticVisibilityRule = new GeneticVisibilityRule(this.Game);
            Game.Domains.Get<VisibilityDom>().AddRule(GeneticVisibilityRule);

        }

        public override void Start()
        {
            base.Start();

            MaskedKinDistance = new MaskedKinDistance(this.Game);
        }

        public override void GameLoaded()
        {
            this.SetDistancesOnLoad();
        }
        
        /// <summary>
        /// Each character is handed to the post-load updater once.
        /// </summary>
        internal void SetDistancesOnLoad()
        {
            foreach (var character in this.Game.Galaxy.AllCharacterList)
                this.PostLoadKinDistancesUpdater.UpdateOneSided(character);
        }
        
        /// <summary>
        /// When the reverse relationship already holds a calculated distance, the new relationship
        /// copies it rather than traversing again, which keeps both directions equal. For example,
        /// if B→A already stores genetic distance 4, a new A→B gets 4. Only a value still at the
        /// not-calculated sentinel triggers a traversal.
        /// </summary>
        internal void SetDistancesOnCreate(CharacterRelationship relationship)
        {
            int geneticDistance = GeneticDistanceNotCalculated;
            int kinDistance = KinDistanceNotCalculated;
            var otherRelationship = relationship.TargetCharacter.GetRelationship(relationship.SourceCharacter);
            if (otherRelationship != null)
            {
                geneticDistance = otherRelationship.GeneticDistance;
                kinDistance = otherRelationship.KinDistance;
            }
            if (geneticDistance == GeneticDistanceNotCalculated)
                geneticDistance = this.CalculateGeneticDistance(relationship.SourceCharacter, relationship.TargetCharacter);
            if (kinDistance == KinDistanceNotCalculated)
                kinDistance = this.CalculateKinDistanceBetween(relationship.SourceCharacter, relationship.TargetCharacter);
            relationship.GeneticDistance = geneticDistance;
            relationship.KinDistance = kinDistance;
        }

        /// <summary>
        /// The birth-date gap check runs first on every call, so the recursion stops early once it
        /// reaches generations too close in age to the ancestor. A direct parent match is tested
        /// before the onlyThroughDead filter, so a living parent still counts. Only the links above
        /// the descendant's parents must be dead.
        /// </summary>
        public bool IsDescendant(Character ancestor, Character descendant, bool onlyThroughDead = false)
        {
            if (TimeDom.FloorDifferenceInYears(ancestor.BirthDate, descendant.BirthDate) < PersonalDom.AdultAge)
                return false;

            if (descendant.Father == ancestor || descendant.Mother == ancestor)
                return true;

            if (descendant.Father != null && (!onlyThroughDead || !descendant.Father.IsAlive()))
                if (this.IsDescendant(ancestor, descendant.Father, onlyThroughDead))
                    return true;
                
            if (descendant.Mother != null && (!onlyThroughDead || !descendant.Mother.IsAlive()))
                if (this.IsDescendant(ancestor, descendant.Mother, onlyThroughDead))
                    return true;
                
            return false;
        }

        /// <summary>
        /// Runs the general traverser in genetic mode, capped at MaxGeneticDistance.
        /// </summary>
        private int CalculateGeneticDistance(Character character, Character otherCharacter)
        {
            var distance = this.GetKinDistanceTraverser.GetKinDistance(character, KinshipDom.MaxGeneticDistance, otherCharacter, true);
            if (distance > KinshipDom.MaxGeneticDistance)
                distance = KinshipDom.GeneticDistanceUnrelated;

            return distance;
        }

        /// <summary>
        /// Checks the cached value on this side, then on the reverse side, and traverses only if
        /// neither is calculated. A computed result is returned but not stored.
        /// </summary>
        internal int GetGeneticDistanceBetween(Character character, Character otherCharacter)
        {
            CharacterRelationship relationship = character.GetRelationship(otherCharacter);
            if (relationship != null && relationship.GeneticDistance != int.MaxValue)
                return relationship.GeneticDistance;

            CharacterRelationship theirRelationship = otherCharacter.GetRelationship(character);
            if (theirRelationship != null && theirRelationship.GeneticDistance != int.MaxValue)
                return theirRelationship.GeneticDistance;

            return this.CalculateGeneticDistance(character, otherCharacter);
        }

        internal int CalculateKinDistanceBetween(Character character, Character otherCharacter)
        {
            var distance = this.GetKinDistanceTraverser.GetKinDistance(character, KinshipDom.MaxKinDistance, otherCharacter, false);
            if (distance > KinshipDom.MaxKinDistance)
                distance = KinshipDom.KinDistanceUnrelated;

            return distance;
        }

        /// <summary>
        /// Never consults the cached values on relationships, since a historical distance is always
        /// computed by the time-bounded traverser.
        /// </summary>
        internal int CalculateKinDistanceBetween(Character character, Character otherCharacter, WorldTime atTime)
        {
            var distance = this.GetKinDistanceAtTimeTraverser.GetKinDistance(character, KinshipDom.MaxKinDistance, otherCharacter, false, atTime);
            if (distance > KinshipDom.MaxKinDistance)
                distance = KinshipDom.KinDistanceUnrelated;

            return distance;
        }
        
        /// <summary>
        /// A null on either side counts as unrelated. The lookup order otherwise matches
        /// GetGeneticDistanceBetween, and a computed value is again not stored.
        /// </summary>
        public int GetKinDistanceBetween(Character character, Character otherCharacter)
        {
            if (character == null || otherCharacter == null)
                return KinDistanceUnrelated;

            var relationship = character.GetRelationship(otherCharacter);
            int distance = relationship == null ? int.MaxValue : relationship.KinDistance;
            if (distance == int.MaxValue)
            {
                var otherRelationship = otherCharacter.GetRelationship(character);
                distance = otherRelationship == null ? int.MaxValue : otherRelationship.KinDistance;
                if (distance == int.MaxValue)
                    distance = this.CalculateKinDistanceBetween(character, otherCharacter);
            }
            return distance;
        }

        /// <summary>
        /// The masked table signals a missing entry with -1, in which case the unmasked distance is
        /// used.
        /// </summary>
        public int GetKinDistanceBetweenMasked(Character character, Character otherCharacter)
        {
            if (character == null || otherCharacter == null)
                return KinDistanceUnrelated;

            int distance = this.MaskedKinDistance.Get(character, otherCharacter);
            if (distance == -1)
                return this.GetKinDistanceBetween(character, otherCharacter);

            return distance;
        }
        
        internal bool IsIncestDistance(Character character, Character otherCharacter)
        {
            // The comparison is strict, so a distance equal to MarriageEvent.MinGeneticDistance
            // does not count as incest.
            return this.GetGeneticDistanceBetween(character, otherCharacter) < MarriageEvent.MinGeneticDistance;
        }

        /// <summary>
        /// <see cref="KinshipDom.CloseKinAtDistanceLE" />
        /// </summary>
        internal bool AreCloseKin(Character character, Character otherCharacter)
        {
            return this.GetKinDistanceBetween(character, otherCharacter) <= KinshipDom.CloseKinAtDistanceLE;
        }

        /// <summary>
        /// Compares a genetic distance against the kin-distance close bound.
        /// </summary>
        internal bool AreCloseGeneticKin(Character character, Character otherCharacter)
        {
            return this.GetGeneticDistanceBetween(character, otherCharacter) <= KinshipDom.CloseKinAtDistanceLE;
        }

        internal bool WereCloseKin(Character character, Character otherCharacter, WorldTime atTime)
        {
            // Null or the current time uses the cached present-day distances. Any other time
            // forces a fresh time-bounded traversal.
            if (atTime == null || atTime.IsTheSameAs(this.Game.Galaxy.CurrentTime))
                return this.AreCloseKin(character, otherCharacter);
            else
                return this.CalculateKinDistanceBetween(character, otherCharacter, atTime) <= KinshipDom.CloseKinAtDistanceLE;
        }

        /// <summary>
        /// <see cref="KinshipDom.NormalKinAtDistanceLE" />
        /// </summary>
        internal bool AreNormalKin(Character character, Character otherCharacter)
        {
            int kinDistance = this.GetKinDistanceBetween(character, otherCharacter);
            // The normal band excludes the close band. With bounds of 4 and 8, a distance of 4 is
            // close, 6 is normal and 10 is neither.
            return (kinDistance > KinshipDom.CloseKinAtDistanceLE) && (kinDistance <= KinshipDom.NormalKinAtDistanceLE);
        }

        internal bool AreNormalOrCloserKin(Character character, Character otherCharacter)
        {
            return this.GetKinDistanceBetween(character, otherCharacter) <= KinshipDom.NormalKinAtDistanceLE;
        }

        /// <summary>
        /// Applies the same band test as AreNormalKin, but to a distance traversed at atTime unless
        /// atTime is null or the current time.
        /// </summary>
        internal bool WereNormalKin(Character character, Character otherCharacter, WorldTime atTime)
        {
            if (atTime == null || atTime.IsTheSameAs(this.Game.Galaxy.CurrentTime))
                return this.AreNormalKin(character, otherCharacter);
            else
            {
                int kinDistance = this.CalculateKinDistanceBetween(character, otherCharacter, atTime);
                return (kinDistance > KinshipDom.CloseKinAtDistanceLE) && (kinDistance <= KinshipDom.NormalKinAtDistanceLE);
            }
        }

        /// <summary>
        /// <see cref="KinshipDom.DistantKinAtDistanceLE" />
        /// </summary>
        internal bool AreDistantKin(Character character, Character otherCharacter)
        {
            int kinDistance = this.GetKinDistanceBetween(character, otherCharacter);
            // Unrelated (1000000) lies above any configured bound, so unrelated pairs never count
            // as distant.
            return (kinDistance > KinshipDom.NormalKinAtDistanceLE) && (kinDistance <= KinshipDom.DistantKinAtDistanceLE);
        }

        internal bool AreDistantlyGeneticallyRelated(Character character, Character otherCharacter)
        {
            int geneticDistance = this.GetGeneticDistanceBetween(character, otherCharacter);
            // Uses the normal kin bound as the lower edge and MaxGeneticDistance as the upper one.
            return (geneticDistance > KinshipDom.NormalKinAtDistanceLE) && (geneticDistance <= KinshipDom.MaxGeneticDistance);
        }

        /// <summary>
        /// Each existing direction whose value differs is updated separately, so one pair can
        /// publish two events.
        /// </summary>
        private void ModifyKinDistance(Character character, Character otherCharacter, int kinDistance)
        {
            CharacterRelationship relationship = character.GetRelationship(otherCharacter);
            if (relationship != null && kinDistance != relationship.KinDistance)
                this.ModifyKinDistance(relationship, kinDistance);
            var otherRelationship = otherCharacter.GetRelationship(character);
            if (otherRelationship != null && kinDistance != otherRelationship.KinDistance)
                this.ModifyKinDistance(otherRelationship, kinDistance);
        }

        private void ModifyKinDistance(CharacterRelationship relationship, int kinDistance)
        {
            // The event captures the old distance, so it must be built before the relationship is
            // overwritten.
            var ev = new KinDistanceChangedEventArgs(relationship.SourceCharacter, relationship.TargetCharacter, relationship.KinDistance, kinDistance);
            relationship.KinDistance = kinDistance;
            relationship.SourceCharacter.Get<CharacterKinship>().Publish(ev);
            this.KinDistanceChangedEvent.Publish(ev);
        }

        public bool AreGeneticallyRelated(Character character, Character otherCharacter)
        {
            // The getter always resolves the sentinel by traversing, so only the unrelated value
            // makes this false.
            return this.GetGeneticDistanceBetween(character, otherCharacter) != KinshipDom.GeneticDistanceUnrelated;
        }
        
        public bool AreKinRelated(Character character, Character otherCharacter)
        {
            return this.GetKinDistanceBetween(character, otherCharacter) != KinshipDom.KinDistanceUnrelated;
        }

        public bool WereKinRelated(Character character, Character otherCharacter, WorldTime atTime)
        {
            if (atTime == null || atTime.IsTheSameAs(this.Game.Galaxy.CurrentTime))
                return this.AreKinRelated(character, otherCharacter);
            else
                return this.CalculateKinDistanceBetween(character, otherCharacter, atTime) != KinshipDom.KinDistanceUnrelated;
        }
        
        /// <summary>
        /// OrderBy is deferred, so distances are looked up when the result is enumerated, once per
        /// element.
        /// </summary>
        public IEnumerable<Character> SortByKinDistance(Character characterToEvaluateDistanceFrom, IEnumerable<Character> characterSequenceToSort)
        {
            return characterSequenceToSort.OrderBy(c => this.GetKinDistanceBetween(characterToEvaluateDistanceFrom, c));
        }

        internal IEnumerable<Character> GetAllGeneticallyRelatedCharacters(Character character, int maxGeneticDistance)
        {
            return this.GetAllKinTraverser.GetAllKin(character, maxGeneticDistance, true);
        }
        
        internal IEnumerable<Character> GetAllKin(Character character)
        {
            return this.GetAllKinTraverser.GetAllKin(character, KinshipDom.MaxKinDistance, false);
        }

        internal IEnumerable<Character> GetAllCloseKin(Character character)
        {
            return this.GetAllKinTraverser.GetAllKin(character, KinshipDom.CloseKinAtDistanceLE, false);
        }

        internal IEnumerable<Character> GetAllNormalOrCloseKin(Character character)
        {
            return this.GetAllKinTraverser.GetAllKin(character, KinshipDom.NormalKinAtDistanceLE, false);
        }

        /// <summary>
        /// Appends to kinList without clearing it, optionally dropping characters that are not
        /// visible.
        /// </summary>
        internal void AppendAllKin(Character character, int maxKinDistance, bool onlyTraverseGeneticLinks, bool mustBeVisible, IList<Character> kinList)
        {
            foreach (var kin in this.GetAllKinTraverser.GetAllKin(character, maxKinDistance, onlyTraverseGeneticLinks))
            {
                if (!mustBeVisible || kin.IsVisible())
                    kinList.Add(kin);
            }
        }

        public IEnumerable<Character> GetRelatedLegalHeads(Character character)
        {
            // Lazily filters the characters this one knows down to kin-related, legal characters
            // whose house has a home system.
            return character.KnownCharacterList.Where(c => this.AreKinRelated(c, character) && c.IsLegal() && c.House.HomeSystem != null);
        }

        /// <summary>
        /// Passing the second character merges both neighbourhoods, so kin on either side of a new
        /// or broken link are refreshed. UnionWith can change the first result because the second
        /// GetAllKin call returns a separate set. Every collected character is then rerun as a
        /// start, which rewrites distances in both directions.
        /// </summary>
        internal void RecalculateKinDistancesInLocality(Character character, Character otherCharacter = null)
        {
            var existingKin = this.GetAllKinTraverser.GetAllKin(character, KinshipDom.MaxKinDistance, false);
            if (otherCharacter != null)
                existingKin.UnionWith(this.GetAllKinTraverser.GetAllKin(otherCharacter, KinshipDom.MaxKinDistance, false));

            var working = existingKin.ToList();
            foreach (var kin in working)
                this.AllKinDistancesUpdater.Update(kin);
        }

        internal void RecalculateMaskedKinDistancesFor(Character character)
        {
            // Recomputes masked entries only from this one character outside.
            this.AllKinDistancesUpdaterMasked.Update(character);
        }

        /// <summary>
        /// A character compared with itself always gets 1.
        /// </summary>
        public float CalculateKinshipFactor(Character character, Character targetCharacter, bool useGeneticDistance = false)
        {
            if (character == targetCharacter)
                return 1.0f;
            else if (useGeneticDistance)
                return KinshipDom.CalculateKinshipFactor(this.GetGeneticDistanceBetween(character, targetCharacter));
            else
                return KinshipDom.CalculateKinshipFactor(this.GetKinDistanceBetween(character, targetCharacter));
        }

        /// <summary>
        /// Only the kin-distance path uses the masked value; the genetic path reads the same
        /// distance as the unmasked version.
        /// </summary>
        public float CalculateKinshipFactorMasked(Character character, Character targetCharacter, bool useGeneticDistance = false)
        {
            if (character == targetCharacter)
                return 1.0f;
            else if (useGeneticDistance)
                return KinshipDom.CalculateKinshipFactor(this.GetGeneticDistanceBetween(character, targetCharacter));
            else
                return KinshipDom.CalculateKinshipFactor(this.GetKinDistanceBetweenMasked(character, targetCharacter));
        }

        public float CalculateAdjKinshipFactor(Character character, Character targetCharacter, bool useGeneticDistance = false)
        {
            if (character == targetCharacter)
                return 1.0f;
            else if (useGeneticDistance)
                return KinshipDom.AdjKinshipFactor(character, KinshipDom.CalculateKinshipFactor(this.GetGeneticDistanceBetween(character, targetCharacter)));
            else
                return KinshipDom.AdjKinshipFactor(character, KinshipDom.CalculateKinshipFactor(this.GetKinDistanceBetween(character, targetCharacter)));
        }
        
        /// <summary>
        /// Tribal is checked first, so a character with both traits gets ×1.25. A factor of 0.5
        /// becomes 0.625 for Tribal and 0.4 for Individualistic.
        /// </summary>
        public static float AdjKinshipFactor(Character character, float kinshipFactor)
        {
            EntityTraits charTraits = character.Get<EntityTraits>();
            if (charTraits.Is<Tribal>())
                return kinshipFactor * 1.25f;
            if (charTraits.Is<Individualistic>())
                return kinshipFactor * 0.8f;
            return kinshipFactor;
        }

        public static float CalculateKinshipFactor(int kinDistance)
        {
            // The result is 1 / denominator^(distance/2 + shift), with distance/2 in float, so odd
            // distances give half steps. With denominator 2 and shift 0, distance 4 gives 0.25 and
            // a spouse at 3 gives about 0.354. With any denominator above 1, the unrelated value
            // 1000000 yields effectively 0.
            return 1.0f / (float)System.Math.Pow(KinshipFactor_Denominator, ((float)kinDistance / 2.0f) + KinshipFactor_KinDistanceShift);
        }
    }
}
