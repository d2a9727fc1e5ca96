/*
 * Picks which member of a house commands its fleet in a battle at a star system, and marks that
 * character so they are not sent to another fleet far away. Assign gathers eligible characters
 * through AppendAvailablePersonnel and CanBeAssignedToFleetAt, then sorts them. A player-run house
 * gets a decision with one choice per candidate; an AI house has a candidate picked by rule. Every
 * path ends in AssignCharacter, which sets the commander, makes the commander and a counterpart
 * aware of each other, reports an event and adds an AssignedToFleetFlag. That flag lasts until one
 * turn per character has passed, and it limits the character to the flagged system and its
 * neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic {
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class AssignPersonnel {
		/// <summary>
		/// Each assigned character gets an AssignedToFleetFlag stored under this name, and
		/// CanBeAssignedToFleetAt reads it back under the same name.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(AssignPersonnel));
		public const string AssignedToFleetFlagName = "Combat.AssignedToFleet";

		private readonly Game Game;
		private readonly RolesDom RolesDom;
		private readonly MilitaryDom MilitaryDom;
		private readonly VisibilityDom VisibilityDom;

		public AssignPersonnel(Game game) {
			Game = game;
			RolesDom = Game.Domains.Get<RolesDom>();
			MilitaryDom = Game.Domains.Get<MilitaryDom>();
			VisibilityDom = Game.Domains.Get<VisibilityDom>();
		}

		public bool CanAssignAnyPersonnel(StarSystem starSystem, House house) {
			// Passing findAll as false stops the search at the first eligible character, which is
			// enough for a yes/no answer. The pooled list is released when the using block ends.
			using(PooledList<Character> availablePersonnel = GetAvailablePersonnel(house, starSystem, false)) {
				return availablePersonnel.Count > 0;
			}
		}

		/// <summary>
		/// Requires at least one eligible character, so callers can check CanAssignAnyPersonnel
		/// first. isFleetCommander is true when this house leads the fleet. That choice decides
		/// which text and tactics the player sees and whose fleet master the commander is made
		/// aware of.
		/// </summary>
		public void Assign(StarSystem starSystem, FleetHouseData houseData, House fleetLeadingHouse, House opponentLeadingHouse, bool isOnAttackingSide, bool isSurprise) {
			using(PooledList<Character> personnelList = GetAvailablePersonnel(houseData.House, starSystem, true)) {
				Error.Assert(personnelList.Count != 0);
				// Orders the candidates from the highest to the lowest strength bonus from
				// command, so the player's choices are listed best first.
				Sorting.QuickSort(personnelList, (p1, p2) => {
					float left = MilitaryDom.GetStrengthBonusFromCommand(p1);
					float right = MilitaryDom.GetStrengthBonusFromCommand(p2);
					if(left > right) return -1;
					if(right > left) return 1;
					return 0;
				});
				Log.Debug("Starting chain (AvailablePersonnelList.Count = " + personnelList.Count + ")");
				bool isFleetCommander = fleetLeadingHouse == houseData.House;
				Character houseHead = houseData.House.GetCurrentHead();
				Character opponentFleetMaster = opponentLeadingHouse.GetCurrentHead();
				if(houseHead.IsPlayerCharacter()) {
					EventUpdate update = Game.Events.OpenUpdate("Combat.Assign.CommanderDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
					update.SetLocation(starSystem, "StarSystem");
					update.SetParameter("House", houseData.House);
					if(isFleetCommander) {
						update.ClearDescription();
						update.AddDescription("FleetLeader");
						Character otherCommander = RolesDom.GetCouncilMember(fleetLeadingHouse, HouseRole.Military);
						if(otherCommander != null) {
							update.AddDescription("MilitaryHead");
							update.SetParameter("MilitaryHead", otherCommander);
							update.SetParameter("HeadTactics", otherCommander.Get<CharacterCombat>().GetKnownTactics());
						}
					}
					else {
						update.ClearDescription();
						update.AddDescription("HouseFleetLeader");
					}
					// Each choice shows the candidate's strength and recovery as whole
					// percentages. For example, a bonus of 0.125 becomes Math.Round(12.5) and is
					// shown as 12. The house head's choice is never filtered. Choices for
					// non-player candidates stay disabled until the ChooseCommander tutorial lock
					// is unlocked.
					Decision decision = new Decision(houseHead);
					List<Character> choicePersonnelList = new List<Character>(personnelList);
					for(int index = 0; index < personnelList.Count; ++index) {
						Character candidate = personnelList[index];
						List<Tactic> candidateKnownTactics = new List<Tactic>();
						candidate.Get<CharacterCombat>().AppendKnownTactics(candidateKnownTactics);
						string titleKey;
						if(isFleetCommander)
							titleKey = candidateKnownTactics.Count == 0 ? "Combat.Assign.Commander.Leader.Choice.Title" : "Combat.Assign.Commander.Leader.Tactics.Choice.Title";
						else
							titleKey = "Combat.Assign.Commander.Choice.Title";
						// The lambda captures a plain copy of personnelList, since the pooled list is
						// disposed when the using block ends. AssignCharacter removes the chosen
						// candidate from that copy when the choice runs.
						decision.AddChoice(new DecisionChoice(Game, "Combat.Assign.Commander.Choice", () => AssignCharacter(starSystem, houseData, candidate, isFleetCommander, fleetLeadingHouse.GetCurrentHead(), opponentFleetMaster, choicePersonnelList, isSurprise), new DecisionChoice.Config {
							TitleKey = titleKey,
							ParameterDictionary = new Dictionary<string, object> {
								{
									"Character",
									candidate
								},
								{
									"HouseStrength",
									(int)Math.Round(MilitaryDom.GetStrengthBonusFromCommand(candidate) * 100f)
								},
								{
									"Recovery",
									(int)Math.Round(candidate.Get<CharacterMilitary>().GetRecoveryFractionFromCommand() * 100f)
								},
								{
									"Tactics",
									candidateKnownTactics
								}
							},
							DoNotFilter = candidate == houseHead,
							RelatedCharacter = candidate,
							IsDisabled = !candidate.IsPlayerCharacter() && !Game.TutorialStateManager.IsUnlocked(TutorialLock.ChooseCommander)
						}));
					}
					Game.Events.CloseAsDecision(update, decision);
				}
				else if(personnelList.Count == 1) {
					AssignCharacter(starSystem, houseData, personnelList[0], isFleetCommander, fleetLeadingHouse.GetCurrentHead(), opponentFleetMaster, personnelList, isSurprise);
				}
				else {
					// The AI ranks by military skill rather than by command bonus. The skills are
					// collected in the same order as personnelList and used as sort keys for it,
					// and the list is then reversed so that index 0 is treated as the top pick.
					using(PooledList<float> list = PooledList<float>.Get(personnelList.Count)) {
						for(int index = 0; index < personnelList.Count; ++index)
							list.Add(personnelList[index].Get<Telmetra.StarDynasties.Engine.Roles.CharacterRoles>().GetSkillLevel(HouseRole.Military));
						Sorting.QuickSort(list, personnelList);
						MemoryHelper.ReverseList(personnelList);
					}
					Character character;
					// The top pick is taken when the battle is at the house's home system. It is
					// also taken when the house leads the fleet, leads, is not an archon and
					// attacks, or when it leads the fleet and defends its own faction's system
					// against another faction.
					if(houseData.House.HomeSystem == starSystem || houseData.House == fleetLeadingHouse && houseData.House.IsLeading() && !houseData.House.IsArchon() && isOnAttackingSide || houseData.House == fleetLeadingHouse && houseData.House.IsLeading() && starSystem.Faction == houseData.House.GetFaction() && opponentLeadingHouse.GetFaction() != starSystem.Faction)
						character = personnelList[0];
					else
						character = houseData.House == fleetLeadingHouse && (!houseData.House.IsLeading() || houseData.House.IsArchon() && isOnAttackingSide || houseData.House.IsArchon() && starSystem.GetLeague() == houseData.House.GetLeague() && opponentLeadingHouse.GetLeague() != starSystem.GetLeague()) ? personnelList[Game.Random.Next(2)] : personnelList[1];
					AssignCharacter(starSystem, houseData, character, isFleetCommander, fleetLeadingHouse.GetCurrentHead(), opponentFleetMaster, personnelList, isSurprise);
				}
			}
		}

		public void Assign(CombatPlanForSide plan, FleetHouseData houseData) {
			Assign(plan.Fleet.Location, houseData, plan.Fleet.FleetLeadingHouse, plan.OpponentFleet.FleetLeadingHouse, plan.IsAttacker, plan.IsAttacker && plan.HasSurprise);
		}

		public void AddAssignedToFleetFlag(StarSystem starSystem, Character character) {
			character.Get<EntityFlags>().AddFlag(AssignedToFleetFlagName, AssignedToFleetFlag.Get(Game, starSystem));
		}

		/// <summary>
		/// Reports the attacking side's commander once the surprise is over. Player-led attacking
		/// fleets are skipped here.
		/// </summary>
		public void AssignCharacterPostSurpriseUpdate(CombatPlan plan) {
			if(plan.AttackingFleet.FleetLeader.IsPlayerCharacter())
				return;
			Character commander = plan.AttackingFleet.GetCommander(plan.AttackingFleet.FleetLeadingHouse);
			StarSystem location = plan.CombatContext.StarSystem;
			Character fleetLeader = plan.AttackingFleet.FleetLeader;
			EventUpdate eventUpdate;
			if(commander.IsCurrent())
				eventUpdate = Game.Events.OpenUpdate("Combat.Assign.AssignedCommanderUpdate.Head", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			else
				eventUpdate = Game.Events.OpenUpdate("Combat.Assign.AssignedCommanderUpdate.Member", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			eventUpdate.SetLocation(location, "StarSystem");
			eventUpdate.AddRelatedCharacter(commander, MinimumImportance.Highest, "Character");
			eventUpdate.AddRelatedCharacter(fleetLeader, MinimumImportance.PlayerOnly);
			eventUpdate.SetParameter("House", plan.AttackingFleet.FleetLeadingHouse);
			Game.Events.CloseUpdate(eventUpdate);
		}

		private void AssignCharacter(StarSystem starSystem, FleetHouseData houseData, Character character, bool isFleetCommander, Character fleetMaster, Character opponentFleetMaster, IList<Character> personnelList, bool isSurprise) {
			// When a decision runs, the character is removed from the copy captured by the
			// choices. In the AI path it is removed from the pooled list itself.
			personnelList.Remove(character);
			Character houseHead = houseData.House.GetCurrentHead();
			// A fleet commander is introduced to the opposing fleet master. A supporting house's
			// commander is introduced to its own fleet master instead.
			if(isFleetCommander)
				VisibilityDom.EnsureMutualAwareness(character, opponentFleetMaster);
			else
				VisibilityDom.EnsureMutualAwareness(character, fleetMaster);
			houseData.Commander = character;
			EventUpdate eventUpdate;
			if(character.IsCurrent())
				eventUpdate = Game.Events.OpenUpdate("Combat.Assign.AssignedCommanderUpdate.Head", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			else
				eventUpdate = Game.Events.OpenUpdate("Combat.Assign.AssignedCommanderUpdate.Member", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			// Surprise assignments produce a hidden event, so the other side is not told.
			eventUpdate.IsHidden = isSurprise;
			eventUpdate.SetLocation(starSystem, "StarSystem");
			eventUpdate.ImportanceAlgorithm = UpdateImportanceAlgo.Maximum;
			eventUpdate.AddRelatedCharacter(character, MinimumImportance.Highest, "Character");
			eventUpdate.AddRelatedCharacter(houseHead, MinimumImportance.PlayerOnly);
			eventUpdate.SetParameter("House", houseData.House);
			// The flag is added before the event is closed, so a new call to
			// CanBeAssignedToFleetAt already sees the character as assigned here.
			AddAssignedToFleetFlag(starSystem, character);
			Game.Events.CloseUpdate(eventUpdate);
		}

		/// <summary>
		/// The house head is checked first and the other living members follow, each added at most
		/// once. A new pooled list of capacity 32 is made when none is passed, and the caller must
		/// dispose it.
		/// </summary>
		private IList<Character> AppendAvailablePersonnel(House house, StarSystem starSystem, bool findAll, IList<Character> personnelList = null) {
			if(personnelList == null)
				personnelList = PooledList<Character>.Get(32);
			StarProximity starProximity = starSystem.Get<StarProximity>();
			Character houseHead = house.GetCurrentHead();
			if(houseHead != null && CanBeAssignedToFleetAt(houseHead, starSystem, starProximity)) {
				personnelList.Add(houseHead);
				if(!findAll)
					return personnelList;
			}
			IList<Character> memberList = house.LivingMemberList;
			for(int index = 0; index < memberList.Count; ++index) {
				Character character = memberList[index];
				if(character != houseHead && CanBeAssignedToFleetAt(character, starSystem, starProximity)) {
					personnelList.Add(character);
					if(!findAll)
						return personnelList;
				}
			}
			return personnelList;
		}

		private PooledList<Character> GetAvailablePersonnel(House house, StarSystem starSystem, bool findAll) {
			// The `as` cast works here because this call passes no list, so the result is always
			// the PooledList made by AppendAvailablePersonnel.
			return AppendAvailablePersonnel(house, starSystem, findAll) as PooledList<Character>;
		}

		private bool CanBeAssignedToFleetAt(Character character, StarSystem starSystem, StarProximity starProximity) {
			if(character == null)
				throw new ArgumentNullException("character");
			if(starSystem == null)
				throw new ArgumentNullException("starSystem");
			if(starProximity == null)
				throw new ArgumentNullException("starProximity");
			// Dead characters, children and those under arrest are never eligible. So is any
			// character lacking the arrest or flags component.
			if(!character.IsAlive() || !character.IsAdult())
				return false;
			CharacterArrest arrest = character.Get<CharacterArrest>();
			if(arrest == null || arrest.IsUnderArrest)
				return false;
			EntityFlags flags = character.Get<EntityFlags>();
			if(flags == null)
				return false;
			AssignedToFleetFlag flag = flags.GetFlag(AssignedToFleetFlagName) as AssignedToFleetFlag;
			if(flag == null)
				return true;
			// Asking about a character also clears a flag that has expired, and the character
			// becomes free again.
			if(flag.IsFinished) {
				flags.RemoveFlag(AssignedToFleetFlagName, true);
				return true;
			}
			// A character who is still flagged may only serve again at the flagged system or one
			// of its nearby systems. For example, one flagged at system A can join a battle next
			// to A but not one two regions away.
			return starSystem == flag.StarSystem || starProximity.NearbySystemList.Contains(flag.StarSystem);
		}

		public class AssignedToFleetFlag : EntityFlagBase, IInitializable, IPersistable {
			private static readonly EntityFlagBase.Config AssignedConfig = new EntityFlagBase.Config("Combat.AssignedToFleet", null, null, "Combat.AssignedToFleetFlag.Tooltip", "Assigned to Fleet", new SimpleImageRef("stateabroad", ColorLibrary.Red2), 2000, true, true);

			/// <summary>
			/// Flags come from an object pool of 128, so every field must be set again here.
			/// OnRelease clears the references when the flag goes back to the pool.
			/// </summary>
			public static AssignedToFleetFlag Get(Game game, StarSystem starSystem) {
				AssignedToFleetFlag obj = DisposablePooledObject.Get(() => new AssignedToFleetFlag(), 128);
				obj.InitializeEntityFlagBase(game, null);
				obj.StarSystem = starSystem;
				obj.AssignedTick = game.Galaxy.CurrentTime.Tick;
				obj.AssignedInTurnOfCharacter = game.CurrentCharacterInTurn;
				return obj;
			}

			[PersistableProperty]
			public new StarSystem StarSystem { get; private set; }

			[PersistableProperty]
			public int AssignedTick { get; private set; }

			[PersistableProperty]
			public Character AssignedInTurnOfCharacter { get; private set; }

			protected override EntityFlagBase.Config FlagConfig {
				get {
					return AssignedConfig;
				}
			}

			/// <summary>
			/// Expires once at least one turn per character has passed since AssignedTick, counted
			/// from the character whose turn it was at assignment.
			/// </summary>
			public override bool IsFinished {
				get {
					return Game.GetNumTurnsPerCharacterSince(AssignedTick, AssignedInTurnOfCharacter) >= 1;
				}
			}

			private AssignedToFleetFlag() {
			}

			protected override void OnRelease() {
				base.OnRelease();
				StarSystem = null;
				AssignedInTurnOfCharacter = null;
			}

			/// <summary>
			/// Gives the tooltip text the flagged system plus every nearby system that is populated
			/// and visible, with the flagged system listed last.
			/// </summary>
			protected override void Populate(Dictionary<string, object> textDictionary) {
				base.Populate(textDictionary);
				textDictionary["StarSystem"] = StarSystem;
				VisibilityDom visibilityDom = Game.Domains.Get<VisibilityDom>();
				List<StarSystem> nearby = new List<StarSystem>();
				StarProximity starProximity = StarSystem.Get<StarProximity>();
				for(int index = 0; index < starProximity.NearbySystemList.Count; ++index) {
					if(starProximity.NearbySystemList[index].IsPopulated() && visibilityDom.IsVisible(starProximity.NearbySystemList[index]))
						nearby.Add(starProximity.NearbySystemList[index]);
				}
				nearby.Add(StarSystem);
				textDictionary["NearbySystems"] = nearby;
			}
		}
	}
}
