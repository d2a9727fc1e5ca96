/*
 * Assignment through which a house gives medical care to a target character: it lowers the
 * target's per-turn chance of illness and raises the chance of healing. For female targets it also
 * lowers the chance of a bad pregnancy and raises the chance of childbirth. DoSpecific attaches
 * four nested flag effects to the target's EntityFlags, and StopSpecific removes them by type.
 * Each nested effect keeps a reference to its assignment and recomputes its amount from the
 * assignment's current effectiveness on every GetAmount call, using the same Calculate helpers
 * that build the description text. MedicalCareUtility scores the assignment from the target's
 * condition and the house head's ties to them.
 */
using System;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys
{
	internal class MedicalCareAssignment :
		AssignmentOnCharacter
	{
		/// <summary>
		/// Multipliers per point of effectiveness, which runs from 0 to 100 in the descriptions
		/// below. At 100, care gives -10% illness chance and +50% healing chance per turn.
		/// </summary>
		private const float
			BecomeIll_IncrementAtMaxEffectiveness = -0.1f,
			Healed_IncrementAtMaxEffectiveness = 0.5f;
		/// <summary>
		/// At effectiveness 100 these give -5% bad-pregnancy chance and +50% childbirth chance.
		/// </summary>
		private const float
			BadChildbirth_IncrementAtMaxEffectiveness = -0.05f,
			Childbirth_IncrementAtMaxEffectiveness = 0.5f;

		/// <summary>
		/// Binds a pooled instance to the factory, the caring house and the target under the fixed
		/// assignment config key.
		/// </summary>
		public static MedicalCareAssignment Get(Game game, MedicalCareAssignmentFactory factory, House house, Character targetCharacter)
		{
			MedicalCareAssignment retVal = DisposablePooledObject.Get(
				() => {
					return new MedicalCareAssignment();
				});
			retVal.InitializeAssignmentOnCharacter(game, "Health.MedicalCareAssignment", factory, house, targetCharacter);
			return retVal;
		}
		private MedicalCareAssignment()
		{
		}

		public override string[]
		GetPlayerActionHierarchy()
		{
			return new string[2] { "House Management", "Medical Attention" };
		}
		
		public override string
		GetPlayerActionCategory(Entity context)
		{
			// Non-player characters are grouped as the action's subject; the player character,
			// contexts that are not Characters and null all fall through to the base category.
			Character character = context as Character;
			if (character != null && 
				!character.IsPlayerCharacter())
			{
				return "Subject";
			}
			return base.GetPlayerActionCategory(context);
		}

		protected override IAssignmentUtility
		GetUtility()
		{
			return new MedicalCareUtility(this);
		}

		/// <summary>
		/// Shows the concrete bonuses at one effectiveness, each rounded by Math.Round's default
		/// round-half-to-even rule: at 37 the illness line is -3.7, shown as -4, and the healing
		/// line is 18.5, shown as 18.
		/// </summary>
		public override void
		AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
		{
		// The illness and bad-pregnancy lines use the inverse colour variant because a lower value
		// is the benefit there.
		text
			.AppendInverseColorCodedSigned((int)Math.Round(MedicalCareAssignmentGetIllFlagEffect.CalculateBecomeIllBonus(atEffectiveness)), 0, "%")
			.Append(" Chance of Getting Ill / Turn to ", TargetCharacter);
		text
		.Append(Environment.NewLine)
			.AppendColorCodedSigned((int)Math.Round(MedicalCareAssignmentGetWellFlagEffect.CalculateHealedBonus(atEffectiveness)), 0, "%")
			.Append(" Chance of Being Healed / Turn to ", TargetCharacter);
			// Pregnancy lines appear only for female targets, matching the effects DoSpecific
			// adds.
			if (TargetCharacter.Sex == BiologicalSex.Female)
			{
			text
			.Append(Environment.NewLine)
				.AppendInverseColorCodedSigned((int)Math.Round(MedicalCareAssignmentBadChildbirthFlagEffect.CalculateBonus(atEffectiveness)), 0, "%")
				.Append(" Chance of Bad Pregnancy to ", TargetCharacter);
			text
			.Append(Environment.NewLine)
				.AppendColorCodedSigned((int)Math.Round(MedicalCareAssignmentChildbirthFlagEffect.CalculateBonus(atEffectiveness)), 0, "%")
				.Append(" Chance of Having Child to ", TargetCharacter);
			}
		}

		/// <summary>
		/// Range form with no concrete effectiveness: each line shows the bonus at 0 and at 100,
		/// for example 0% to -10% for illness and 0% to +50% for healing.
		/// </summary>
		public override void
		AppendEffectDescription(LazyText text, TextContext context)
		{
		text
			.AppendInverseColorCodedSigned((int)Math.Round(MedicalCareAssignmentGetIllFlagEffect.CalculateBecomeIllBonus(0f)), 0, "%")
			.Append(" to ")
			.AppendInverseColorCodedSigned((int)Math.Round(MedicalCareAssignmentGetIllFlagEffect.CalculateBecomeIllBonus(100f)), 0, "%")
			.Append(" Chance of Getting Ill / Turn to ", TargetCharacter);
		text
		.Append(Environment.NewLine)
			.AppendColorCodedSigned((int)Math.Round(MedicalCareAssignmentGetWellFlagEffect.CalculateHealedBonus(0f)), 0, "%")
			.Append(" to ")
			.AppendColorCodedSigned((int)Math.Round(MedicalCareAssignmentGetWellFlagEffect.CalculateHealedBonus(100f)), 0, "%")
			.Append(" Chance of Being Healed / Turn to ", TargetCharacter);
			if (TargetCharacter.Sex == BiologicalSex.Female)
			{
			text
			.Append(Environment.NewLine)
				.AppendInverseColorCodedSigned((int)Math.Round(MedicalCareAssignmentBadChildbirthFlagEffect.CalculateBonus(0f)), 0, "%")
				.Append(" to ")
				.AppendInverseColorCodedSigned((int)Math.Round(MedicalCareAssignmentBadChildbirthFlagEffect.CalculateBonus(100f)), 0, "%")
				.Append(" Chance of Bad Pregnancy to ", TargetCharacter);
			text
			.Append(Environment.NewLine)
				.AppendColorCodedSigned((int)Math.Round(MedicalCareAssignmentChildbirthFlagEffect.CalculateBonus(0f)), 0, "%")
				.Append(" to ")
				.AppendColorCodedSigned((int)Math.Round(MedicalCareAssignmentChildbirthFlagEffect.CalculateBonus(100f)), 0, "%")
				.Append(" Chance of Having Child to ", TargetCharacter);
			}
		}

		protected override void
		DoSpecific()
		{
			base.DoSpecific();
			// Each effect added here holds this assignment, so its amount follows changes in
			// effectiveness while the assignment runs instead of being fixed at start.
			EntityFlags flags = TargetCharacter.Get<EntityFlags>();
			flags.AddFlagEffect(MedicalCareAssignmentGetIllFlagEffect.Get(Game, this));
			flags.AddFlagEffect(MedicalCareAssignmentGetWellFlagEffect.Get(Game, this));
			// Only female targets receive the pregnancy-related effects.
			if (TargetCharacter.Sex == BiologicalSex.Female)
			{
				TargetCharacter.Get<EntityFlags>().AddFlagEffect(MedicalCareAssignmentBadChildbirthFlagEffect.Get(Game, this));
				flags.AddFlagEffect(MedicalCareAssignmentChildbirthFlagEffect.Get(Game, this));
			}
		}

		protected override void
		StopSpecific()
		{
			base.StopSpecific();
			EntityFlags flags = TargetCharacter.Get<EntityFlags>();
			// Guards against a target whose EntityFlags component is missing when the assignment
			// stops.
			if (flags != null)
			{
				// Removal is keyed by effect type rather than by the instances DoSpecific added,
				// and the two pregnancy types are cleared whatever the target's sex.
				flags.RemoveAllFlagEffects<MedicalCareAssignmentGetIllFlagEffect>();
				flags.RemoveAllFlagEffects<MedicalCareAssignmentGetWellFlagEffect>();
				flags.RemoveAllFlagEffects<MedicalCareAssignmentBadChildbirthFlagEffect>();
				flags.RemoveAllFlagEffects<MedicalCareAssignmentChildbirthFlagEffect>();
			}
		}
		
		/// <summary>
		/// Get-ill effect whose config is registered with amount 0; the real value comes from the
		/// overridden GetAmount, driven by the owning assignment.
		/// </summary>
		private class MedicalCareAssignmentGetIllFlagEffect :
			GetIllProbFlagEffectOnCharacter,
			IAutomaticallyInitializedType
		{
			/// <summary>
			/// Marked for persistence so the link back to the assignment is kept with the effect;
			/// GetAmount dereferences it.
			/// </summary>
			[PersistableField]
			private MedicalCareAssignment Assignment;
			private static readonly GetIllProbFlagEffectOnCharacter.EffectConfig DefaultConfig;
			
			/// <summary>
			/// A static constructor runs once per type, so the default config is created and added
			/// to Parameters under its name only once.
			/// </summary>
			static MedicalCareAssignmentGetIllFlagEffect()
			{
				DefaultConfig = new GetIllProbFlagEffectOnCharacter.EffectConfig("Health.MedicalCareAssignment.GetIll", "Individual Medical Care", 0f);
				Parameters.Add(DefaultConfig.ConfigName, DefaultConfig);
			}

			public static MedicalCareAssignmentGetIllFlagEffect
			Get(Game game, MedicalCareAssignment assignment)
			{
				MedicalCareAssignmentGetIllFlagEffect retVal = DisposablePooledObject.Get(
					() => {
						return new MedicalCareAssignmentGetIllFlagEffect();
					});
				retVal.InitializeSimpleFlagEffect(game, DefaultConfig, assignment.TargetCharacter);
				// Set after initialization and needed before any GetAmount call, since GetAmount
				// reads effectiveness through it.
				retVal.Assignment = assignment;
				return retVal;
			}

			public static float
			CalculateBecomeIllBonus(float atEffectiveness)
			{
				return atEffectiveness * BecomeIll_IncrementAtMaxEffectiveness;
			}
			
			private MedicalCareAssignmentGetIllFlagEffect()
			{
			}

			/// <summary>
			/// Recomputed on every read: at effectiveness 60 this returns 60 × -0.1 = -6.
			/// </summary>
			public override float
			GetAmount()
			{
				return CalculateBecomeIllBonus(
					Assignment.CalculateEffectiveness(null, ""));
			}
		}
		
		/// <summary>
		/// Healing counterpart of the get-ill effect, with the same zero-amount default config and
		/// assignment link.
		/// </summary>
		private class MedicalCareAssignmentGetWellFlagEffect :
			GetWellProbFlagEffectOnCharacter,
			IAutomaticallyInitializedType
		{
			[PersistableField]
			private MedicalCareAssignment Assignment;
			private static readonly GetWellProbFlagEffectOnCharacter.EffectConfig DefaultConfig;
			
			static MedicalCareAssignmentGetWellFlagEffect()
			{
				DefaultConfig = new GetWellProbFlagEffectOnCharacter.EffectConfig("Health.MedicalCareAssignment.GetWell", "Individual Medical Care", 0f);
				Parameters.Add(DefaultConfig.ConfigName, DefaultConfig);
			}

			public static MedicalCareAssignmentGetWellFlagEffect
			Get(Game game, MedicalCareAssignment assignment)
			{
				MedicalCareAssignmentGetWellFlagEffect retVal = DisposablePooledObject.Get(
					() => {
						return new MedicalCareAssignmentGetWellFlagEffect();
					});
				retVal.InitializeSimpleFlagEffect(game, DefaultConfig, assignment.TargetCharacter);
				retVal.Assignment = assignment;
				return retVal;
			}

			public static float
			CalculateHealedBonus(float atEffectiveness)
			{
				return atEffectiveness * Healed_IncrementAtMaxEffectiveness;
			}
			
			private MedicalCareAssignmentGetWellFlagEffect()
			{
			}

			/// <summary>
			/// At effectiveness 60 this returns 60 × 0.5 = 30.
			/// </summary>
			public override float
			GetAmount()
			{
				return CalculateHealedBonus(
					Assignment.CalculateEffectiveness(null, ""));
			}
		}
		
		/// <summary>
		/// Bad-childbirth counterpart; the amount is effectiveness × -0.05, so -5 at effectiveness
		/// 100.
		/// </summary>
		private class MedicalCareAssignmentBadChildbirthFlagEffect :
			BadChildbirthProbFlagEffectOnCharacter,
			IAutomaticallyInitializedType
		{
			[PersistableField]
			private MedicalCareAssignment Assignment;
			private static readonly BadChildbirthProbFlagEffectOnCharacter.EffectConfig DefaultConfig;
			
			static MedicalCareAssignmentBadChildbirthFlagEffect()
			{
				DefaultConfig = new BadChildbirthProbFlagEffectOnCharacter.EffectConfig("Health.MedicalCareAssignment.BadChildbirth", "Individual Medical Care", 0f);
				Parameters.Add(DefaultConfig.ConfigName, DefaultConfig);
			}

			public static MedicalCareAssignmentBadChildbirthFlagEffect
			Get(Game game, MedicalCareAssignment assignment)
			{
				MedicalCareAssignmentBadChildbirthFlagEffect retVal = DisposablePooledObject.Get(
					() => {
						return new MedicalCareAssignmentBadChildbirthFlagEffect();
					});
				retVal.InitializeSimpleFlagEffect(game, DefaultConfig, assignment.TargetCharacter);
				retVal.Assignment = assignment;
				return retVal;
			}

			public static float
			CalculateBonus(float atEffectiveness)
			{
				return atEffectiveness * BadChildbirth_IncrementAtMaxEffectiveness;
			}

			private MedicalCareAssignmentBadChildbirthFlagEffect()
			{
			}

			public override float
			GetAmount()
			{
				return CalculateBonus(
					Assignment.CalculateEffectiveness(null, ""));
			}
		}
		
		/// <summary>
		/// Childbirth counterpart built on PregnancyProbFlagEffectOnCharacter; the amount is
		/// effectiveness × 0.5, so 50 at effectiveness 100.
		/// </summary>
		private class MedicalCareAssignmentChildbirthFlagEffect :
			PregnancyProbFlagEffectOnCharacter,
			IAutomaticallyInitializedType
		{
			[PersistableField]
			private MedicalCareAssignment Assignment;
			private static readonly PregnancyProbFlagEffectOnCharacter.EffectConfig DefaultConfig;
			
			static MedicalCareAssignmentChildbirthFlagEffect()
			{
				DefaultConfig = new PregnancyProbFlagEffectOnCharacter.EffectConfig("Health.MedicalCareAssignment.Childbirth", "Individual Medical Care", 0f);
				Parameters.Add(DefaultConfig.ConfigName, DefaultConfig);
			}

			public static MedicalCareAssignmentChildbirthFlagEffect
			Get(Game game, MedicalCareAssignment assignment)
			{
				MedicalCareAssignmentChildbirthFlagEffect retVal = DisposablePooledObject.Get(
					() => {
						return new MedicalCareAssignmentChildbirthFlagEffect();
					});
				retVal.InitializeSimpleFlagEffect(game, DefaultConfig, assignment.TargetCharacter);
				retVal.Assignment = assignment;
				return retVal;
			}

			public static float
			CalculateBonus(float atEffectiveness)
			{
				return atEffectiveness * Childbirth_IncrementAtMaxEffectiveness;
			}
			
			private MedicalCareAssignmentChildbirthFlagEffect()
			{
			}

			public override float
			GetAmount()
			{
				return CalculateBonus(
					Assignment.CalculateEffectiveness(null, ""));
			}
		}
		
		private class MedicalCareUtility :
			AssignmentUtility<MedicalCareAssignment>
		{
		    public
		    MedicalCareUtility(MedicalCareAssignment assignment) : base(assignment)
		    {
		    }
		    
		    /// <summary>
		    /// Scores the assignment at full effectiveness from the target's need, then scales the
		    /// score by the head's ties to the target.
		    /// </summary>
		    protected override float
		    GetUtilityAtMaxEffectiveness()
		    {
		    	// Base need is 1 when the target is ill or pregnant and 0.25 otherwise; a target
		    	// with no PregnancyComponent counts as not pregnant.
		    	float util = 0f;
				if(Assignment.TargetCharacter.IsIll())
				{
					util = 1f;
				}
				else
				{
					PregnancyComponent pregnancy = Assignment.TargetCharacter.Get<PregnancyComponent>();
					if(pregnancy != null && pregnancy.IsPregnant())
					{
						util = 1f;
					}
					else
					{
						util = 0.25f;
					}
				}
		    	
		    	Character head = Assignment.House.GetCurrentHead();
	    		// When the head cares for itself, no scaling applies. For anyone else, the head's
	    		// approval plus the kinship factor is mapped from 0.5–2 onto 0–1 and clamped, so a
	    		// sum of 1.25 halves the score and any sum at or below 0.5 zeroes it.
	    		if(head != Assignment.TargetCharacter)
	    		{
	    			RelationshipsDom relationshipsDom = Assignment.Game.Domains.Get<RelationshipsDom>();
	    			KinshipDom kinshipDom = Assignment.Game.Domains.Get<KinshipDom>();
	    			util *= ExtraMath.LinearMapClamp(
	    				relationshipsDom.GetAdjApprovalTowards(head, Assignment.TargetCharacter) +
	    					kinshipDom.CalculateAdjKinshipFactor(head, Assignment.TargetCharacter),
	    				0.5f, 2f,
	    				0f, 1f);
	    			// Kin more than three steps from the head are halved again unless they are the
	    			// heir; houses without RulingHouseInheritance skip this. Example: an ill
	    			// target with a sum of 1.25, four steps away and not the heir, scores 1 × 0.5
	    			// × 0.5 = 0.25.
	    			if(kinshipDom.GetKinDistanceBetween(head, Assignment.TargetCharacter) > 3)
	    			{
	    				RulingHouseInheritance inheritance = Assignment.House.Get<RulingHouseInheritance>();
	    				if(inheritance != null)
	    				{
		    				if(inheritance.Heir != Assignment.TargetCharacter)
		    				{
		    					util *= 0.5f;
		    				}
	    				}
	    			}
	    		}
		    	
		    	return util;
		    }
		}
	}
}
