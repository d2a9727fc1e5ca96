/*
 * Captures a fleet's makeup at creation time and later turns it into a persisted breakdown of its
 * strength. The constructor reads the leading house, mercenaries, commander, modifiers, and each
 * participant house's strength and bonuses from the Fleet and MilitaryDom. When the record is
 * appended as text, CalculateFleetData groups house entries under the character in their
 * AllyCharacter field. It then sums and sorts the groups and applies the modifiers and leading
 * bonuses. The groups the viewer cannot see are folded into one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
	class FleetTextRecord : IPersistable, IInitializable, ITextAppendable
	{
		private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FleetTextRecord));

		private Game Game;

		//When creating a fleet text record use normal list. When reading it use the IEnumerable.

		private List<FleetHouse> HouseList;

		/// <summary>
		/// The setter copies incoming items into a fresh list, but the getter returns the live
		/// list, so placeholders added by CalculateFleetData are saved too.
		/// </summary>
		[PersistableProperty]
		private IEnumerable<FleetHouse> HousePersistence
		{
			get
			{
				return HouseList;
			}
			set
			{
				this.HouseList = new List<FleetHouse>(value);
			}
		}


		[PersistableField]
		private House FleetLeadingHouse;

		[PersistableField]
		private float LeadingHouseLeadingBonus;

		[PersistableField]
		private float LeadingHouseCommandBonus;
		
		[PersistableProperty]
		public FleetStrength MercenaryStrength
		{
			get;
			private set;
		}

		[PersistableField]
		private Character Commander;

		[PersistableField]
		private float CommanderBonus;

		private List<IFleetStrengthModifier> ModifierList;

		[PersistableProperty]
		private IEnumerable<IFleetStrengthModifier> ModifierList_Persistence
		{
			get
			{
				return ModifierList;
			}
			set
			{
				this.ModifierList = new List<IFleetStrengthModifier>(value);
			}
		}

		public FleetStrength Strength
		{
			get
			{
				// Units (10, 0, 0), bonuses 0.1 and 0.1, mercenaries (5, 0, 0) and modifiers 0.5
				// give (10 * 1.2 + 5) * 1.5 = (25.5, 0, 0).
				FleetStrength fleetSum = FleetStrength.Zero;

				for (int i = 0; i < HouseList.Count; i++)
				{
					fleetSum += HouseList[i].UnitStrength;
				}

				return (fleetSum * (1 + LeadingHouseLeadingBonus + LeadingHouseCommandBonus) + MercenaryStrength) *
					(1 + ModifierList.Sum(m => m.Bonus));
			}
		}

		public FleetTextRecord(Game game, Fleet fleet)
		{
			// Game must be set first because the domain lookups below go through it.
			this.Initialize(game);
			this.FleetLeadingHouse = fleet.FleetLeadingHouse;
			this.MercenaryStrength = fleet.MercenaryStrength;
			CoreDom coredom = Game.Domains.Get<CoreDom>();

			MilitaryDom militaryDom = Game.Domains.Get<MilitaryDom>();

			LeadingHouseLeadingBonus =
				militaryDom.GetStrengthBonusFromFleetLeadingHouseMilAbility(fleet.FleetLeadingHouse);
			LeadingHouseCommandBonus =
				militaryDom.GetStrengthBonusFromCommand(fleet.GetCommander(fleet.FleetLeadingHouse));

			this.Commander = fleet.GetCommander(fleet.FleetLeadingHouse);
			this.CommanderBonus = militaryDom.GetStrengthBonusFromCommand(this.Commander);

			this.ModifierList = fleet.ModifierList.ToList();

			Character headOfFleet = FleetLeadingHouse.GetCurrentHead();
			this.HouseList = new List<FleetHouse>();
			foreach (House house in fleet.ParticipantHouseList)
			{
				Character head = house.GetCurrentHead();
				Character allyHead = head;
				if (allyHead == headOfFleet)
				{
					allyHead = head;
				}
				FleetStrength houseUnitStrength = militaryDom.GetStrength(house);
				// For a non-ruling house, the current strength doubles as its maximum.
				FleetStrength maxStrength = house.IsRuling() ? militaryDom.GetMaxStrength(house) : houseUnitStrength;
				
				this.HouseList.Add(new FleetHouse(head, allyHead, fleet.GetFractionOfMilitarySupplied(house), 
					houseUnitStrength, maxStrength, militaryDom.GetStrengthBonusFromMilAbility(house), 
					militaryDom.GetStrengthBonusFromCommand(fleet.GetCommander(house)), 
					fleet.GetCommander(house), fleet.GetDistanceFromLocation(house)));
			}
		}


		/// <summary>
		/// Game is not persisted, so a loaded record needs this call before being appended, which
		/// reaches Game.Domains.
		/// </summary>
		public void Initialize(Game game)
		{
			this.Game = game;
		}

		void ITextAppendable.AppendTo(LazyText text, TextContext context)
		{
			CalculatedData cd = CalculateFleetData();

			if (this.Commander == null)
			{
				text.Append("Fleet shown using base military values.  " +
							"Actual fleet strength will depend on commanders used." + Environment.NewLine + Environment.NewLine);
			}

			text.Append("Fleet Strength: ").AppendNeutral(cd.FleetStrength);
			text.Append(Environment.NewLine);
			text.Append(Environment.NewLine + "Base Fleet Strength: ").AppendNeutral(cd.FleetBaseStrength);
			text.Append(Environment.NewLine + "  ", this.FleetLeadingHouse, "'s Leading Bonus: ")
				.AppendColorCodedSigned(this.LeadingHouseLeadingBonus * 100, suffix: "%");
			if (Commander != null)
			{
				text.Append(Environment.NewLine + "  Commander - ", Commander, ": ").AppendNeutral("+", CommanderBonus * 100, suffix: "%");
			}
			for (int i = 0; i < ModifierList.Count; i++)
			{
				// Zero-bonus modifiers are left out. Bonuses are fractions, so 0.15 prints as
				// +15%.
				if (ModifierList[i].Bonus != 0)
				{
					text.Append(Environment.NewLine + "  ").AppendColorCodedSigned(ModifierList[i].Bonus * 100, suffix: "%")
						.Append(" ", ModifierList[i].Description);
				}
			}

			this.AppendListOfHouseMilitaries(text, cd.AllyHouseList);
		}

		private CalculatedData CalculateFleetData()
		{
			CalculatedData cd;
			
			// Adds a zero-strength placeholder for each ally character without its own entry, so
			// every group has a head entry. Later calls add none, because the filter then finds
			// those entries. ToList is needed because HouseList changes inside the loop.
			foreach (Character allyHead in this.HouseList.Select(h => h.AllyCharacter).Distinct().Where(a => !this.HouseList.Any(h => h.Head == a)).ToList())
			{
				this.HouseList.Add(new FleetHouse(character: allyHead, allyCharacter: allyHead, fractionSupplied: -1, strength: FleetStrength.Zero,
					maxStrength: FleetStrength.Zero, houseMilitaryScoreBonus: 0, houseCommandBonus: 0, commander: null, distanceFromLocation: 0));
			}
			
			cd.SumAllStrength = FleetStrength.Zero;
			cd.SumAllMaxStrength = FleetStrength.Zero;
			// Groups are the entries named by some entry's AllyCharacter; their sums are reset and
			// rebuilt on each call.
			cd.AllyHouseList = this.HouseList.Where(h => this.HouseList.Any(i => i.AllyCharacter == h.Head)).ToList();
			for (int i = 0; i < cd.AllyHouseList.Count; i++)
			{
				cd.AllyHouseList[i].SumStrength = FleetStrength.Zero;
				cd.AllyHouseList[i].SumMaxStrength = FleetStrength.Zero;

				for (int x = 0; x < this.HouseList.Count; x++)
				{
					if (this.HouseList[x].AllyCharacter == cd.AllyHouseList[i].Head)
					{
						cd.AllyHouseList[i].SumStrength += this.HouseList[x].UnitStrength;
						cd.AllyHouseList[i].SumMaxStrength += this.HouseList[x].MaxUnitStrength;
					}
				}

				cd.SumAllStrength += cd.AllyHouseList[i].SumStrength;
				cd.SumAllMaxStrength += cd.AllyHouseList[i].SumMaxStrength;
			}

			// Sorts by descending Total; groups with equal totals compare as 0, so their order
			// among themselves is not fixed.
			cd.AllyHouseList.Sort((h1, h2) => (h1.SumStrength > h2.SumStrength) ? -1 : ((h2.SumStrength > h1.SumStrength) ? 1 : 0));

			cd.FleetBaseStrength = this.MercenaryStrength + cd.SumAllStrength;
			cd.FleetBaseMaxStrength = this.MercenaryStrength + cd.SumAllMaxStrength;

			float modifiersSum = 0;
			for (int i = 0; i < this.ModifierList.Count; i++)
			{
				modifiersSum += this.ModifierList[i].Bonus;
			}
			// Mercenaries sit inside the base here and receive both multipliers: base (15, 0, 0),
			// modifiers 0.5, bonuses 0.1 and 0.1 give 15 * 1.5 * 1.2 = (27, 0, 0).
			cd.FleetStrength = cd.FleetBaseStrength * (1 + modifiersSum) *
							   (1 + LeadingHouseLeadingBonus + LeadingHouseCommandBonus);
			cd.FleetMaxStrength = cd.FleetBaseMaxStrength * (1 + modifiersSum) *
								  (1 + LeadingHouseLeadingBonus + LeadingHouseCommandBonus);
			return cd;
		}

		private void AppendListOfHouseMilitaries(LazyText text, List<FleetHouse> allyHouseList)
		{
			VisibilityDom visDom = Game.Domains.Get<VisibilityDom>();
			FleetStrength unknownAlliesMilTotal = FleetStrength.Zero;
			text.Append(Environment.NewLine);
			text.Append(Environment.NewLine + "Militaries in Fleet");
			for (int i = 0; i < allyHouseList.Count; i++)
			{
				// Visible group heads are listed by name; the rest are summed into one line, shown
				// only when its Total is positive.
				if (visDom.IsVisible(allyHouseList[i].Head))
				{
					text.Append(Environment.NewLine).AppendNeutral("+").AppendNeutral(allyHouseList[i].SumStrength).Append(" ", allyHouseList[i].Head);
				}
				else
				{
					unknownAlliesMilTotal += allyHouseList[i].SumStrength;
				}
			}
			if (unknownAlliesMilTotal > FleetStrength.Zero)
			{
				text.Append(Environment.NewLine).AppendNeutral("+").AppendNeutral(unknownAlliesMilTotal).Append(" from unknown houses");
			}
			if (MercenaryStrength > FleetStrength.Zero)
			{
				text.Append(Environment.NewLine).AppendNeutral("+").AppendNeutral(MercenaryStrength).Append(" Mercenaries");
			}
		}

		/// <summary>
		/// One participant house as captured. SumStrength and SumMaxStrength are not persisted and
		/// hold values only after CalculateFleetData runs.
		/// </summary>
		private class FleetHouse : IPersistable
		{
			[PersistableField]
			public Character Head;

			[PersistableField]
			public float FractionSupplied;

			[PersistableField]
			public FleetStrength Strength;

			[PersistableField]
			public FleetStrength MaxStrength;

			[PersistableField]
			public float HouseMilitaryScoreBonus;

			[PersistableField]
			public float HouseCommandBonus;

			[PersistableField]
			public Character Commander;

			[PersistableField]
			public Character AllyCharacter;

			[PersistableField]
			public int DistanceFromLocation;

			public FleetStrength SumStrength;

			public FleetStrength SumMaxStrength;

			public FleetStrength UnitStrength
			{
				get
				{
					// (20, 10, 0) with fraction 0.5 and bonuses 0.1 and 0.2 gives (13, 6.5, 0);
					// placeholders have zero strength, so their -1 fraction still yields zero.
					return Strength * FractionSupplied * (1 + HouseMilitaryScoreBonus + HouseCommandBonus);
				}
			}

			public FleetStrength MaxUnitStrength
			{
				get
				{
					return MaxStrength * FractionSupplied * (1 + HouseMilitaryScoreBonus + HouseCommandBonus);
				}
			}

			public FleetHouse(Character character, Character allyCharacter, float fractionSupplied, FleetStrength strength,
				FleetStrength maxStrength, float houseMilitaryScoreBonus, float houseCommandBonus, Character commander, int distanceFromLocation)
			{
				this.Head = character;
				this.AllyCharacter = allyCharacter;
				this.FractionSupplied = fractionSupplied;
				this.Strength = strength;
				this.MaxStrength = maxStrength;
				this.HouseMilitaryScoreBonus = houseMilitaryScoreBonus;
				this.HouseCommandBonus = houseCommandBonus;
				this.Commander = commander;
				this.DistanceFromLocation = distanceFromLocation;
			}
		}

		private struct CalculatedData
		{
			public List<FleetHouse> AllyHouseList;

			public FleetStrength SumAllStrength;

			public FleetStrength SumAllMaxStrength;

			public FleetStrength FleetBaseStrength;

			public FleetStrength FleetBaseMaxStrength;

			public FleetStrength FleetStrength;

			public FleetStrength FleetMaxStrength;
		}
	}
}
