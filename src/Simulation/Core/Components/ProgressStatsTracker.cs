/*
 * Records the player's history of seven progress stats by adding one sample to each list before
 * every tick while a player character exists. Each list is stored through a wrapper property that
 * persistence uses. OnAttach caches the four domains that the calculations use and creates any
 * lists that are still null. AppendStats hands one chosen history, with a freshly computed current
 * value after it, to a caller-supplied list, so a consumer sees the recorded ticks plus the
 * present moment.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Components {
	[AttachOnCreate(typeof(Galaxy), true)]
	class ProgressStatsTracker : GalaxyComponent, IPersistable, IPreTickEventHandler, ISimulationTriggerHandler, DomainComponentModel.IIdentifiesIfEnabled {
		private MilitaryDom MilitaryDom;
		private KinshipDom KinshipDom;
		private PoliticsDom PoliticsDom;
		private NegotiationDom NegotiationDom;

		/// <summary>
		/// Each history holds one value per recorded tick. Its persistence property returns the
		/// live list, and its setter copies the loaded sequence into a new List so that later Add
		/// calls work on a mutable list.
		/// </summary>
		private List<float> Score;
		[PersistableProperty]
		private IEnumerable<float> Score_Persistence {
			get { return Score; }
			set { Score = new List<float>(value); }
		}

		private List<float> MilitaryPower;
		[PersistableProperty]
		private IEnumerable<float> MilitaryPower_Persistence {
			get { return MilitaryPower; }
			set { MilitaryPower = new List<float>(value); }
		}

		private List<float> Bloodline;
		[PersistableProperty]
		private IEnumerable<float> Bloodline_Persistence {
			get { return Bloodline; }
			set { Bloodline = new List<float>(value); }
		}

		private List<float> Income;
		[PersistableProperty]
		private IEnumerable<float> Income_Persistence {
			get { return Income; }
			set { Income = new List<float>(value); }
		}

		private List<float> PoliticalStability;
		[PersistableProperty]
		private IEnumerable<float> PoliticalStability_Persistence {
			get { return PoliticalStability; }
			set { PoliticalStability = new List<float>(value); }
		}

		private List<float> ControlledSystems;
		[PersistableProperty]
		private IEnumerable<float> ControlledSystems_Persistence {
			get { return ControlledSystems; }
			set { ControlledSystems = new List<float>(value); }
		}

		private List<float> Happiness;
		[PersistableProperty]
		private IEnumerable<float> Happiness_Persistence {
			get { return Happiness; }
			set { Happiness = new List<float>(value); }
		}

		public override void OnAttach() {
			base.OnAttach();
			MilitaryDom = Game.Domains.Get<MilitaryDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			NegotiationDom = Game.Domains.Get<NegotiationDom>();
			// Only null lists are replaced, so a history already set through its persistence
			// property keeps its values.
			if (Score == null)
				Score = new List<float>();
			if (MilitaryPower == null)
				MilitaryPower = new List<float>();
			if (Bloodline == null)
				Bloodline = new List<float>();
			if (Income == null)
				Income = new List<float>();
			if (PoliticalStability == null)
				PoliticalStability = new List<float>();
			if (ControlledSystems == null)
				ControlledSystems = new List<float>();
			if (Happiness == null)
				Happiness = new List<float>();
		}

		public void PreTickEvent() {
			// All seven lists get a value in the same step, so the same index refers to the same
			// tick in every history. Without a player character nothing is recorded.
			if (Game.PlayerCharacter != null) {
				Score.Add(CalculateScore());
				MilitaryPower.Add(CalculateMilitaryPower());
				Bloodline.Add(CalculateBloodline());
				Income.Add(CalculateIncome());
				PoliticalStability.Add(CalculatePoliticalStability());
				ControlledSystems.Add(CalculateControlledSystems());
				Happiness.Add(CalculateHappiness());
			}
		}

		/// <summary>
		/// Two switches on statType first pick the stored history and pass it with data to
		/// MemoryHelper.AddFromList, and then add a value computed now. If statType matches no
		/// case, singleData stays null and nothing is added by the second switch.
		/// </summary>
		public void AppendStats(ProgressStatType statType, IList<float> data) {
			List<float> singleData = null;
			switch (statType) {
				case ProgressStatType.Score:
					singleData = Score;
					break;
				case ProgressStatType.MilitaryPower:
					singleData = MilitaryPower;
					break;
				case ProgressStatType.Bloodline:
					singleData = Bloodline;
					break;
				case ProgressStatType.Income:
					singleData = Income;
					break;
				case ProgressStatType.PoliticalStability:
					singleData = PoliticalStability;
					break;
				case ProgressStatType.ControlledSystems:
					singleData = ControlledSystems;
					break;
				case ProgressStatType.Happiness:
					singleData = Happiness;
					break;
			}
			MemoryHelper.AddFromList<float, float>(data, singleData);
			switch (statType) {
				case ProgressStatType.Score:
					data.Add(CalculateScore());
					break;
				case ProgressStatType.MilitaryPower:
					data.Add(CalculateMilitaryPower());
					break;
				case ProgressStatType.Bloodline:
					data.Add(CalculateBloodline());
					break;
				case ProgressStatType.Income:
					data.Add(CalculateIncome());
					break;
				case ProgressStatType.PoliticalStability:
					data.Add(CalculatePoliticalStability());
					break;
				case ProgressStatType.ControlledSystems:
					data.Add(CalculateControlledSystems());
					break;
				case ProgressStatType.Happiness:
					// The stored Happiness samples read LastTickHappiness, but this live value
					// reads current happiness through realTime.
					data.Add(CalculateHappiness(true));
					break;
			}
		}

		private float CalculateScore() {
			return NegotiationDom.PrototypicalUtility.Evaluate(Game.PlayerCharacter);
		}

		private float CalculateMilitaryPower() {
			return MilitaryDom.Heuristics.GetDomainStrength(Game.PlayerHouse);
		}

		private float CalculateBloodline() {
			return KinshipDom.AllKinUtilityFactor.GetPrototypicalUtility(Game.PlayerHouse.LegalHead);
		}

		private float CalculateIncome() {
			return Game.PlayerHouse.Get<Engine.EconomySys.HouseEconomy>().GrossIncomeThisTick;
		}

		private float CalculatePoliticalStability() {
			// The median approval is scaled by 100, so a median of 0.62 is stored as 62.
			return PoliticsDom.PoliticalBase.GetMedianApproval(Game.PlayerCharacter) * 100f;
		}

		private float CalculateControlledSystems() {
			Faction faction = Game.PlayerHouse.GetFaction();
			// A master faction counts the systems of every faction in its league, and any other
			// faction counts only its own. For a league whose factions hold 4, 2 and 1 systems,
			// the master gets 7, and the faction holding 2 gets 2.
			if (faction.IsMasterFaction()) {
				float sum = 0f;
				for (int i = 0; i < faction.League.FactionList.Count; i++)
					sum += faction.League.FactionList[i].SystemList.Count;
				return sum;
			}
			else
				return faction.SystemList.Count;
		}

		/// <summary>
		/// Both branches scale by 100. realTime chooses current happiness over the value kept from
		/// the last tick.
		/// </summary>
		private float CalculateHappiness(bool realTime = false) {
			if (realTime)
				return Game.PlayerCharacter.Get<CharacterEmotion>().GetHappiness() * 100f;
			else
				return Game.PlayerCharacter.Get<CharacterEmotion>().LastTickHappiness * 100f;
		}
	}
}
