/*
 * Registers the trait system with a running game: a static constructor adds paired, mutually
 * exclusive starting-trait choices to GameConfig, and Awake loads every trait group from
 * TraitLibrary into per-game lists and type-keyed maps. Each trait taken in gets an emotion
 * modifier. Awake also hooks in a state checker, an approval opinion, brave-trait nodes for leader
 * and ruler aggression, a faction picker, telemetry and a text-parser lookup. Awake must run
 * before GetTrait and GetGroup, since it fills the maps they index.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Traits
{
	using System;
	using System.Collections.Generic;
	using DomainComponentModel;
	using UI;
	using Text;
	using Configuration;
	using Initialisation;
	using Utility;
	using Telmetra.StarDynasties.Engine.AI.Common;
	using Telmetra.StarDynasties.Engine.AI.CalculationTree;
	using Diagnostics;
	using States;

    /// <summary>
    /// Domain that owns the game's trait catalogue; Awake reads EmotionDom, RelationshipsDom and
    /// StateDom and adds modifiers to EmotionDom's manager, so those domains must already exist
    /// when it runs.
    /// </summary>
    [After(typeof(EmotionDom))]
    class TraitDom : Domain, ITelemetryReportSource, IAutomaticallyInitializedType
    {
        public const int MaxCharacterTraits = 16;
        public static readonly float StandardGeneralApprovalPositive = 0.07f;
        public static readonly float StandardGeneralApprovalNegative = -0.07f;
        public static readonly float StandardSimilarityApproval = 0.14f;

        /// <summary>
        /// Default weight of the empty outcome, used by the TraitGroup constructor that takes no
        /// null frequency.
        /// </summary>
        public static readonly double StandardTraitNullFrequency = 0.676;
        public static readonly double StandardTraitFrequency = 0.162;
        public static readonly RGBColor StandardPositiveColor = RGBColor.FromHex("#30b09c");
        public static readonly RGBColor StandardNegativeColor = RGBColor.FromHex("#d91c25");
        public static readonly RGBColor StandardNeutralColor = RGBColor.FromHex("#dcab00");

        /// <summary>
        /// Each pair of opposites is registered twice, once per side, and each side lists the other
        /// as incompatible, so picking one rules out its opposite. Positive traits score 2,
        /// negative ones -2 and neutral ones 0. The sexual-preference pair passes false for the
        /// mandatory group, unlike every other option here.
        /// </summary>
        static TraitDom()
        {
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Kind>(2, new SimpleImageRef("traitkind", StandardPositiveColor), typeof(Core.Cruel)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Cruel>(-2, new SimpleImageRef("traitcruel", StandardNegativeColor), typeof(Core.Kind)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Brave>(2, new SimpleImageRef("traitaggressive", StandardPositiveColor), typeof(Core.Cowardly)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Cowardly>(-2, new SimpleImageRef("traitcowardly", StandardNegativeColor), typeof(Core.Brave)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Tribal>(0, new SimpleImageRef("traittribal", StandardNeutralColor), typeof(Core.Individualistic)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Individualistic>(0, new SimpleImageRef("traitindividualistic", StandardNeutralColor), typeof(Core.Tribal)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Loyal>(2, new SimpleImageRef("traitloyal", StandardPositiveColor), typeof(Core.Fickle)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Fickle>(-2, new SimpleImageRef("traitfickle", StandardNegativeColor), typeof(Core.Loyal)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Satisfied>(2, new SimpleImageRef("traitgenerous", StandardPositiveColor), typeof(Core.Greedy)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Greedy>(-2, new SimpleImageRef("traitgreedy", StandardNegativeColor), typeof(Core.Satisfied)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Friendly>(2, new SimpleImageRef("traitfriendly", StandardPositiveColor), typeof(Core.Reserved)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Reserved>(-2, new SimpleImageRef("traitreserved", StandardNegativeColor), typeof(Core.Friendly)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Honorable>(2, new SimpleImageRef("traithonorable", StandardPositiveColor), typeof(Core.RuleBreaker)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.RuleBreaker>(-2, new SimpleImageRef("traitrulebreaker", StandardNegativeColor), typeof(Core.Honorable)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Humble>(2, new SimpleImageRef("traithumble", StandardPositiveColor), typeof(Core.Proud)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Proud>(-2, new SimpleImageRef("traitproud", StandardNegativeColor), typeof(Core.Humble)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Forgiving>(2, new SimpleImageRef("traitforgiving", StandardPositiveColor), typeof(Core.Vengeful)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Vengeful>(-2, new SimpleImageRef("traitvengeful", StandardNegativeColor), typeof(Core.Forgiving)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Intelligent>(2, new SimpleImageRef("traitintelligent", StandardPositiveColor), typeof(Core.Stupid)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Stupid>(-2, new SimpleImageRef("traitstupid", StandardNegativeColor), typeof(Core.Intelligent)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Charming>(2, new SimpleImageRef("traitcharming", StandardPositiveColor), typeof(Core.Dull)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Dull>(-2, new SimpleImageRef("traitdull", StandardNegativeColor), typeof(Core.Charming)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Gay>(0, new SimpleImageRef("traitgay", ColorLibrary.Purple), false, typeof(Core.Bisexual)));
            GameConfig.AddStartingTrait(new TraitStartingTrait<Core.Bisexual>(0, new SimpleImageRef("traitbisexual", ColorLibrary.Purple), false, typeof(Core.Gay)));
        }

        #region Standards
        /// <summary>
        /// Starting-trait option that adds trait T to the player character; its name is
        /// "StartingTrait." plus T's type name, and incompatible names are built the same way so
        /// they match the other options' names.
        /// </summary>
        class TraitStartingTrait<T> : StartingTrait
            where T : Trait
        {
            public override LazyText Title
            {
                // The icon is appended after a space each time the title is read.
                get { return base.Title.Append(" ").AppendIcon(Icon, 1, 0); }
            }

            public override LazyText Description
            {
                // Looks T up in TraitLibrary, which throws KeyNotFoundException if no library
                // group holds a trait of exactly type T.
                get { return TraitLibrary.GetTrait(typeof(T)).SubText; }
            }

            readonly IImage Icon;

            public TraitStartingTrait(int score, IImage icon, bool isInMandatoryGroup, params Type[] incompatibleTypes)
                : base("StartingTrait." + typeof(T).Name, score)
            {
                IsInMandatoryGroup = isInMandatoryGroup;
                for (int i = 0; i < incompatibleTypes.Length; i++)
                {
                    AddIncompatibleName("StartingTrait." + incompatibleTypes[i].Name);
                }
                Icon = icon;
            }
            /// <summary>
            /// Short form used by most options: it places the option in the mandatory group.
            /// </summary>
            public TraitStartingTrait(int score, IImage icon, params Type[] incompatibleTypes)
                : this(score, icon, true, incompatibleTypes) { }

            public override void Apply(Game game)
            {
                game.PlayerCharacter.Get<CharacterTraits>().Add<T>();
            }
        }
        #endregion Standards

        TraitApprovalManager _ApprovalManager;
        public TraitApprovalManager ApprovalManager { get { return _ApprovalManager; } }

        public IEnumerable<TraitGroup> TraitGroups { get { return TraitGroupList; } }

        public IEnumerable<TraitGroup> StandardTraitGroups { get { return StandardTraitGroupList; } }

        public IEnumerable<Trait> Traits { get { return TraitList; } }

        public IList<Trait> StandardTraits { get { return StandardTraitList.AsReadOnlyReuse(); } }

        /// <summary>
        /// Keyed by each trait's runtime type; the first instance of a type wins and AddTrait drops
        /// later ones.
        /// </summary>
        Dictionary<Type, Trait> TypeTraitMap = new Dictionary<Type, Trait>();
        Dictionary<Type, TraitGroup> TypeGroupMap = new Dictionary<Type, TraitGroup>();

        List<Trait> TraitList = new List<Trait>();
        List<TraitGroup> TraitGroupList = new List<TraitGroup>();
        List<TraitGroup> StandardTraitGroupList = new List<TraitGroup>();
        /// <summary>
        /// Holds only traits first met in a standard group; filled in AddTraitGroup.
        /// </summary>
        XList<Trait> StandardTraitList = new XList<Trait>();

        RelationshipsDom RelationshipsDom;
        EmotionDom EmotionDom;
        Telmetra.StarDynasties.Engine.Simulation.States.StateDom StateDom;

        /// <summary>
        /// Order matters here: EmotionDom must be fetched before any group is added, because
        /// AddTrait registers a modifier with it, and the parser extension is built last so its
        /// name map sees every trait from both loops. Standard groups go in first, so a trait
        /// shared with a non-standard group still counts as standard.
        /// </summary>
        public override void Awake()
        {
            // Request dependencies.
            EmotionDom = Game.Domains.Get<EmotionDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            StateDom = Game.Domains.Get<Telmetra.StarDynasties.Engine.Simulation.States.StateDom>();
            StateDom.AddChecker(new TraitStateChecker(Game));

            // Create managers.
            RelationshipsDom.AddStaticOpinion(_ApprovalManager = new TraitApprovalManager(Game), false);

            // Here all the traits are added from TraitLibrary.

            //add standards
            for (int i = 0; i < TraitLibrary.StandardTraitGroupList.Count; i++)
                AddTraitGroup(TraitLibrary.StandardTraitGroupList[i], true);

            //add non standards
            for (int i = 0; i < TraitLibrary.NonStandardTraitGroupList.Count; i++)
                AddTraitGroup(TraitLibrary.NonStandardTraitGroupList[i]);

            // AI conditions
            Game.AI.LeaderAI.Get<LeaderAggression>().Sigmoid.AddChildNode(new LinearMap(new AI.HasTrait<Core.Brave>(Game, "Actor"), -1, 1, -0.5f, 0.5f));
            // Same brave-trait node as for the leader AI, added to the ruler's aggression sigmoid
            // with the same arguments -1, 1, -0.5 and 0.5.
            Game.AI.RulerAI.Get<RulerAggression>().Sigmoid.AddChildNode(new LinearMap(new AI.HasTrait<Core.Brave>(Game, "Actor"), -1, 1, -0.5f, 0.5f));

            Game.Domains.Get<InitialisationDom>().AddPlayerFactionPicker(new LeaderTraitsFactionPicker());

            Game.Telemetry.RegisterTelemetrySource(this);
            // The instance is not stored; it stays reachable through the delegate it registers
            // with the parsing manager. It copies TraitList into its own map now, so traits added
            // later are not visible to it.
            new TraitParserExtensions(Game, TraitList);
        }

        /// <summary>
        /// Averages trait counts over adult characters only; for example, 3 adults holding 2, 3 and
        /// 4 traits give 9 / 3 = 3. With no adults the float division 0 / 0f yields NaN rather than
        /// throwing.
        /// </summary>
        LazyText ITelemetryReportSource.GetTelemetryReport()
        {
            int totalTraitCount = 0;
            int charCount = 0;
            for (int i = 0; i < Game.Galaxy.AllCharacterList.Count; i++)
			{
                Character character = Game.Galaxy.AllCharacterList[i];
                if (character.IsAdult())
                {
                    totalTraitCount += character.Get<CharacterTraits>().TraitList.Count;
                    charCount++;
                }
			}

            return LazyText.Get("Avg Number of Traits Per Adult Character: " + (totalTraitCount / (float)charCount).ToString());
        }

        public void AddTrait(Trait trait)
        {
            // Null traits and repeats of an already known runtime type are ignored, so each type
            // gets exactly one emotion modifier.
            if (trait != null && !TypeTraitMap.ContainsKey(trait.GetType()))
            {
                TypeTraitMap[trait.GetType()] = trait;
                TraitList.Add(trait);

                EmotionDom.ModifierManager.AddModifier(new TraitModifier(trait));
            }
        }

        /// <summary>
        /// The group itself is not deduplicated: adding it twice lists it twice, while the type map
        /// keeps the last instance.
        /// </summary>
        public void AddTraitGroup(TraitGroup group, bool isStandard = false)
        {
            TraitGroupList.Add(group);
            if (isStandard)
            {
                StandardTraitGroupList.Add(group);
            }
            TypeGroupMap[group.GetType()] = group;

            // Traits comes from the group's weighted distribution, which can hold a null entry for
            // no trait, hence the null checks here and in AddTrait.
            foreach (Trait item in group.Traits)
            {
                // This check must run before AddTrait, which puts the type into TypeTraitMap;
                // afterwards it would always be false and no standard traits would be recorded.
                if (item != null && !TypeTraitMap.ContainsKey(item.GetType()))
                {
                    if (isStandard)
                        StandardTraitList.Add(item);
                }
                AddTrait(item);
            }
        }

        /// <summary>
        /// Looks up by exact type; an unregistered type throws KeyNotFoundException.
        /// </summary>
        public TraitGroup GetGroup<T>() where T : TraitGroup
        {
            return TypeGroupMap[typeof(T)];
        }

        public Trait GetTrait<T>() where T : Trait
        {
            return TypeTraitMap[typeof(T)];
        }

        /// <summary>
        /// Same exact-type lookup; a base type or unknown type throws KeyNotFoundException.
        /// </summary>
        public Trait GetTrait(Type traitType)
        {
            return TypeTraitMap[traitType];
        }
    }
}
