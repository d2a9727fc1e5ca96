/*
 * Runs a female character's pregnancy from conception to outcome, one game turn at a time. Each
 * pre-turn event either advances a running pregnancy or rolls for a new one, first with the spouse
 * and then with romantic partners. That roll uses a per-tick probability built from age tables,
 * illness, contact and flag effects. A pregnancy is stored as the conception time plus the father.
 * Once nine months' worth of ticks pass, it ends in a birth or in a weighted bad outcome, and each
 * path opens an event update, adds emotions and closes the update before story events run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator;

namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
	/// <summary>
	/// Per-character component whose base EntityEvent publishes a CharacterPregnantEventArgs each
	/// time StartPregnancy runs; the conception time and father are the persisted state, and the
	/// domain handles are looked up in OnAttach.
	/// </summary>
	[DetachOnDisable( true )]
	[AttachOnCreate( typeof( Character ), false )]
	[After( typeof( EntityTraits ) )]
	internal class PregnancyComponent : EntityEvent<CharacterPregnantEventArgs>,
		IPersistable,
		IPreTurnEventHandler,
		ISimulationTriggerHandler,
		IIdentifiesIfEnabled,
		IDebugActionFactory,
		IDebugActionWithTargetFactory,
		IStoryEventFactory
	{
		static readonly ILog Log = LogManager.GetLogger( typeof( PregnancyComponent ) );

		/// <summary>
		/// Yearly chance that a fully fertile couple conceives, before any multipliers.
		/// </summary>
		private static readonly double CardinalConceptionProbabilityPerYear = 0.35;

		/// <summary>
		/// Illness multipliers applied in GetConceptionProbability: an ill mother cuts the chance
		/// to a tenth, an ill father halves it, and both together give 0.05.
		/// </summary>
		private static readonly double ConceptionProbabilityFemaleIllMultiplier = 0.1;
		private static readonly double ConceptionProbabilityMaleIllMultiplier = 0.5;

		/// <summary>
		/// Turns the yearly chance into a per-tick chance p so that 1 - (1 - p)^n equals the yearly
		/// value over the n ticks of a year; with, say, 12 ticks a year, p = 1 - 0.65^(1/12) ≈
		/// 0.0353.
		/// </summary>
		private static readonly double CardinalConceptionProbabilityPerTick =
			1 - Math.Pow( 1 - CardinalConceptionProbabilityPerYear, 1.0 / TimeDom.YearsToTicks( 1 ) );

		/// <summary>
		/// Fertility multipliers indexed by age in whole years and filled by the static
		/// constructor; any age left unset stays 0, which makes conception impossible at that age.
		/// </summary>
		private static readonly double[] FemaleConceptionMultiplierByAge = new double[ 100 ];
		private static readonly double[] MaleConceptionMultiplierByAge = new double[ 100 ];

		/// <summary>
		/// The same yearly-to-per-tick conversion as above, applied to the configured yearly
		/// probability instead of the fixed constant.
		/// </summary>
		private static readonly double ConceptionProbability =
			1 - Math.Pow( 1 - Parameters.GetDouble( "ChildrenSys.ConceptionProbabilityPerYear" ),
				1.0 / TimeDom.YearsToTicks( 1 ) );

		/// <summary>
		/// Tuning values read once, during type initialisation, from the game's parameter table.
		/// </summary>
		public static readonly float ConceptionMinAgeInYears = Parameters.GetFloat( "ChildrenSys.ConceptionMinAgeInYears" );

		public static readonly float ConceptionMaxAgeInYears =
			Parameters.GetFloat( "ChildrenSys.ConceptionMaxAgeInYears" );

		private static readonly int MaxChildrenPerMother =
			Parameters.GetInt( "ChildrenSys.MaxChildrenPerMother" );

		private static readonly int MaxKinDistanceFromHeadForConception =
			Parameters.GetInt( "ChildrenSys.MaxKinDistanceFromHeadForConception" );

		/// <summary>
		/// Used when the couple is not treated as trying for a child, which covers every romantic
		/// partner and an unpermitted spouse.
		/// </summary>
		private static readonly double ConceptionProbabilityMultiplierNoPermission = 0.15;

		private static readonly float WeightNoMiscarriage =
			Parameters.GetFloat( "ChildrenSys.WeightNoMiscarriage" );

		private static readonly float AdditionalWeightNoMiscarriageWithMedical =
			Parameters.GetFloat( "ChildrenSys.AdditionalWeightNoMiscarriageWithMedical" );

		private static readonly float WeightMiscarriage = Parameters.GetFloat( "ChildrenSys.WeightMiscarriage" );

		private static readonly float WeightMiscarriageSickly =
			Parameters.GetFloat( "ChildrenSys.WeightMiscarriageSickly" );

		private static readonly float WeightNormalChildbirth =
			Parameters.GetFloat( "ChildrenSys.WeightNormalChildbirth" );

		private static readonly float AdditionalWeightNormalChildbirthWithMedical =
			Parameters.GetFloat( "ChildrenSys.AdditionalWeightNormalChildbirthWithMedical" );

		private static readonly float BadChildbirthWeightMultiplierSickly =
			Parameters.GetFloat( "ChildrenSys.BadChildbirthWeightMultiplierSickly" );

		private static readonly float WeightStillbirth = Parameters.GetFloat( "ChildrenSys.WeightStillbirth" );
		private static readonly float WeightMaternalDeath = Parameters.GetFloat( "ChildrenSys.WeightMaternalDeath" );

		private static readonly float WeightStillbirthAndMaternalDeath =
			Parameters.GetFloat( "ChildrenSys.WeightStillbirthAndMaternalDeath" );

		/// <summary>
		/// Index order must match the switch in ProgressPregnancy: 0 miscarriage, 1 stillbirth, 2
		/// maternal death, 3 stillbirth plus maternal death; the weights sum to 15.
		/// </summary>
		private static readonly List< float > BadChildbirthWeights = new List< float >
		{
			10f, 2f, 2f, 1f
		};

		static PregnancyComponent()
		{
			// Female brackets: 16–25 → 1.0, 26–30 → 0.85, 31–35 → 0.65, 36–40 → 0.45, 41–45 → 0.2;
			// ages under 16 and from 46 upward remain 0.
			for ( var i = 16; i <= 25; i++ )
			{
				FemaleConceptionMultiplierByAge[ i ] = 1.0;
			}
			for ( var i = 26; i <= 30; i++ )
			{
				FemaleConceptionMultiplierByAge[ i ] = 0.85;
			}
			for ( var i = 31; i <= 35; i++ )
			{
				FemaleConceptionMultiplierByAge[ i ] = 0.65;
			}
			for ( var i = 36; i <= 40; i++ )
			{
				FemaleConceptionMultiplierByAge[ i ] = 0.45;
			}
			for ( var i = 41; i <= 45; i++ )
			{
				FemaleConceptionMultiplierByAge[ i ] = 0.2;
			}

			// Male brackets: 16–25 → 1.0, 26–35 → 0.85, 36–45 → 0.65, 46–55 → 0.45, 56–60 → 0.2,
			// 61–99 → 0.05; ages under 16 remain 0.
			for ( var i = 16; i <= 25; i++ )
			{
				MaleConceptionMultiplierByAge[ i ] = 1.0;
			}
			for ( var i = 26; i <= 35; i++ )
			{
				MaleConceptionMultiplierByAge[ i ] = 0.85;
			}
			for ( var i = 36; i <= 45; i++ )
			{
				MaleConceptionMultiplierByAge[ i ] = 0.65;
			}
			for ( var i = 46; i <= 55; i++ )
			{
				MaleConceptionMultiplierByAge[ i ] = 0.45;
			}
			for ( var i = 56; i <= 60; i++ )
			{
				MaleConceptionMultiplierByAge[ i ] = 0.2;
			}
			for ( var i = 61; i <= 99; i++ )
			{
				MaleConceptionMultiplierByAge[ i ] = 0.05;
			}
		}

		/// <summary>
		/// WorldTime.MinValue marks "not pregnant"; any later value is the moment of conception,
		/// which IsPregnant and GetTicksPregnant read.
		/// </summary>
		[PersistableField] private WorldTime BabyConceivedTime;

		/// <summary>
		/// Maps medical care quality through three points at 0, 6 and 15, clamped outside that
		/// range. Sickly mothers get 0.10, 0.06 and 0.02 at those points; others get 0.02, 0.01 and
		/// 0.0.
		/// </summary>
		public static float GetProbabilityOfChildbirthComplications( float medicalCareQuality, bool isSickly )
		{
			// Worked case: a non-sickly mother at quality 3 sits halfway between the points 0 and
			// 6, giving 0.015; at quality 20 the clamp holds her at 0.0.
			return isSickly
				? ExtraMath.LinearMapClamp( medicalCareQuality, 0f, 6.0f, 15.0f, 0.10f, 0.06f, 0.02f )
				: ExtraMath.LinearMapClamp( medicalCareQuality, 0f, 6.0f, 15.0f, 0.02f, 0.01f, 0.0f );
		}

		private CoreDom CoreDom;
		private ChildrenDom Children;
		private RomanceDom Romance;
		private HealthDom Health;
		private RelationshipsDom Relationships;
		private InheritanceDom Inheritance;
		private VisibilityDom Visibility;
		private MoralityDom Morality;
		private KinshipDom Kinship;
		private EmotionDom EmotionDom;
		private PersonalDom PersonalDom;
		private GatheringsDom GatheringsDom;
		private EntityTraits Traits;

		/// <summary>
		/// Kept after EndPregnancy clears the conception time, so birth and outcome code can still
		/// name the father after the pregnancy flag is reset.
		/// </summary>
		[PersistableProperty]
		public Character FatherOfBaby { get; private set; }

		public StoryEventsList< StoryEventWhenCharacterBorn, Character > OnBirthEventsList;

		private Character Character => Entity as Character;

		public PregnancyComponent()
		{
			BabyConceivedTime = WorldTime.MinValue;
		}

		public override void OnAttach()
		{
			CoreDom = Game.Domains.Get< CoreDom >();
			Children = Game.Domains.Get< ChildrenDom >();
			Romance = Game.Domains.Get< RomanceDom >();
			Health = Game.Domains.Get< HealthDom >();
			Relationships = Game.Domains.Get< RelationshipsDom >();
			Visibility = Game.Domains.Get< VisibilityDom >();
			Morality = Game.Domains.Get< MoralityDom >();
			Kinship = Game.Domains.Get< KinshipDom >();
			EmotionDom = Game.Domains.Get< EmotionDom >();
			PersonalDom = Game.Domains.Get< PersonalDom >();
			Inheritance = Game.Domains.Get< InheritanceDom >();
			GatheringsDom = Game.Domains.Get< GatheringsDom >();

			// Traits are read from the owning character, so that component must already be present
			// when this one attaches.
			Traits = Character.Get< EntityTraits >();

			OnBirthEventsList = Children.StoryEventsOnBirth;
		}

		/// <summary>
		/// A male character never progresses or conceives; calling EndPregnancy only resets the
		/// conception time.
		/// </summary>
		public void PreTurnEvent()
		{
			if ( Character.Sex == BiologicalSex.Female )
			{
				if ( IsPregnant() )
				{
					ProgressPregnancy();
				}
				else if ( Game.TutorialStateManager.IsUnlocked( TutorialLock.EventsDuringFirstTurn ) )
				{
					//Need to delay conceptions till after first turn to prevent crashes in screens
					if ( Children.CalcPersonalFertilityYears( Character ) != 0f )
					{
						PotentiallyConceive();
					}
				}
			}
			else
			{
				EndPregnancy();
			}
		}

		/// <summary>
		/// Offers either birth and end actions or a spouse conception, depending on whether the
		/// character is currently pregnant.
		/// </summary>
		IEnumerable< DebugAction > IDebugActionFactory.GetDebugActions()
		{
			if ( Character.Sex == BiologicalSex.Female )
			{
				if ( IsPregnant() )
				{
					yield return new DebugAction( "Children: Have Child", () =>
					{
						OnBirthEventsList.Do( Birth() );
					} );
					yield return new DebugAction( "Children: End Pregnancy", EndPregnancy );
				}
				else
				{
					yield return new DebugAction( "Children: Conceive with spouse",
						() => StartPregnancy( Character, PersonalDom.GetSpouse( Character ) ) );
				}
			}
		}

		IEnumerable< DebugAction > IStoryEventFactory.GetDebugActions()
		{
			return Children.StoryEventsOnBecomePregnant.GetPrimingActions( Character );
		}

		/// <summary>
		/// Targeted conception is offered only when this character is a female who is not pregnant
		/// and the target resolves to a male character.
		/// </summary>
		public IEnumerable< DebugAction > GetDebugActions( Entity targetEntity )
		{
			if ( Character.Sex == BiologicalSex.Female )
			{
				if ( !IsPregnant() )
				{
					var targetCharacter = targetEntity.GetCharacter();
					if ( targetCharacter != null && targetCharacter.Sex == BiologicalSex.Male )
					{
						yield return new DebugAction( $"Children: Conceive with {targetCharacter.GetName( true )}",
							() => StartPregnancy( Character, targetCharacter ) );
					}
				}
			}
		}

		public bool IsPregnant()
		{
			// Checks sex as well as the stored time, so a character who stops being female reads
			// as not pregnant even before the next turn clears the time.
			return Character.Sex == BiologicalSex.Female && BabyConceivedTime.IsLaterThan( WorldTime.MinValue );
		}

		public void EndPregnancy()
		{
			BabyConceivedTime = WorldTime.MinValue;
		}

		/// <summary>
		/// The child is born at once, with or without a pregnancy; nothing happens while the mother
		/// is pregnant by another father.
		/// </summary>
		public void InstantBirth( Character father, bool testUnpermittedBirth )
		{
			// When she is not pregnant, the birth still happens with the given father; Birth then
			// clears the conception time.
			if ( IsPregnant() && FatherOfBaby != father )
				return;

			FatherOfBaby = father;
			OnBirthEventsList.Do( Birth( testUnpermittedBirth ) );
		}

		private int GetTicksPregnant()
		{
			// Only meaningful while pregnant; with the MinValue sentinel the result is just the
			// current tick count.
			return Game.Galaxy.CurrentTime.Tick - BabyConceivedTime.Tick;
		}

		private void ProgressPregnancy()
		{
			// Nothing happens until nine months' worth of ticks have passed; every outcome below
			// ends the pregnancy through EndPregnancy.
			if ( GetTicksPregnant() >= TimeDom.MonthsToTicks( 9 ) )
			{
				if ( Character.House != null && Character.House.IsPlayerHouse() )
				{
					Game.Domains.Get< TutorialDom >().EnsureShown< ChildrenTutorial >();
				}

				// One draw against the mother's bad-childbirth probability decides between a
				// normal birth and the weighted outcomes below.
				if ( Game.Random.NextFloat() < Children.GetProbBadChildbirth( Character ) )
				{
					// Returns an index into BadChildbirthWeights; any index other than 0–2 falls
					// through to the combined stillbirth and maternal death.
					int badOutcomeType = Game.Probability.WeightedOutcome( BadChildbirthWeights );
					switch ( badOutcomeType )
					{
						case 0:
							Miscarriage();
							break;
						case 1:
							Stillbirth();
							break;
						case 2:
							MaternalDeath();
							break;
						default:
							StillbirthAndMaternalDeath();
							break;
					}
				}
				else
				{
					var newBorn = Birth();
					OnBirthEventsList.Do( newBorn );
					// The gathering is queued instead of run here, so it starts after the birth
					// update and birth story events have been processed.
					Game.Events.QueueEvent( () => TriggerGathering( newBorn ) );
				}
			}
		}

		private void TriggerGathering( Character newBorn )
		{
			House house;
			// First case: the child is heir in a ruling house that is leading and whose faction
			// has more than one system, which gives a major gathering with the child and both
			// parents.
			if ( ( house = newBorn.Get< CharacterInheritance >().HighestRankingRulingHouseWhereHeir ) != null && house.IsLeading() &&
			     house.GetFaction().SystemList.Count > 1 )
			{
				using ( var list = PooledList< Character >.Get( 3 ) )
				{
					list.Add( newBorn );
					list.Add( newBorn.Mother );
					list.Add( newBorn.Father );
					GatheringsDom.DoMajor( house,
						new ParamedKeyedScript( Game, "Childbirth.LeaderHeirOccasion", newBorn ), // Text
						GatheringsDom.ExpectedHousePattern.VassalsAndPoliticallyNearby,
						list, "Birth" );
				}
			}
			else if ( Character.House.IsLeading() )
			{
				var head = Character.House.GetCurrentHead();
				if ( newBorn.Mother == head || newBorn.Father == head )
				{
					using ( var list = PooledList< Character >.Get( 3 ) )
					{
						list.Add( newBorn );
						// A parent is invited only if they are the head or the head's spouse, so a
						// parent outside that pair is left off the list.
						if ( head == newBorn.Mother || PersonalDom.GetSpouse( head ) == newBorn.Mother )
						{
							list.Add( newBorn.Mother );
						}
						if ( head == newBorn.Father || PersonalDom.GetSpouse( head ) == newBorn.Father )
						{
							list.Add( newBorn.Father );
						}
						GatheringsDom.DoMinor( Character.House,
							new ParamedKeyedScript( Game, "Childbirth.LeaderChildOccasion", head, newBorn ), // Text
							list, "Birth" );
					}
				}
			}
		}

		private void PotentiallyConceive()
		{
			var house = Character.House;
			// Conception is attempted only if the character can become pregnant, and only for
			// members of ruling houses or for heirs and heirs' spouses from other houses.
			if ( Children.CanBecomePregnant( Character ) )
			{
				if ( house.IsRuling() || IsImportantCharacterFromNonRuling() )
				{
					var spouse = PersonalDom.GetSpouse( Character );
					// The spouse is tried first, counted as trying only when the mother has
					// permission for another child; if that check or roll fails, the romantic
					// partners are tried.
					if ( Children.CanBecomePregnantWith( Character, spouse ) &&
					     Game.Random.NextDouble() <
					     GetConceptionProbability( Character, spouse, Children.IsPermittedToHaveNextChild( Character ) ) )
					{
						StartPregnancy( Character, spouse );
					}
					else
					{
						// Each partner gets an independent roll as not trying; the first success
						// starts the pregnancy and stops the loop, so at most one father is chosen
						// per turn.
						using ( var partners = Romance.GetRomanticPartners( Character ) )
						{
							for ( var i = 0; i < partners.Count; i++ )
							{
								if ( Children.CanBecomePregnantWith( Character, partners[ i ] ) &&
								     Game.Random.NextDouble() < GetConceptionProbability( Character, partners[ i ], false ) )
								{
									StartPregnancy( Character, partners[ i ] );
									return;
								}
							}
						}
					}
				}
			}
		}

		private bool IsImportantCharacterFromNonRuling()
		{
			// True when she or her spouse is heir in some ruling house.
			if ( Character.Get< CharacterInheritance >().HighestRankingRulingHouseWhereHeir != null ) return true;

			var spouse = PersonalDom.GetSpouse( Character );
			if ( spouse != null && spouse.Get< CharacterInheritance >().HighestRankingRulingHouseWhereHeir != null ) return true;

			return false;
		}

		/// <summary>
		/// Builds a per-tick chance by multiplying factors onto the base. Example: a 30-year-old
		/// mother (0.85) and a 40-year-old father (0.65) who are not trying (0.15), with contact 1,
		/// give base × 0.0829. A factor of 0 anywhere makes conception impossible.
		/// </summary>
		private double GetConceptionProbability( Character mother, Character father, bool areTrying )
		{
			var probability = CardinalConceptionProbabilityPerTick;

			if ( mother.IsIll() ) probability *= ConceptionProbabilityFemaleIllMultiplier;
			if ( father.IsIll() ) probability *= ConceptionProbabilityMaleIllMultiplier;

			// Ages index the multiplier arrays directly, so a mother outside 16–45 or a father
			// under 16 yields 0.
			probability *= FemaleConceptionMultiplierByAge[ PersonalDom.GetAgeInYears( mother ) ];
			probability *= MaleConceptionMultiplierByAge[ PersonalDom.GetAgeInYears( father ) ];

			if ( !areTrying )
			{
				probability *= ConceptionProbabilityMultiplierNoPermission;
			}

			probability *= Relationships.GetLinearContactTo( mother, father );

			var motherFlags = mother.Get< EntityFlags >();
			if ( motherFlags != null )
			{
				using ( var pregnancyProbEffects = motherFlags.GetAllFlagEffects< PregnancyProbFlagEffectOnCharacter >() )
				{
					for ( var i = 0; i < pregnancyProbEffects.Count; i++ )
					{
						// Each flag effect amount is a percentage change: +20 multiplies by 1.2,
						// -50 halves the chance and -100 removes it. Effects on the mother, the
						// father, the mother's house and the mother's location all stack
						// multiplicatively.
						probability *= 1f + pregnancyProbEffects[ i ].GetAmount() / 100f;
					}
				}
			}

			var fatherFlags = father.Get< EntityFlags >();
			if ( fatherFlags != null )
			{
				using ( var pregnancyProbEffects = fatherFlags.GetAllFlagEffects< PregnancyProbFlagEffectOnCharacter >() )
				{
					for ( var i = 0; i < pregnancyProbEffects.Count; i++ )
					{
						probability *= 1f + pregnancyProbEffects[ i ].GetAmount() / 100f;
					}
				}
			}

			if ( mother.House != null )
			{
				var houseFlags = mother.House.Get< EntityFlags >();
				if ( houseFlags != null )
				{
					using ( var pregnancyProbEffects = houseFlags.GetAllFlagEffects< PregnancyProbFlagEffectOnHouse >() )
					{
						for ( var i = 0; i < pregnancyProbEffects.Count; i++ )
						{
							probability *= 1f + pregnancyProbEffects[ i ].GetAmount() / 100f;
						}
					}
				}
			}

			if ( mother.Location != null )
			{
				var systemFlags = mother.Location.Get< EntityFlags >();
				if ( systemFlags != null )
				{
					using ( var pregnancyProbEffects = systemFlags.GetAllFlagEffects< PregnancyProbFlagEffectOnSystem >() )
					{
						for ( var i = 0; i < pregnancyProbEffects.Count; i++ )
						{
							probability *= 1f + pregnancyProbEffects[ i ].GetAmount() / 100f;
						}
					}
				}
			}

			return probability;
		}

		/// <summary>
		/// Overwrites any running pregnancy with the current time and the new father. The event
		/// update is closed before the become-pregnant story events run, so those events follow the
		/// update.
		/// </summary>
		public void StartPregnancy( Character mother, Character father )
		{
			if ( mother.House.IsPlayerHouse() )
			{
				Game.Domains.Get< TutorialDom >().EnsureShown< ChildrenTutorial >();
			}

			BabyConceivedTime = Game.Galaxy.CurrentTime;
			FatherOfBaby = father;
			var update = Game.Events.OpenUpdate( "ChildrenSys.PregnantUpdate" );
			update.SetLocation( mother.Location );
			update.AddRelatedCharacter( mother, useParameterName: "Mother" );
			update.AddRelatedCharacter( father, useParameterName: "Father" );

			// Called in both directions so that each parent, and each parent's spouse, gets their
			// emotion.
			AddPregnancyEmotions( update, mother, father );
			AddPregnancyEmotions( update, father, mother );

			Publish( new CharacterPregnantEventArgs( update, mother, father ) );
			Game.Events.CloseUpdate( update );
			Children.StoryEventsOnBecomePregnant.Do( mother, father );
		}

		/// <summary>
		/// The parent feels the pregnancy emotion with the other parent half responsible. If the
		/// parent has a spouse who is not the other parent, that spouse feels jealousy, with the
		/// parent and the other parent equally responsible.
		/// </summary>
		private void AddPregnancyEmotions( EventUpdate update, Character parent, Character otherParent )
		{
			//Verbosity is because of kinda convoluted argument structure, this is more readable though
			List< ResponsibleParty > expectantCharacters = new List< ResponsibleParty > {
				new ResponsibleParty( otherParent, 0.5f ) 
			};
			EmotionDom.AddEventEmotion( update, "ChildrenSys.CharacterPregnantEmotion", parent, expectantCharacters );

			var spouse = PersonalDom.GetSpouse( parent );
			if ( spouse != otherParent && spouse != null )
			{
				List<ResponsibleParty> jealousCharacters = ResponsibleParty.Equal( parent, otherParent );
				EmotionDom.AddEventEmotion( update, "ChildrenSys.SpouseExpectingJealousyEmotion", spouse, jealousCharacters );
			}
		}

		private Character Birth( bool testUnpermittedBirth = true )
		{
			var ruler = Character.GetCurrentHead();
			var house = Character.House;
			var update =
				Game.Events.OpenUpdate( "ChildrenSys.ChildBornUpdate" );
			update.SetLocation( Character.Location );
			update.AddRelatedCharacter( Character, useParameterName: "Mother" );
			update.AddRelatedCharacter( FatherOfBaby, useParameterName: "Father" );
			update.ClearDescription();

			// A hidden romance between the parents is revealed by the birth, under the update as a
			// leaky child story.
			if ( Romance.AreRomanticPartners( Character, FatherOfBaby ) &&
			     !Romance.AreInRevealedRomanticRelationship( Character, FatherOfBaby ) )
			{
				Game.Events.SetNextChildEdge( StoryAbstraction.LeakyIndependent );
				Romance.RevealRomance( Character, FatherOfBaby );
			}

			// Crime check is skipped when either parent is the ruler or the caller turns it off.
			// Parents who were ever undivorced spouses are charged only without permission for
			// another child; any other pair is always charged, both parents toward the ruler.
			if ( testUnpermittedBirth && Character != ruler && FatherOfBaby != ruler )
			{
				List< MoralAct > acts = null;
				if ( PersonalDom.WasEverUndivorcedSpouseOf( Character, FatherOfBaby ) )
				{
					if ( !Children.IsPermittedToHaveNextChild( Character ) )
					{
						acts = new List< MoralAct >();
						acts.AddRange( Children.UnpermittedChildCrime.GetMoralActs( Character, ruler ) );
						acts.AddRange( Children.UnpermittedChildCrime.GetMoralActs( FatherOfBaby, ruler ) );
					}
				}
				else
				{
					acts = new List< MoralAct >();
					acts.AddRange( Children.UnpermittedChildCrime.GetMoralActs( Character, ruler ) );
					acts.AddRange( Children.UnpermittedChildCrime.GetMoralActs( FatherOfBaby, ruler ) );
				}

				if ( acts != null )
				{
					Morality.TriggerMoralActsAsConspiracy( update, acts );
				}
			}

			// Permission is consumed by every birth, and the pregnancy ends before the child is
			// created.
			Children.RemoveHeadPermissionForAdditionalChild( Character );

			EndPregnancy();

			// The child's sex is a fair coin: Next(2) returning 0 gives male, 1 gives female; the
			// child joins the mother's house.
			var newBorn = CoreDom.NodeChanges.CreateCharacter( Game.Galaxy.CurrentTime,
				Game.Random.Next( 2 ) == 0 ? BiologicalSex.Male : BiologicalSex.Female, FatherOfBaby,
				Character, house );
			update.AddRelatedCharacter( newBorn, useParameterName: "Child" );
			update.AddDefaultDescription();

			Kinship.RecalculateKinDistancesInLocality( newBorn );

			Visibility.EnsureMutualAwareness( Character, newBorn );
			Visibility.EnsureMutualAwareness( FatherOfBaby, newBorn );

			// Only living parents get the birth emotion; after a maternal death the mother is
			// still alive at this point, because Birth runs before the death.
			if ( Character.IsAlive() )
			{
				List< ResponsibleParty > childParents = new List< ResponsibleParty > {
					new ResponsibleParty( FatherOfBaby, 0.5f ) 
				};
				EmotionDom.AddEventEmotion( update, "ChildrenSys.CharacterBornEmotion", Character, childParents );
			}

			if ( FatherOfBaby.IsAlive() )
			{
				List< ResponsibleParty > childParents = new List< ResponsibleParty > {
					new ResponsibleParty( Character, 0.5f ) 
				};
				EmotionDom.AddEventEmotion( update, "ChildrenSys.CharacterBornEmotion", FatherOfBaby, childParents );
			}

			// The birth update is also shown to the head returned by GetCurrentHead before it
			// closes.
			update.AddShownAdditionalToCharacter( ruler, true );

			Game.Events.CloseUpdate( update );
			return newBorn;
		}

		private void Miscarriage()
		{
			// Whole months pregnant choose the update key: under 9 gives the miscarriage text, 9
			// or more the stillbirth text, and the value is passed to the text as MonthsPregnant.
			var monthsPregnant = TimeDom.TicksToMonths( GetTicksPregnant() );
			var update = Game.Events.OpenUpdate( monthsPregnant < 9
					? "ChildrenSys.MiscarriageUpdate"
					: "ChildrenSys.StillbirthUpdate" );
			update.SetLocation( Character.Location );
			update.AddRelatedCharacter( Character, useParameterName: "Mother" );
			update.AddRelatedCharacter( FatherOfBaby, useParameterName: "Father" );

			update.SetParameter( "MonthsPregnant", monthsPregnant );

			EndPregnancy();

			if ( Character.IsAlive() )
			{
				EmotionDom.EndEmotion( Character, "ChildrenSys.CharacterPregnantEmotion" );
				EmotionDom.AddEventEmotion( update, "ChildrenSys.MiscarriageEmotion", Character );
			}

			if ( FatherOfBaby.IsAlive() )
			{
				EmotionDom.EndEmotion( FatherOfBaby, "ChildrenSys.CharacterPregnantEmotion" );
				// The father's miscarriage emotion is added at half intensity; the mother's uses
				// the default.
				EmotionDom.AddEventEmotion( update, "ChildrenSys.MiscarriageEmotion",
					FatherOfBaby, intensityMultiplier: 0.5f );
			}

			Game.Events.CloseUpdate( update );
		}

		private void Stillbirth( bool showUpdate = true )
		{
			var update = Game.Events.OpenUpdate( "ChildrenSys.StillbirthUpdate" );
			update.SetLocation( Character.Location );
			update.AddRelatedCharacter( Character, useParameterName: "Mother" );
			update.AddRelatedCharacter( FatherOfBaby, useParameterName: "Father" );

			// Stillbirth always reports a full nine-month term.
			update.SetParameter( "MonthsPregnant", 9 );

			EndPregnancy();

			if ( Character.IsAlive() )
			{
				EmotionDom.EndEmotion( Character, "ChildrenSys.CharacterPregnantEmotion" );
				EmotionDom.AddEventEmotion( update, "ChildrenSys.StillbirthEmotion", Character );
			}

			if ( FatherOfBaby.IsAlive() )
			{
				EmotionDom.EndEmotion( FatherOfBaby, "ChildrenSys.CharacterPregnantEmotion" );
				EmotionDom.AddEventEmotion( update, "ChildrenSys.StillbirthEmotion", FatherOfBaby );
			}

			Game.Events.CloseUpdate( update );
		}

		private void MaternalDeath()
		{
			// The child is born first, so it exists and is linked to its mother before her death
			// is processed by inheritance.
			var newBorn = Birth();

			var update = Game.Events.OpenUpdate( "ChildrenSys.MaternalDeathUpdate" );
			update.SetLocation( Character.Location );
			update.AddRelatedCharacter( Character, MinimumImportance.Medium, "Mother" );

			// Marks the death as replacing the next child story entry before inheritance handles
			// the mother's death.
			Game.Events.SetNextChildEdge( StoryAbstraction.Replace );
			Inheritance.DeathInheritance.CharacterDied( Character );

			Game.Events.CloseUpdate( update );

			// Birth story events run only after the death update closes, so they see the mother
			// already dead.
			OnBirthEventsList.Do( newBorn );
		}

		private void StillbirthAndMaternalDeath()
		{
			var update = Game.Events.OpenUpdate( "ChildrenSys.MaternalDeathAndStillbirthUpdate" );
			update.SetLocation( Character.Location );
			update.AddRelatedCharacter( Character, MinimumImportance.Medium, "Mother" );
			update.AddRelatedCharacter( FatherOfBaby, MinimumImportance.Medium, "Father" );

			Game.Events.SetNextChildEdge( StoryAbstraction.Replace );
			// Each nested step is marked Replace so the combined update tells the story in place
			// of the separate stillbirth and death entries.
			Stillbirth( false );
			Game.Events.SetNextChildEdge( StoryAbstraction.Replace );
			Inheritance.DeathInheritance.CharacterDied( Character );

			Game.Events.CloseUpdate( update );
		}

		#region Priming StoryEvent Actions

		// ReSharper disable once UnusedMember.Local - it's a method reference
		private void Priming_ChildBirth()
		{
			// Same birth path as the debug action, with the unpermitted-birth check on.
			OnBirthEventsList.Do( Birth() );
		}

		// ReSharper disable once UnusedMember.Local - it's a method reference
		private void Priming_StartPregnancy()
		{
			// Conceives with the current spouse.
			StartPregnancy( Character, PersonalDom.GetSpouse( Character ) );
		}

		#endregion
	}
}
