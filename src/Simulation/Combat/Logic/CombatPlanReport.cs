/*
 * Snapshots one side of a combat plan (both fleets' leaders, allies, projected and mercenary
 * strengths, the time and the attack role) and renders it as a two-part text summary. The
 * constructor records the pre-combat values and marks the final strength with a sentinel.
 * UpdateAndShowPostCombat later fills in the post-combat strengths and the outcome. AppendTo
 * checks the sentinel to choose between a pre-combat view and an initial/remaining view with the
 * result. Game has no persistence attribute and is set again through Initialize.
 */
using System;
using System.Linq;

using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic {
	/// <summary>
	/// Summary of a combat plan for (mostly debugging) analysis.
	/// </summary>
	///
	[ModifyInNextMajorRelease]
	class CombatPlanReport : IPersistable, IInitializable, ITextAppendable {
		/// <summary>
		/// Sentinel with every component at -1. AppendTo compares FinalFleetStrength against it to
		/// tell whether post-combat data has been recorded.
		/// </summary>
		private static FleetStrength Undefined = new FleetStrength(-1f, -1f, -1f);
		
		private Game Game;
		/// <summary>
		/// The fleet text records are kept as a fallback source of strengths for AppendTo when the
		/// stored initial strengths are both zero.
		/// </summary>
		[PersistableField] FleetTextRecord FleetRecord;
		[PersistableField] FleetTextRecord OpponentFleetRecord;
		[PersistableField] WorldTime AtTime;
		[PersistableField] bool IsAttacker;
		[PersistableField] bool IsVictorious;
		[PersistableField] Character Leader;
		[PersistableField] PersistableList<Character> Allies;
		[PersistableField] FleetStrength InitialFleetStrength;
		[PersistableField] FleetStrength MercenaryFleetStrength;
		[PersistableField] FleetStrength FinalFleetStrength;
		[PersistableField] Character EnemyLeader;
		[PersistableField] PersistableList<Character> EnemyAllies;
		[PersistableField] FleetStrength InitialEnemyFleetStrength;
		[PersistableField] FleetStrength MercenaryEnemyFleetStrength;
		[PersistableField] FleetStrength FinalEnemyFleetStrength;


		public CombatPlanReport(CombatPlanForSide combatPlan) {
			this.Game = combatPlan.Game;

			FleetRecord = new FleetTextRecord(combatPlan.Game, combatPlan.Fleet);
			OpponentFleetRecord = new FleetTextRecord(combatPlan.Game, combatPlan.OpponentFleet);

			AtTime = combatPlan.Game.Galaxy.CurrentTime;

			IsAttacker = combatPlan.IsAttacker;

			Leader = combatPlan.Fleet.FleetLeader;
			Allies = new PersistableList<Character>(combatPlan.Fleet.AllyList);
			EnemyLeader = combatPlan.OpponentFleet.FleetLeader;
			EnemyAllies = new PersistableList<Character>(combatPlan.OpponentFleet.AllyList);

			InitialFleetStrength = combatPlan.Fleet.ProjectedStrength;
			MercenaryFleetStrength = combatPlan.Fleet.MercenaryStrength;

			InitialEnemyFleetStrength = combatPlan.OpponentFleet.ProjectedStrength;
			MercenaryEnemyFleetStrength = combatPlan.OpponentFleet.MercenaryStrength;

			// Only the own side's final strength gets the sentinel; FinalEnemyFleetStrength keeps
			// its default until UpdateAndShowPostCombat runs.
			FinalFleetStrength = Undefined;
		}

		public void Initialize(Game game) {
			this.Game = game;
		}

		/// <summary>
		/// Until this runs, AppendTo renders the pre-combat view for both sides.
		/// </summary>
		public void UpdateAndShowPostCombat(CombatPlanForSide combatPlan, bool isVictorious) {
			FinalFleetStrength = combatPlan.Fleet.ProjectedStrength;
			FinalEnemyFleetStrength = combatPlan.OpponentFleet.ProjectedStrength;
			IsVictorious = isVictorious;
		}

		void ITextAppendable.AppendTo(LazyText text, TextContext context) {
			// When both initial strengths are zero, they are refilled from the text records during
			// rendering, which overwrites persisted fields. Victory is then inferred as final
			// strength exceeding initial; if the initial strength is zero, any positive final
			// strength counts as a win.
			if (InitialFleetStrength == FleetStrength.Zero && InitialEnemyFleetStrength == FleetStrength.Zero) {
				InitialFleetStrength = FleetRecord.Strength;
				MercenaryFleetStrength = FleetRecord.MercenaryStrength;

				InitialEnemyFleetStrength = OpponentFleetRecord.Strength;
				MercenaryEnemyFleetStrength = OpponentFleetRecord.MercenaryStrength;

				IsVictorious = FinalFleetStrength > InitialFleetStrength;
			}

			var combatDom = Game.Domains.Get<CombatDom>();

			text.Append(IsAttacker ? "Attacker: " : "Defender: ", Leader);
			if (Allies.Count > 0) {
				text.Append(Environment.NewLine, "Allied: ").AppendCoordinateStructure(Allies, "and", ",");
			}
			if (MercenaryFleetStrength.Total > 0) {
				text.Append(Environment.NewLine, "Mercenaries: ").AppendNeutral(MercenaryFleetStrength);
			}

			// The estimated probability is multiplied by 100 for display as a percentage, so 0.42
			// appears as "~42%".
			if (FinalFleetStrength == Undefined) {
				text.Append(Environment.NewLine);
				text.Append("Current Strength: ");
				text.AppendNeutral(InitialFleetStrength);
				text.Append(Environment.NewLine);
				text.Append("Naive Victory Chance: ~");
				text.AppendNeutral(CombatPrediction.EstimateProbWinCombat(InitialFleetStrength, InitialEnemyFleetStrength) * 100.0f, 0);
				text.AppendNeutral("%");
				text.Append(Environment.NewLine);
			} else {
				text.Append(Environment.NewLine);
				text.Append("Initial Strength: ");
				text.AppendNeutral(InitialFleetStrength);
				text.Append(Environment.NewLine, "Naive Victory Chance: ~");
				text.AppendNeutral(CombatPrediction.EstimateProbWinCombat(InitialFleetStrength, InitialEnemyFleetStrength) * 100.0f, 0);
				text.AppendNeutral("%");
				text.Append("(" + (IsVictorious ? "Won" : "Lost") + ")");
				text.Append(Environment.NewLine, "Remaining Strength: ");
				text.AppendNeutral(FinalFleetStrength);
				text.Append(Environment.NewLine);
			}

			// The role label is the opposite of the own side's, so an attacker's report labels the
			// enemy "Defender: ".
			text.Append(Environment.NewLine, IsAttacker ? "Defender: " : "Attacker: ", EnemyLeader);
			if (EnemyAllies.Count > 0) {
				text.Append(Environment.NewLine, "Allied: ");
				text.AppendCoordinateStructure(EnemyAllies, "and", ",");
			}
			if (MercenaryEnemyFleetStrength.Total > 0) {
				text.Append(Environment.NewLine, "Mercenaries: ");
				text.AppendNeutral(MercenaryEnemyFleetStrength);
			}

			// The enemy section also keys on the own FinalFleetStrength, so both sections always
			// show the same view. The early return skips the post-combat lines below.
			if (FinalFleetStrength == Undefined) {
				text.Append(Environment.NewLine);
				text.Append("Current Strength: ");
				text.AppendNeutral(InitialEnemyFleetStrength);
				text.Append(Environment.NewLine, "Naive Victory Chance: ~");
				// The arguments are swapped relative to the own-side call, so this estimates the
				// enemy's chance of winning.
				text.AppendNeutral(CombatPrediction.EstimateProbWinCombat(InitialEnemyFleetStrength, InitialFleetStrength) * 100.0f, 0);
				text.AppendNeutral("%");
				text.Append(Environment.NewLine);
				return;
			}

			text.Append(Environment.NewLine);
			text.Append("Initial Strength: ");
			text.AppendNeutral(InitialEnemyFleetStrength);
			text.Append(Environment.NewLine, "Naive Victory Chance: ~");
			text.AppendNeutral(CombatPrediction.EstimateProbWinCombat(InitialEnemyFleetStrength, InitialFleetStrength) * 100.0f, 0);
			text.AppendNeutral("%");
			// IsVictorious describes the own side, so the enemy's outcome is its negation.
			text.Append("(" + (!IsVictorious ? "Won" : "Lost") + ")");
			text.Append(Environment.NewLine, "Remaining Strength: ");
			text.AppendNeutral(FinalEnemyFleetStrength);
		}
	}

}
