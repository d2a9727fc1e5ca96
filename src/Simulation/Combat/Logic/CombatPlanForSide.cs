/*
 * Gives one side's view of a CombatPlan. Each property returns the attacker's or the defender's
 * field, fleet, text key or moral act according to IsAttacker. It also serves as its fleet's
 * external validator, which rejects houses that ignored the call to arms or already belong to the
 * opposing fleet. CanBeAsked and GetAddableHouses use the side's asked list to limit which houses
 * can be asked again for support.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Fleet = Telmetra.StarDynasties.Engine.Simulation.Military.Fleet;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic {
	class CombatPlanForSide : IValidator<House> {
		public readonly CombatPlan CombatPlan;
		public readonly bool IsAttacker;

		/// <summary>
		/// Starts true only for the attacker and can only be cleared, through LostSurprise.
		/// </summary>
		public bool HasSurprise { get; private set; }

		public CombatPlanForSide(CombatPlan combatPlan, bool isAttacker) {
			CombatPlan = combatPlan;
			IsAttacker = isAttacker;
			HasSurprise = isAttacker;
			// Registers this side as the validator for its own fleet, so the fleet checks houses
			// through IValidator.IsValid.
			Fleet.SetExternalValidator(this);
		}

		public Game Game {
			get {
				return CombatPlan.Game;
			}
		}

		public CombatContext CombatContext {
			get {
				return CombatPlan.CombatContext;
			}
		}

		public House House {
			get {
				if(!IsAttacker)
					return CombatPlan.CombatContext.DefendingHouse;
				return CombatPlan.CombatContext.AttackingHouse;
			}
		}

		public Fleet Fleet {
			get {
				if(!IsAttacker)
					return CombatPlan.DefendingFleet;
				return CombatPlan.AttackingFleet;
			}
		}

		public Fleet OpponentFleet {
			get {
				if(!IsAttacker)
					return CombatPlan.AttackingFleet;
				return CombatPlan.DefendingFleet;
			}
		}

		public CombatPlanForSide OpponentPlan {
			get {
				if(!IsAttacker)
					return CombatPlan.AttackingPlan;
				return CombatPlan.DefendingPlan;
			}
		}

		public bool AlreadyIssuedCallToArms {
			get {
				if(!IsAttacker)
					return CombatPlan.DefenderIssuedCallToArms;
				return CombatPlan.AttackerIssuedCallToArms;
			}
			// Writes the flag into the shared CombatPlan, so the opposite side's view reads the
			// same stored values.
			set {
				if(IsAttacker)
					CombatPlan.AttackerIssuedCallToArms = value;
				else
					CombatPlan.DefenderIssuedCallToArms = value;
			}
		}

		public HashSet<House> IgnoredCallToArmsHouses {
			get {
				return CombatPlan.IgnoredCallToArmsHouses;
			}
		}

		public List<House> AlreadyAskedList {
			get {
				if(!IsAttacker)
					return CombatPlan.DefenderAlreadyAskedList;
				return CombatPlan.AttackerAlreadyAskedList;
			}
		}

		public string AskForSupportTextKey {
			get {
				if(!IsAttacker)
					return CombatPlan.CombatContext.AskForDefenseSupportTextKey;
				return CombatPlan.CombatContext.AskForAttackSupportTextKey;
			}
		}

		public string SupportAcceptedUpdateName {
			get {
				if(!IsAttacker)
					return CombatPlan.CombatContext.DefenseSupportAcceptedUpdateName;
				return CombatPlan.CombatContext.AttackSupportAcceptedUpdateName;
			}
		}

		public string SupportRefusedUpdateName {
			get {
				if(!IsAttacker)
					return CombatPlan.CombatContext.DefenseSupportRefusedUpdateName;
				return CombatPlan.CombatContext.AttackSupportRefusedUpdateName;
			}
		}

		public IMoralActFactory AssistNice {
			get {
				if(!IsAttacker)
					return CombatPlan.CombatContext.AssistInDefenseNice;
				return CombatPlan.CombatContext.AssistInAttackNice;
			}
		}

		public IMoralActFactory AssistNasty {
			get {
				if(!IsAttacker)
					return CombatPlan.CombatContext.AssistInDefenseNasty;
				return CombatPlan.CombatContext.AssistInAttackNasty;
			}
		}

		/// <summary>
		/// invalidReason may be null. When it is, the reason is simply not recorded.
		/// </summary>
		bool IValidator<House>.IsValid(House house, LazyText invalidReason) {
			if(IgnoredCallToArmsHouses.Contains(house)) {
				if(invalidReason != null)
					invalidReason.Append(house, " has ignored the call to arms");
				return false;
			}
			if(OpponentFleet.IsMember(house)) {
				if(invalidReason != null)
					invalidReason.Append(house, " is already a member of the opposing fleet");
				return false;
			}
			return true;
		}

		public bool CanBeAsked(House house, LazyText invalidReason = null) {
			// A house already asked may still be asked again when it is a direct master member of
			// this fleet and has not ignored the call to arms.
			if(!AlreadyAskedList.Contains(house) || Fleet.IsDirectMasterMember(house) && !IgnoredCallToArmsHouses.Contains(house))
				return true;
			if(invalidReason != null)
				invalidReason.Append(house, " has already been asked");
			return false;
		}

		public PooledList<House> GetAddableHouses() {
			PooledList<House> addableHouses = Fleet.GetAddableHouses();
			// Walks backwards so that RemoveAt does not shift entries that have not been checked
			// yet. The caller owns the returned pooled list.
			for(int index = addableHouses.Count - 1; index >= 0; --index) {
				if(!CanBeAsked(addableHouses[index]))
					addableHouses.RemoveAt(index);
			}
			return addableHouses;
		}

		public void LostSurprise() {
			HasSurprise = false;
		}
	}
}
