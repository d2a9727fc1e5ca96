/*
 * Defines a player assignment on one star system that, on each pre-tick it runs, may move one unit
 * of the system's StarMilitary vessel weights toward a chosen vessel type. Get takes an instance
 * from the object pool, initializes the base assignment, then sets the vessel. The effectiveness
 * value serves directly as the percentage chance for the roll that calls
 * StarMilitary.ShiftVesselWeights, and the assignment stops itself once the chosen type's weight
 * reaches StarMilitary.SumWeight.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Assignments
{
  /*--------------------Description---------------------
		This is the major player-accessible mechanism to manually fine-tune the military
		production composition of this star system. While assigned, it has a chance each turn
		to shift the production weight towards the specified vessel type, taking it from
		the other two types. It stops once the specified type holds all of the weight.
		It can be assigned at populated systems of the player's domain.
	*/
	class AdaptShipbuildingAssignment : AssignmentOnSystem
	{
		/// <summary>
		/// Saved with the assignment and compared in IsSameAssignment, so assignments on one system
		/// for different vessels count as distinct.
		/// </summary>
		[PersistableField]
		Vessel TargetVessel;

		public static AdaptShipbuildingAssignment Get(Game game,
			AdaptShipbuildingAssignmentFactory factory, House house,
			StarSystem targetSystem, Vessel targetVessel)
		{
			// Pooled instances are reused, so TargetVessel must be set on every Get rather than
			// relying on a constructor.
			AdaptShipbuildingAssignment AdaptShipbuildingAssignment =
				DisposablePooledObject.Get(() => { return new AdaptShipbuildingAssignment(); });

			AdaptShipbuildingAssignment.InitializeAssignmentOnSystem(
				game, "Military.AdaptShipbuildingAssignment",
				factory,
				house,
				targetSystem);

			AdaptShipbuildingAssignment.TargetVessel = targetVessel;

			return AdaptShipbuildingAssignment;
		}

		public override string[] GetPlayerActionHierarchy()
		{
			return new[] { "Military and War", "Shift Fleet Composition" };
		}

		public override string GetPlayerActionCategory(Entity context)
		{
			if (context is StarSystem)
			{
				return "Military";
			}

			return base.GetPlayerActionCategory(context);
		}

		public override bool IsSameAssignment(Assignment other)
		{
			return base.IsSameAssignment(other) && (other as AdaptShipbuildingAssignment).TargetVessel == TargetVessel;
		}

		public override void Populate(Dictionary<string, object> textDictionary)
		{
			base.Populate(textDictionary);
			textDictionary["VesselName"] = TargetVessel.ToString();
			// The vessel element list is indexed by the enum's integer value, so its order must
			// match the Vessel enum.
			textDictionary["VesselTextElement"] = MilitaryDom.VesselElementList[(int)TargetVessel];
		}

		public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
		{
			// The chance is shown as a whole percentage; an effectiveness of 62.6 reads as 63%.
			text.AppendColorCoded((int)Math.Round(CalculateProbability(atEffectiveness)), 0, "%").Append(" Chance of Shifting Production Towards ").Append(MilitaryDom.VesselElementList[(int)TargetVessel]).Append(" / Turn at ").Append(TargetSystem);
		}

		protected override IAssignmentUtility GetUtility()
		{
			return new AdaptShipbuildingUtility(this);
		}

		protected override bool PreTickSpecific()
		{
			float atEffectiveness = CalculateEffectiveness(null);

			// The probability is a 0–100 percentage, hence the division; at effectiveness 35, a
			// roll below 0.35 triggers one shift.
			if (Game.Random.NextDouble() < (CalculateProbability(atEffectiveness) / 100))
			{
				StarMilitary military = TargetSystem.Get<StarMilitary>();
				military.ShiftVesselWeights(TargetVessel);
				// The check comes after the shift, so the assignment stops on the tick the weight
				// reaches SumWeight (10), when there is nothing left to move.
				if (military.VesselTypeWeightList[(int)TargetVessel] >= StarMilitary.SumWeight)
					Stop(true);
			}
			return true;
		}

		float CalculateProbability(float atEffectiveness)
		{
			// Probability equals effectiveness one-to-one; changing this changes both the
			// displayed chance and the tick roll.
			return atEffectiveness;
		}

		#region Utility
		class AdaptShipbuildingUtility : AssignmentUtility<AdaptShipbuildingAssignment>
		{
			public AdaptShipbuildingUtility(AdaptShipbuildingAssignment assignment) : base(assignment)
			{

			}

			protected override float GetUtilityAtMaxEffectiveness()
			{
				// Zero utility gives this assignment no value in utility scoring; the factory also
				// adds none for AI houses.
				return 0f;
			}

		}
		#endregion
	}
}
