/*
 * Gives a portrait and UI layer a view of one Character model by reading the character itself, its
 * components (fetched with Get<T>()) and the domain services in Game.Domains, and it wraps each
 * related model it returns in a view through GetView<T>. Most properties call the inherited
 * ConfirmState before touching the model. The time-based methods take a WorldTime, and several of
 * them fall back to the current value when that time is null. ImportanceModifier is the only
 * setter. AppendAllPossibleActions and AppendVisibleKin fill a list the caller supplies, working
 * from pooled buffers. The nested ActionStub and CharacterSkill types carry results to callers.
 * Initialize must run before GetFactionAtTime, because that method reads the cached CoreDom field.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.Appearance;
using Telmetra.StarDynasties.Engine.Appearance.Components;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Evaluator.Importance;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views.Views;

using log4net;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Views
{
    public class CharacterView : EntityView, IPortrait
    {
		private static ILog Log = LogManager.GetLogger(typeof(CharacterView));

		/// <summary>
		/// Cached domain that Initialize fills and only GetFactionAtTime reads; other members look
		/// CoreDom up through Game.Domains on every call. It stays null until Initialize has run.
		/// </summary>
		private CoreDom CoreDom;

		/// <summary>
		/// A plain cast of the model, so a model of any other type throws InvalidCastException on
		/// first use rather than giving null.
		/// </summary>
		internal Character Character => (Character)Model;
		
        public int ID => Character.PortraitAdjustedID;

        public HouseView House
        {
            get
            {
                // Every member that calls ConfirmState does so before reading the model, so the
                // check comes ahead of any component or domain lookup.
                ConfirmState();
                return GetView<HouseView>(Character.House);
            }
        }

        public StarSystemView Location
        {
            get
            {
                ConfirmState();
                return GetView<StarSystemView>(Character.Location);
            }
        }

        public FactionView Faction
        {
            get
            {
                ConfirmState();
                return GetView<FactionView>(Character.GetFaction());
            }
        }

        public LeagueView League
        {
            get
            {
                ConfirmState();
                return GetView<LeagueView>(Character.GetLeague());
            }
        }
        
        public IEnumerable<CharacterView> KnownCharacters
        {
            get
            {
                ConfirmState();
                // The query is deferred: ConfirmState runs when the getter is called, but
                // KnownCharacterList is read and GetView runs only when the result is enumerated,
                // and again on each enumeration.
                return from c in Character.KnownCharacterList select GetView<CharacterView>(c);
            }
        }

        public IEnumerable<CharacterRelationshipView> Relationships
        {
            get
            {
                ConfirmState();
                return from r in Character.RelationshipList select GetView<CharacterRelationshipView>(r);
            }
        }

        public IEnumerable<SecretView> RelatedSecrets_AsKnownByPlayer
        {
            get
            {
                ConfirmState();
                // Secrets come from the player character's knowledge about this character, not
                // from this character's own secrets. While the player character is dead the result
                // is empty.
                if (Game.PlayerCharacter.IsAlive())
                {
                    return from s in Game.PlayerCharacter.Get<CharacterSecrets>().AppendKnownSecretsRelatedTo(Character, null) select GetView<SecretView>(s);
                }
                return Enumerable.Empty<SecretView>();
            }
        }

        public IEnumerable<ITextElement> States
        {
            get
            {
                ConfirmState();
                // Passes null for the time argument, where GetImportantStates and
                // GetUnimportantStates pass a WorldTime.
                return Game.Domains.Get<StateDom>().GetStates(Character, null).Cast<ITextElement>();
            }
        }

        public ContactLevel? ContactFromPC
        {
            get
            {
                ConfirmState();
                // Looks the contact up from the player character toward this character. The result
                // is nullable, and that null is passed on to the caller unchanged.
                return Game.Domains.Get<RelationshipsDom>().GetContactLevelTo(Game.PlayerCharacter, Character);
            }
        }

        public int Importance
        {
            get
            {
                ConfirmState();
                // Casts the calculator's result to int; ImportanceAnalysis passes the same uncast
                // result to MapToText instead.
                return (int)Game.Events.ImportanceCalculator.Calculate(Character, false);
            }
        }

        public int ImportanceModifier
        {
            get
            {
                ConfirmState();
                return Character.Get<CharacterCore>().ImportanceModifier;
            }
            set
            {
                ConfirmState();
                // The one setter in the view; it writes straight into the CharacterCore component.
                Character.Get<CharacterCore>().ImportanceModifier = value;
            }
        }

        public LazyText ImportanceAnalysis
        {
            get
            {
                ConfirmState();
                // Builds the intro from the current importance mapped to text, alongside the text
                // for the lowest and highest levels. It then appends the calculator's explanation
                // and finally the outro, in that order. The importance is calculated again here,
                // separately from the Importance property.
                LazyText text = Game.GetText("CharacterImportance.Intro", (object)ImportanceCalculator.MapToText(Game.Events.ImportanceCalculator.Calculate(Character, false)), ImportanceCalculator.MapToText(ImportanceLevel.Lowest), ImportanceCalculator.MapToText(ImportanceLevel.Highest), null, null);
                Game.Events.ImportanceCalculator.AppendExplanation(text, Character, false);
                text.Append(Parameters.GetString("CharacterImportance.Outro"));

                return text;
            }
        }

        public float Happiness
        {
            get
            {
                ConfirmState();

                var emotions = Character.Get<CharacterEmotion>();
                // A character without an emotion component reports 0 instead of throwing.
                if (emotions == null)
                    return 0;
                return emotions.GetHappiness();
            }
        }

        public float LastTickHappiness
        {
            get
            {
                ConfirmState();

                var emotions = Character.Get<CharacterEmotion>();
                if (emotions == null)
                    return 0;
                // Only this value is scaled by 100; Happiness is returned unscaled. For example,
                // 0.42 becomes 42.
                return emotions.LastTickHappiness * 100;
            }
        }

        public float GeneralOpinion
        {
            get
            {
                ConfirmState();
                return Game.Domains.Get<OpinionDom>().GetGeneralOpinion(Character);
            }
        }

        public int ActionPoints
        {
            get
            {
                ConfirmState();
                return Character.ActionPoints;
            }
        }

        public int APModifierThisTurn
        {
            get
            {
                ConfirmState();
                var apComponent = Character.Get<ResetActionPointsTrigger>();
                // A character without the reset trigger component reports a modifier of 0.
                return apComponent != null ? apComponent.APModifierThisTurn : 0;
            }
        }

        public LazyText ActionPointsBreakdown
        {
            get
            {
                ConfirmState();
                var apComponent = Character.Get<ResetActionPointsTrigger>();
                // Without the component the breakdown is an empty LazyText, so callers never
                // receive null.
                return apComponent != null ? apComponent.GetAPBreakDown() : LazyText.Get();
            }
        }

        public float LastReputationHappinessModifier
        {
            get
            {
                ConfirmState();
                // Scaled by 100 in the same way as LastTickHappiness.
                return Game.Domains.Get<RelationshipsDom>().HappinessApproval.CalculateGeneralApproval(Character) * 100;
            }
        }

        public float LastHappinessSkillMultiplier
        {
            get
            {
                ConfirmState();
                var roles = Character.Get<CharacterRoles>();
                // A missing roles component yields 0, not 1, so a caller that multiplies by it
                // gets zero.
                return roles != null ? roles.GetHappinessMultiplierLastTick() : 0;
            }
        }

        public float LastHappinessScoreMultiplier
        {
            get
            {
                ConfirmState();
                // Unlike the neighbouring getters, this one makes a static call with no component
                // lookup on the view side.
                return HouseAreaScores.GetEmotionMultiplier(Character);
            }
        }

        public int LastAPHappinessBonus
        {
            get
            {
                ConfirmState();
                var apComponent = Character.Get<ResetActionPointsTrigger>();
                // Without the trigger component the bonus falls back to 0.
                return apComponent != null ? apComponent.GetHappinessBonus() : 0;
            }
        }

        /// <summary>
        /// Reads the model directly without calling ConfirmState; Mother and Father do the same.
        /// </summary>
        public BiologicalSex Sex => Character.Sex;

        public int AgeInYears 
        { 
            get
            {
                ConfirmState();
                return Game.Domains.Get<PersonalDom>().GetAgeInYears(Character);
            }
        }

        public CharacterView Mother
        {
            get
            {
                // No ConfirmState call here, unlike most members.
                return GetView<CharacterView>(Character.Mother);
            }
        }

        public CharacterView Father
        {
            get
            {
                return GetView<CharacterView>(Character.Father);
            }
        }

        public IEnumerable<CharacterView> Children
        {
            get
            {
                ConfirmState();
                return from c in Character.ChildList select GetView<CharacterView>(c);
            }
        }

        public IEnumerable<CharacterView> Spouses
        {
            get
            {
                ConfirmState();
                return from c in Character.SpouseList select GetView<CharacterView>(c);
            }
        }

        public float Wealth
        {
            get
            {
                ConfirmState();
                // No null check on the economy component, unlike Happiness, so the component is
                // required to exist.
                return Character.Get<CharacterEconomy>().Wealth;
            }
        }

        public Rank SocialRank
        {
            get
            {
                ConfirmState();
                return Character.Get<CharacterSocialRank>().Rank;
            }
        }

		public IEnumerable<CharacterSkill> VisibleSkills
		{
			get
			{
				ConfirmState();
				// Yields one CharacterSkill for each role that RolesDom.GetRoles returns, with
				// Aptitude always null. CharacterRoles is fetched twice per role, and the whole
				// query runs again on each enumeration.
				return from s in RolesDom.GetRoles()
					   select new CharacterSkill(RolesDom.GetRoleAreaName(s),
							Character.Get<CharacterRoles>().GetSkillLevel(s),
							null,
							Character.Get<CharacterRoles>().GetModifiers(s));
			}
		}

		public string Role
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<RolesDom>().GetRoleTitle(Character);
			}
		}

		#region Appearance

		public float SkinColor_HueShift
		{
			get
			{
				ConfirmState();
				// Every appearance getter in this region dereferences AppearanceComponent without
				// a null check.
				return Character.Get<AppearanceComponent>().SkinData.HueShift;
			}
		}

		public float SkinColor_ValueShift
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().SkinData.ValueShift;
			}
		}

		public float SkinColor_DarkContrast
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().SkinData.DarkContrast;
			}
		}

		public int HairID
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().HairID;
			}
		}

		public RGBColor HairColor
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().HairColor;
			}
		}

		public int FaceID
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().FaceID;
			}
		}

		public int EyesID
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().FacialFeatureData.EyesID;
			}
		}

		public RGBColor IrisColor
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().FacialFeatureData.IrisColor;
			}
		}

		public int EyebrowsID
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().FacialFeatureData.EyebrowsID;
			}
		}

		public int NoseID
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().FacialFeatureData.NoseID;
			}
		}

		public int MouthID
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().FacialFeatureData.MouthID;
			}
		}

		public int CostumeID
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().CostumeID;
			}
		}

		public RGBColor CostumeBaseColor
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().CostumeBaseColor;
			}
		}

		public RGBColor CostumeHighlightColor
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().CostumeHighlightColor;
			}
		}

		public int AccessoryID
		{
			get
			{
				ConfirmState();
				return Character.Get<AppearanceComponent>().AccessoryID;
			}
		}

		#endregion

		public bool IsHead
        {
            get
            {
                ConfirmState();
                // The identity flags below all share one pattern: ConfirmState first, then a call
                // to an extension method on Character or to a domain.
                return Character.IsHead();
            }
        }

        public bool IsAdult
        {
            get
            {
                ConfirmState();
                return Game.Domains.Get<PersonalDom>().IsAdult(Character);
            }
        }

        public bool IsAlive
        {
            get
            {
                ConfirmState();
                return Character.IsAlive();
            }
        }

        public bool IsMarried
        {
            get
            {
                ConfirmState();
                return Game.Domains.Get<PersonalDom>().IsMarried(Character);
            }
        }

        public bool IsPlayerCharacter
        {
            get
            {
                ConfirmState();
                return Character.IsPlayerCharacter();
            }
        }

        public bool IsRuler
        {
            get
            {
                ConfirmState();
                return Character.IsRuler();
            }
        }

        public bool IsLeader
        {
            get
            {
                ConfirmState();
                return Character.IsLeader();
            }
        }

        public bool IsCouncilMember
        {
            get
            {
                ConfirmState();
                return Game.Domains.Get<RolesDom>().IsCouncilMember(Character);
            }
        }

        /// <summary>
        /// Overrides the base visibility with the character's own IsVisible result.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                ConfirmState();
                return Character.IsVisible();
            }
        }

		public bool IsPermittedToHaveNextChild
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<ChildrenDom>().IsPermittedToHaveNextChild(Character);
			}
		}

		public float ApprovalToPC
        {
            get
            {
                ConfirmState();
                // Measures this character's approval toward the player; ApprovalFromPC swaps the
                // two arguments to get the reverse direction.
                return Game.Domains.Get<RelationshipsDom>().GetApprovalTowards(Character, Game.PlayerCharacter);
            }
        }

        public float ApprovalFromPC
        {
            get
            {
                ConfirmState();
                return Game.Domains.Get<RelationshipsDom>().GetApprovalTowards(Game.PlayerCharacter, Character);
            }
        }

        public bool IsKinRelatedToPC
        {
            get
            {
                ConfirmState();
                return Game.Domains.Get<KinshipDom>().AreKinRelated(Game.PlayerCharacter, Character);
            }
        }

        public int KinDistanceToPC
        {
            get
            {
                ConfirmState();
                // Takes the player character as the first argument; KinDistanceTo takes this
                // character first.
                return Game.Domains.Get<KinshipDom>().GetKinDistanceBetween(Game.PlayerCharacter, Character);
            }
        }

        public int BirthTick
        {
            get
            {
                ConfirmState();
                // Exposes only the tick of the birth date, not the WorldTime itself.
                return Character.BirthDate.Tick;
            }
        }

        public string VerbalisedKinRelationshipFromPC
        {
            get
            {
                ConfirmState();
                // Returns fixed English strings rather than text from Game.GetText. The player
                // gets "You", a kin relative gets "Your " followed by the verbalised relationship,
                // and anyone else gets "Unrelated to you".
                if (Character.IsPlayerCharacter())
                    return "You";
                if (Game.Domains.Get<KinshipDom>().AreKinRelated(Game.PlayerCharacter, Character))
                    return "Your " + Game.Domains.Get<KinshipDom>().Verbalizer.VerbaliseRelationship(Game.PlayerCharacter, Character);
                return "Unrelated to you";
            }
        }

        public ActionTreeNodeView CurrentAI
        {
            get
            {
                ConfirmState();
                // Reads the AI visualisation for this character from Game.AI each time the
                // property is read.
                return Game.AI.GetAIVisualization(Character);
            }
        }

        public IEnumerable<AILogNodeView> AILogs
        {
            get
            {
                ConfirmState();
                // Creates a new AILogNodeView for each log node on every enumeration.
                return from n in Game.AI.ActionTreeLogger.GetExecutionLogs(Character, null) select new AILogNodeView(n);
            }
        }

        public HouseType RankOfHouse
        {
            get
            {
                // A living character takes its type from the current House, and that getter calls
                // ConfirmState. With no house, the result is Noble. A dead character instead
                // resolves the house it had at its death date and asks the traversal for that
                // house's type at that same date.
                if (Character.IsAlive())
                {
                    if (House != null)
                    {
                        return (House.Model as House).GetHouseType();
                    }
                    return HouseType.Noble;
                }
                var fate = Character.GetHouseAtTime(Character.DeathDate);
                return Game.Domains.Get<CoreDom>().Traversal.GetHouseTypeAtTime(fate, Character.DeathDate);
            }
        }

        /// <summary>
        /// The model is cast with as, so this call gets null if the model is not a Character. It
        /// also skips ConfirmState.
        /// </summary>
        public RankInHouse RankInHouse => Game.Domains.Get<SocialRankDom>().GetRankInHouse(Model as Character);

        public override string ToString()
        {
            // Forces visibility, so ToString gives the name even where GetName(false) would not.
            return GetName(true);
        }

        internal override void Initialize(Game game, object model)
        {
            base.Initialize(game, model);
			// Filled after base.Initialize has run, so Game is read only once the base
			// initialization is done.
			CoreDom = Game.Domains.Get<CoreDom>();
        }

        public void AppendAllPossibleActions(IList<ActionStub> actionList)
        {
            // The using block disposes the pooled list when it ends. Each stub keeps the action
            // itself rather than the list, so the stubs stay usable after disposal. The value 2048
            // is passed to Get.
            using (var list = PooledList<ICharacterAction>.Get(2048))
            {
                Game.AI.AppendAllPossibleActions(Character, list);
                foreach (ICharacterAction action in list)
                {
                    actionList.Add(new ActionStub(action));
                }
            }
        }

        public IEnumerable<ITextElement> GetImportantStates(WorldTime atTime)
        {
            ConfirmState();
            // Keeps only the important states; GetUnimportantStates applies the opposite filter,
            // so together the two cover every state returned for that time.
            return Game.Domains.Get<StateDom>().GetStates(Character, atTime).Where(s => s.IsImportant).Cast<ITextElement>();
        }

        public IEnumerable<ITextElement> GetUnimportantStates(WorldTime atTime)
        {
            ConfirmState();
            return Game.Domains.Get<StateDom>().GetStates(Character, atTime).Where(s => !s.IsImportant).Cast<ITextElement>();
        }

        public CharacterRelationshipView RelationshipTo(CharacterView targetCharacter)
        {
            // Takes the first relationship aimed at the target, and null means there is none.
            // ContactTo and ContactLevelTo repeat the same search.
            var rel = Character.RelationshipList.FirstOrDefault(r => r.TargetCharacter == targetCharacter.Character);
            if (rel == null)
                return null;
            return GetView<CharacterRelationshipView>(rel);
        }

        public float ApprovalTo(CharacterView targetCharacter)
        {
            return Game.Domains.Get<RelationshipsDom>().GetApprovalTowards(Character, targetCharacter.Character);
        }

        public float ContactTo(CharacterView targetCharacter)
        {
            var rel = Character.RelationshipList.FirstOrDefault(r => r.TargetCharacter == targetCharacter.Character);
            if (rel == null)
                return 0;
            // With no relationship the result is 0; otherwise the contact level is converted with
            // ToLinear.
            return rel.GetContactLevel().ToLinear();
        }

        public ContactLevel ContactLevelTo(CharacterView targetCharacter)
        {
            var rel = Character.RelationshipList.FirstOrDefault(r => r.TargetCharacter == targetCharacter.Character);
            // With no relationship the result is ContactLevel.Lowest, where ContactTo returns 0 in
            // the same case.
            if (rel == null)
                return ContactLevel.Lowest;
            return rel.GetContactLevel();
        }

        public int KinDistanceTo(CharacterView targetCharacter)
        {
            return Game.Domains.Get<KinshipDom>().GetKinDistanceBetween(Character, targetCharacter.Character);
        }

        public bool IsKinRelatedTo(CharacterView targetCharacter)
        {
            return Game.Domains.Get<KinshipDom>().AreKinRelated(Character, targetCharacter.Character);
        }

        public string KinshipToVerbalised(CharacterView targetCharacter)
        {
            return Game.Domains.Get<KinshipDom>().Verbalizer.VerbaliseRelationship(Character, targetCharacter.Character);
        }

        public void AppendVisibleKin(int kinDistance, IList<CharacterView> kinList)
        {
            using(var characterList = PooledList<Character>.Get(1000))
            {
                // AppendAllKin fills a pooled buffer, 1000 is passed to Get, and each entry is
                // then wrapped and appended to the caller's list. Entries already in kinList are
                // kept.
                Game.Domains.Get<KinshipDom>().AppendAllKin(Character, kinDistance, false, true, characterList);
                for (int i = 0; i < characterList.Count; i++)
                {
                    kinList.Add(GetView<CharacterView>(characterList[i]));
                }
            }
        }

        public bool IsFamilyTreeCoupled(CharacterView other)
        {
            // A null other is never coupled.
            if (other == null)
                return false;
            var spouseList = Character.SpouseList;
            for (int i = 0; i < spouseList.Count; i++)
            {
                if (spouseList[i] == other.Character)
                    return true;
            }
            var childList = Character.ChildList;
            for (int i = 0; i < childList.Count; i++)
            {
                // Co-parents count as coupled even when they are not spouses. For example, if this
                // character and B share a child C, the spouse loop finds nothing, but C's Father
                // or Mother matches B and the result is true.
                if (childList[i].Father == other.Character ||
                    childList[i].Mother == other.Character)
                    return true;
            }
            return false;
        }

        public override string GetName(bool forceVisibility = false)
        {
            return Character.GetName(forceVisibility);
        }

        public override HouseView GetHouseAtTime(WorldTime atTime)
        {
            return GetView<HouseView>(Character.GetHouseAtTime(atTime));
        }

        public override FactionView GetFactionAtTime(WorldTime atTime)
        {
            // Uses the cached CoreDom, so it relies on Initialize having run; GetLeagueAtTime
            // looks the domain up again on each call.
            return GetView<FactionView>(CoreDom.Traversal.GetFactionAtTime(Character, atTime));
        }

        public override LeagueView GetLeagueAtTime(WorldTime atTime)
        {
            return GetView<LeagueView>(Game.Domains.Get<CoreDom>().Traversal.GetLeagueAtTime(Character, atTime));
        }

        public int GetAgeInYearsAtTime(WorldTime atTime)
        {
            return Game.Domains.Get<PersonalDom>().GetAgeInYears(Character, atTime);
        }

        public RGBColor GetCostumeBaseColorAtTime(WorldTime atTime)
        {
            // Neither costume colour method calls ConfirmState or checks that the appearance
            // component exists.
            return Character.Get<AppearanceComponent>().GetCostumeBaseColor(atTime);
        }

        public RGBColor GetCostumeHighlightColor(WorldTime atTime)
        {
            return Character.Get<AppearanceComponent>().GetCostumeHighlightColor(atTime);
        }

        public Rank GetSocialRankAtTime(WorldTime atTime)
        {
            return Character.Get<CharacterSocialRank>().GetRankAtTime(atTime);
        }

        public IEnumerable<Feeling> GetEmotionHierarchy(bool alsoGetInvisibleToPlayer)
        {
            return Game.Domains.Get<EmotionDom>().ViewManager.GetEmotionListHierarchical(Character, alsoGetInvisibleToPlayer);
        }

        public IEnumerable<Feeling> GetGeneralOpinionHierarchy()
        {
            return Game.Domains.Get<OpinionDom>().ViewManager.GetGeneralOpinionListHierarchical(Character);
        }

        public StarSystemView GetLocationAtTime(WorldTime atTime)
        {
            ConfirmState();
            // Unlike GetHouseAtTime, this calls ConfirmState before resolving the location.
            return GetView<StarSystemView>(Character.GetLocationAtTime(atTime));
        }

        public string GetAIPerformanceReport()
        {
            return Game.AI.PerformanceAnalyzer.GetReport(Character);
        }

        public override CharacterView GetCharacterAtTime(WorldTime atTime)
        {
            // The same view serves every time, so this returns itself whatever atTime is.
            return this;
        }

        public override StarSystemView GetStarSystemAtTime(WorldTime atTime)
        {
            ConfirmState();
            // Resolves the home system at the given time through the traversal, which need not
            // match the current Location.
            return GetView<StarSystemView>(Game.Domains.Get<CoreDom>().Traversal.GetHomeSystemAtTime(Character, atTime));
        }

        public HouseType GetRankOfHouseAtTime(WorldTime atTime)
        {
            // A null time gives the current RankOfHouse. When no house exists at that time, the
            // result is Noble, the same fallback the living branch of RankOfHouse uses.
            if (atTime == null)
                return RankOfHouse;
            var house = Character.GetHouseAtTime(atTime);
            if (house == null)
                return HouseType.Noble;
            return Game.Domains.Get<CoreDom>().Traversal.GetHouseTypeAtTime(house, atTime);
        }

        public RankInHouse GetRankInHouseAtTime(WorldTime atTime)
        {
            if (atTime == null)
                return RankInHouse;
            // A null time falls back to the current RankInHouse.
            return Game.Domains.Get<SocialRankDom>().GetRankInHouseAtTime(Character, atTime);
        }

        public float GetImportanceHeuristic(CharacterView centralCharacter, int maxKinDistanceFromCentral, IList<CharacterView> seenList)
        {
            // Delegates to the family tree helper and passes the caller's seenList through
            // unchanged.
            return Game.Domains.Get<KinshipDom>().FamilyTreeHelper.GetImportanceHeuristic(Character, centralCharacter.Character, maxKinDistanceFromCentral, seenList);
        }

		/// <summary>
		/// The negation of IsAlive, so ConfirmState still runs through that property.
		/// </summary>
		public bool IsDead => !IsAlive;

		public bool WasDeadAtTime(WorldTime atTime)
        {
            if (atTime == null)
                return IsDead;
            // True only when the character is dead now and the given time is at or after the death
            // date. A character who died at time T reports false before T and true from T on. A
            // living character is always false.
            return IsDead && atTime.IsLaterThanOrTheSame(Character.DeathDate);
        }

        #region ActionStub
        /// <summary>
        /// Wraps one possible action for callers outside the engine, while keeping the action
        /// itself internal.
        /// </summary>
        public class ActionStub
        {
            internal ICharacterAction Action { get; private set; }

            /// <summary>
            /// Builds the title again on every read, passing null and true to GetTitle.
            /// </summary>
            public string Name => Action.GetTitle(null, true).ToString();

            internal ActionStub(ICharacterAction action)
            {
                Action = action;
            }
        }
        #endregion

		#region Skills
		/// <summary>
		/// Immutable skill entry; VisibleSkills builds these with the role area name, the skill
		/// level, a null aptitude and the modifier text.
		/// </summary>
		public class CharacterSkill
        {
			public readonly string Name;
			public readonly float Level;
			public readonly int? Aptitude;
			public readonly LazyText Modifiers;

			internal CharacterSkill(string name, float skillLevel, int? aptitude, LazyText modifiers)
			{
				Name = name;
				Level = skillLevel;
				Aptitude = aptitude;
				Modifiers = modifiers;
			}
		}
		#endregion
    }
}
