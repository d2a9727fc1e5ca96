/*
 * Builds repair assignments for damaged installations along three paths. The AI path walks every
 * system in a house's domain, and the player path looks at one system the player's house belongs
 * to; both add one pooled assignment per installation in disrepair. The assignee-driven player
 * action instead calls ChooseInstallation, which opens a decision listing every non-functional
 * installation in a system. It returns the assignment the player picked and disposes the rest. The
 * tooltip code checks whether any repair in the system is valid and affordable.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Installation = Telmetra.StarDynasties.Engine.Simulation.Installations.Installation;
using StarInstallations = Telmetra.StarDynasties.Engine.Simulation.Installations.StarInstallations;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations {
	/// <summary>
	/// Represents citizens repairing a <see cref="Installation"/> in a <see cref="StarSystem"/>.
	/// </summary>
    internal class RepairInstallationAssignmentFactory : AssignmentOnSystemFactory {
		/// <summary>
		/// Constructor for <see cref="RepairInstallationAssignment"/>.
		/// </summary>
		/// <param name="game"></param>
		public RepairInstallationAssignmentFactory(Game game) : base(game, "Installations.RepairInstallationAssignmentFactory",
			HouseRole.Administration,
			typeof(RepairInstallationAssignment),
			"Installations.RepairInstallationAssignment.Title.StarSystem"
			) {
			IsLocationSensitive = true;
			CanOnlyTargetDomainSystems = true;
			// Not ongoing; the assignment's Duration comes from the installation's cost tier, so a
			// Medium installation gives 150 and a Large one 200.
			IsOngoing = false;
			IconID = "assignment_maintain";
			UpdateImageKey = "repairsinternal";
			TutorialLock = TutorialLock.MaintainColonyAssignment;

            // The domain is read once here and kept for ChooseInstallation, which uses its
            // RepairInstallationFactory.
            InstallationsDom = Game.Domains.Get<InstallationsDom>();
		}

        private InstallationsDom InstallationsDom;

		/// <summary>
		/// Section 2.1, AI
		/// </summary>
		/// <param name="house"></param>
		/// <param name="list"></param>
		public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list) {
			// The pooled list of domain systems is disposed when the using block ends; the
			// assignments added to the caller's list are not.
			using (PooledList<StarSystem> systems = CoreDom.Traversal.GetSystems(house.GetDomain())) {
				for (int i = 0; i < systems.Count; i++) {
					StarInstallations installations = systems[i].Get<StarInstallations>();
					for (int j = 0; j < installations.InstallationList.Count; j++) {
						// Only installations in disrepair are offered; functional ones and ones
						// under repair are skipped, so a system with two broken installations adds
						// two assignments.
						if (installations.InstallationList[j].State == InstallationState.InDisrepair) {
							list.Add(RepairInstallationAssignment.Get(Game, this, house, systems[i], installations.InstallationList[j]));
						}
					}
				}
			}
		}

        /// <summary>
        /// Section 2.1, Player
        /// </summary>
        /// <param name="target"></param>
        /// <param name="list"></param>
        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list) {
            // Any target that is not a star system adds nothing.
            StarSystem targetSystem = target as StarSystem;
            if (targetSystem != null) {
                // The player's house must belong to the domain of the system before any repair is
                // listed.
                if (CoreDom.Traversal.IsMemberOfDomainOf(Game.PlayerHouse, targetSystem)) {
                    StarInstallations installations = targetSystem.Get<StarInstallations>();
                    for (int j = 0; j < installations.InstallationList.Count; j++) {
                        if (installations.InstallationList[j].State == InstallationState.InDisrepair) {
                            list.Add(RepairInstallationAssignment.Get(Game, this, Game.PlayerHouse, targetSystem, installations.InstallationList[j]));
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Section 2.2, Player
		/// </summary>
		/// <param name="target"></param>
		/// <param name="list"></param>
		public override void AppendPlayerActions(Entity target, IList<ICharacterAction> list) {
		}

		/// <summary>
		/// Returns the action presented when the player possesses a character assigned this factory.
		/// </summary>
		/// <param name="assignee"></param>
		/// <returns></returns>
		public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee) {
			// A new action object is built on every call and bound to the given assignee.
			return new RepairInstallationAssigneeAction(Game, this, assignee);
		}

        /// <summary>
        /// Add text describing the purpose of this factory in the current context.
        /// </summary>
        /// <param name="text"></param>
        public override void AppendEffectDescription(LazyText text, TextContext context) {
			// The same effect text is used for the tooltip in AppendInfo.
			text.Append(Parameters.GetString("Installations.RepairInstallationAssignmentFactory.Effect"));
		}

		/// <summary>
		/// Presents a <see cref="Decision"/> to the player for which installation he or she wishes to repair.
		/// </summary>
		/// <param name="targetSystem"></param>
		/// <returns></returns>
		public RepairInstallationAssignment ChooseInstallation(StarSystem targetSystem) {
			// Stays null if the player cancels or no valid choice exists, and that null is what
			// the method returns.
			RepairInstallationAssignment selectedAssignment = null;
			HouseAssignment houseAssignment = Game.PlayerHouse.Get<HouseAssignment>();
			IList<Installation> installations = targetSystem.Get<StarInstallations>().InstallationList;
			// Every assignment created below is tracked here so the unchosen ones can be disposed
			// after the decision closes; disposing the list itself does not dispose them.
			using (PooledList<RepairInstallationAssignment> assignments = PooledList<RepairInstallationAssignment>.Get(installations.Count)) {
				EventUpdate update = Game.Events.OpenUpdate("Installations.Repair.SelectInstallationDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				update.SetLocation(targetSystem);
				Decision decision = new Decision(Game.PlayerCharacter, null, null);
				// The cancel choice is added first and clears any selection.
				decision.AddChoice(new DecisionChoice(Game, "Installations.Repair.SelectInstallationChoice.Cancel", delegate() { selectedAssignment = null; }));
				for (int i = 0; i < installations.Count; i++) {
					Installation installation = installations[i];
					// This check is wider than the append methods: installations under repair are
					// also listed, and IsValid then returns InvalidShow naming the house already
					// repairing them, so they show as disabled choices.
					if (installation.State != InstallationState.Functional) {
						// The factory passed in is the domain's RepairInstallationFactory, not
						// necessarily this instance.
						RepairInstallationAssignment assignment = RepairInstallationAssignment.Get(Game, InstallationsDom.RepairInstallationFactory, Game.PlayerHouse, targetSystem, installation);
						assignments.Add(assignment);
						LazyText invalidReason = LazyText.Get();
						VisibleValidity validity = assignment.IsValid(invalidReason);
						if (validity == VisibleValidity.Valid) {
							// Choosing this entry calls Refund on the installation's repair cost
							// for the player character and records the assignment as the
							// selection.
							decision.AddChoice(new DecisionChoice(Game, "Installations.Repair.SelectInstallationChoice", delegate() {
								installation.RepairMoneyCost.Refund(Game.PlayerCharacter);
								selectedAssignment = assignment;
							}, new DecisionChoice.Config { ParameterDictionary = new Dictionary<string, object>() { { "Installation", installation }, { "Effects", installation.EffectsDescriptionShortWithoutNewlines } }, Cost = installation.RepairMoneyCost }));
							// The reason text is disposed only for valid choices.
							invalidReason.Dispose();
						} else if (validity == VisibleValidity.InvalidShow) {
							// Invalid but visible repairs are shown as disabled, and the disabled
							// choice keeps a reference to the reason text; repairs whose validity
							// is neither Valid nor InvalidShow get no choice at all.
							decision.AddChoice(new DecisionChoice(Game, "Installations.Repair.SelectInstallationChoice.Invalid", null, new DecisionChoice.Config { IsDisabled = true, ParameterDictionary = new Dictionary<string, object>() { { "Installation", installation }, { "InvalidReason", invalidReason } }, Cost = installation.RepairMoneyCost }));
						}
					}
				}
				// The cleanup loop below reads selectedAssignment, so it depends on the choice
				// delegates having run by the time this call returns.
				Game.Events.CloseAsDecision(update, decision, false);
				for (int i = 0; i < assignments.Count; i++) {
					// Every pooled assignment except the selected one is disposed; ownership of
					// the selected one passes to the caller.
					if (assignments[i] != selectedAssignment)
						assignments[i].Dispose();
				}
			}
			return selectedAssignment;
		}

		#region AssigneePlayerAction

		/// <summary>
		/// If a <see cref="Character"/> is assigned this factory and he or she <see cref="Character.IsInCharge(Game)"/>, then the factory will present this action when a player possesses a character.
		/// </summary>
		private class RepairInstallationAssigneeAction : AssigneePlayerActionOnSystem<RepairInstallationAssignmentFactory> {
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="game"></param>
			/// <param name="factory">Instance of <see cref="RepairInstallationAssignmentFactory"/>.</param>
			/// <param name="assignee"></param>
			public RepairInstallationAssigneeAction(Game game, RepairInstallationAssignmentFactory factory, Character assignee) : base(game, factory, assignee) { }

			/// <summary>
			/// Postpone making the actual assignment until the player selects the <see cref="StarSystem"/> that will be targeted.
			/// </summary>
			protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem) {
				// Building the assignment waits until the system is known and returns whatever the
				// player picks, which may be null on cancel.
				return Factory.ChooseInstallation(targetSystem);
			}

			/// <summary>
			/// Append addditional info to the tooltip.
			/// </summary>
			/// <param name="targetSystem"></param>
			/// <param name="text"></param>
			protected override void AppendInfo(StarSystem targetSystem, LazyText text) {
				text.Append(Parameters.GetString("Installations.RepairInstallationAssignmentFactory.Effect"));
				text.Append(Environment.NewLine);
				text.Append(targetSystem);

                // Set once any repair in the system is both valid and affordable for the player
                // character.
                bool withinRange = false;
                InstallationsDom installationsDom = Game.Domains.Get<InstallationsDom>();
                IList<Installation> installations = targetSystem.Get<StarInstallations>().InstallationList;

                for (int i = 0; i < installations.Count; i++)
                {
                    Installation installation = installations[i];
                    // As in ChooseInstallation, every non-functional installation is checked, and
                    // IsValid rejects the ones under repair.
                    if (installation.State != InstallationState.Functional)
                    {
                        var assignment = RepairInstallationAssignment.Get(Game, installationsDom.RepairInstallationFactory, Game.PlayerHouse, targetSystem, installation);
                        VisibleValidity validity = assignment.IsValid(null);
                        if (validity == VisibleValidity.Valid)
                        {
                            // GetCost adds the installation's repair money cost to the base
                            // assignment cost, so a repair passes only if the player can pay both.
                            if (assignment.GetCost().CanPay(Game.PlayerCharacter))
                            {
                                withinRange = true;
                                // One affordable repair is enough, so the scan stops at the first
                                // match.
                                break;
                            }
                        }
                        
                    }
                }

                if (!withinRange)
                {
                    text.Append(Environment.NewLine);
                    // Added only when no installation passed both checks, including when the
                    // system has no damaged installations at all.
                    text.Append("<nv>", Parameters.GetString("Installations.RepairInstallationAssignment.InvalidSystem"), "</nv>");
                }
			}
		}
		#endregion
	}
}
