/*
 * Keeps a star system's vessel-type production weights, held at a total of SumWeight (10) units
 * across the vessel types, and turns the system's wealth into a strength change for its ruling
 * house. On each pre-tick of a populated system, CalculatePreTickChange charges maintenance on the
 * ruling house's strength per type and decays the unfunded part. Any remaining spend builds new
 * strength by weight, scaled by replenish-rate bonuses from the system's flags, and the result is
 * added through MilitaryDom. Apart from creation and loading, ShiftVesselWeights changes the
 * weights; a ruling-house change calls MilitaryDom.Transfer.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.EconomySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Components
{
  /*--------------------Description---------------------
		This StarSystemComponent holds the vessel type production weights of this system
		and drives the military strength of the ruling house each tick.
		
		Each tick the system's military spend is first used to maintain the existing
		strength of each vessel type (unfunded strength decays). What remains is spent
		on building new vessels, split by the vessel type weights:
		militarySpend=2*BaseWealthGenerated

	*/
	[AttachOnCreate(typeof(StarSystem), true)]
	[After(typeof(StarEconomy))]
	class StarMilitary : StarSystemComponent, IPreTickEventHandler, ISimulationTriggerHandler,
		IIdentifiesIfEnabled, IPersistable, IEntityEventSubscriber<RulingHouseChangedEventArgs>
	{
		public static readonly float MilitaryLerpToTargetPerTick = Parameters.GetFloat("Military.MilitaryLerpToTargetPerTick");
		/// <summary>
		/// Costs are per unit of strength: keeping one unit costs 1 per tick, building one costs 5,
		/// and unfunded strength decays by 25% of its unfunded share.
		/// </summary>
		const float MaintainCost = 1f;
		const float BuildCost = 5f;
		const float DecayRate = 0.25f;
		/// <summary>
		/// Total weight units; a weight divided by this is that type's share of spend, so a weight
		/// of 3 means 30%.
		/// </summary>
		public const int SumWeight = 10;

		private List<int> _VesselTypeWeightList = new List<int>();
		private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(StarMilitary));

		private MilitaryDom Military;

		Flags.EntityFlags Flags;

		StarEconomy StarEconomy;

		public IList<int> VesselTypeWeightList { get; private set; }

		public FleetStrength ProductionRatio { get { return new FleetStrength(VesselTypeWeightList[0], VesselTypeWeightList[1], VesselTypeWeightList[2]); } }

		/// <summary>
		/// Save and load go through the raw list, and the setter copies the loaded values into a
		/// new list.
		/// </summary>
		[PersistableProperty]
		private IEnumerable<int> VesselTypeWeightPersistence
		{
			get
			{
				return _VesselTypeWeightList;
			}
			set
			{
				_VesselTypeWeightList = new List<int>(value);
			}
		}

		public override void OnCreate()
		{
			base.OnCreate();

			for (int i = 0; i < MilitaryDom.NumVesselType; ++i)
			{
				_VesselTypeWeightList.Add(0);
			}

			// Hands out the 10 units one at a time to random types, so a new system may start with
			// some types at 0.
			for (int i = 0; i < SumWeight; ++i)
			{
				++_VesselTypeWeightList[Game.Random.Next(MilitaryDom.NumVesselType)];
			}
		}

		public override void OnAttach()
		{
			// AsReadOnly wraps the current list instance, so if the persistence setter later
			// replaces the list, this view keeps the old one until OnAttach runs again.
			VesselTypeWeightList = _VesselTypeWeightList.AsReadOnly();
			Military = Game.Domains.Get<MilitaryDom>();
			Flags = StarSystem.Get<Flags.EntityFlags>();
		}

		public override void OnStart()
		{
			StarSystem.Get<RulingHouseChangedEvent>().Subscribe(this);
		}

		public void PreTickEvent()
		{
			// Unpopulated systems change nothing; the change is added to the ruling house's
			// existing strength.
			if (StarSystem.IsPopulated())
				Military.SetStrength(StarSystem.RulingHouse, Military.GetStrength(StarSystem.RulingHouse) + CalculatePreTickChange());
		}

		public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
		{
			// Transfer runs only when both the previous and the new ruling house exist.
			if (eventArgs.PrevRulingHouse != null && eventArgs.NewRulingHouse != null)
			{
				Military.Transfer(eventArgs.PrevRulingHouse, eventArgs.NewRulingHouse);
			}
		}

		public FleetStrength CalculateMaxSupported()
		{
			UpdateStarEconomyReference();

			// The whole military spend (2 × base wealth) divided by MaintainCost, times the type's
			// weight share; wealth 10 with weight 4 gives 8.
			float bomberMaxSupported = 2f * StarEconomy.GetBaseWealthGenerated()
				/ MaintainCost * (_VesselTypeWeightList[(int)Vessel.Bomber] / (float)SumWeight);
			float interMaxSupported = 2f * StarEconomy.GetBaseWealthGenerated()
				/ MaintainCost * (_VesselTypeWeightList[(int)Vessel.Interceptor] / (float)SumWeight);
			float frigMaxSupported = 2f * StarEconomy.GetBaseWealthGenerated()
				/ MaintainCost * (_VesselTypeWeightList[(int)Vessel.Frigate] / (float)SumWeight);

			return new FleetStrength(bomberMaxSupported, interMaxSupported, frigMaxSupported);
		}

		public FleetStrength CalculatePreTickChange()
		{
			UpdateStarEconomyReference();

			float militarySpend = 2f * StarEconomy.GetBaseWealthGenerated();
			// Maintenance is charged against the ruling house's total strength per type.
			HouseMilitary houseMilitary = StarSystem.RulingHouse.Get<HouseMilitary>();

			// subtractive change
			float maintainSpend = 0f;
			float bomberChange = 0f;
			// The three calls share maintainSpend so that its total can be compared with
			// militarySpend below.
			GetMaintenanceCost(Vessel.Bomber, houseMilitary.Strength.Bomber, militarySpend, ref maintainSpend, ref bomberChange);
			float interChange = 0f;
			GetMaintenanceCost(Vessel.Interceptor, houseMilitary.Strength.Interceptor, militarySpend, ref maintainSpend, ref interChange);
			float frigChange = 0f;
			GetMaintenanceCost(Vessel.Frigate, houseMilitary.Strength.Frigate, militarySpend, ref maintainSpend, ref frigChange);

			// Additive change
			if (maintainSpend < militarySpend)
			{
				// Only the spend left after maintenance builds new strength.
				militarySpend -= maintainSpend;
				float replenishRate = 1.0f;
				using (var bonusRates = Flags.GetAllFlagEffects<Simulation.Military.Creator.IReplenishRateBonusFlagEffect>())
				{
					for (int i = 0; i < bonusRates.Count; ++i)
					{
						// Bonuses add to a base rate of 1, so two bonuses of 0.1 give 1.2.
						replenishRate += bonusRates[i].Bonus;
					}
				}
				bomberChange += GetStrengthAdded(militarySpend, Vessel.Bomber, replenishRate);
				interChange += GetStrengthAdded(militarySpend, Vessel.Interceptor, replenishRate);
				frigChange += GetStrengthAdded(militarySpend, Vessel.Frigate, replenishRate);
			}

			return new FleetStrength(bomberChange, interChange, frigChange);
		}

		public void ShiftVesselWeights(Vessel targetVessel)
		{
			if (_VesselTypeWeightList[(int)targetVessel] < SumWeight)
			{
				_VesselTypeWeightList[(int)targetVessel]++;
				// x and y are the other two indices: 1 and 2 for Bomber, 0 and 2 for Interceptor,
				// and 0 and 1 for any other type.
				int x = (targetVessel == Vessel.Bomber) ? 1 : 0;
				int y = (x == 1 || targetVessel == Vessel.Interceptor) ? 2 : 1;
				// A zero weight is never decremented; with the target below SumWeight, at least
				// one of x and y is positive, so the total stays the same. For example, [4,6,0]
				// shifted toward Bomber becomes [5,5,0].
				if (_VesselTypeWeightList[x] == 0)
				{
					_VesselTypeWeightList[y]--;
				}
				else if (_VesselTypeWeightList[y] == 0)
				{
					_VesselTypeWeightList[x]--;
				}
				else
				{
					// When both are positive, each has an equal chance of losing the unit.
					if (Game.Random.Next(2) == 0)
					{
						_VesselTypeWeightList[x]--;
					}
					else
					{
						_VesselTypeWeightList[y]--;
					}
				}
			}
		}

		void UpdateStarEconomyReference()
		{
			// Fetched and cached on first use, since OnAttach does not fetch it.
			if (StarEconomy == null)
				StarEconomy = StarSystem.Get<StarEconomy>();
		}

		void GetMaintenanceCost(Vessel vesselType, float strength, float militarySpend,
			ref float maintainSpend, ref float changeInStrength)
		{
			// Example: strength 20, spend 40 and weight 3 give a share of 12, a cost of 12, a diff
			// of 0.4 and a change of -(20 × 0.4 × 0.25) = -2.
			float expected = strength * MaintainCost;
			float spend = militarySpend * (_VesselTypeWeightList[(int)vesselType] / (float)SumWeight);
			float cost = Math.Min(expected, spend);
			maintainSpend += cost;
			// At strength 0, cost / expected is 0/0 = NaN, so the comparison below is false and
			// the change is 0.
			float diff = 1 - (cost / expected);
			if (diff > 0)
			{
				changeInStrength = -1 * strength * diff * DecayRate;
			}
			else
			{
				changeInStrength = 0;
			}
		}

		float GetStrengthAdded(float overallSpend, Vessel vesselType, float replenishRate)
		{
			// Example: leftover spend 28, weight 5 and rate 1 give 28 / 5 × 0.5 = 2.8 strength.
			return overallSpend / BuildCost * (_VesselTypeWeightList[(int)vesselType] / (float)SumWeight) * replenishRate;
		}
	}
}
