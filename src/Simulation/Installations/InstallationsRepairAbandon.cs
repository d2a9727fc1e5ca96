/*
 * Moves installations between the Functional, InDisrepair and UnderRepair states and records
 * emotion reactions from the system's ruler and, for ranged installations, its leader and archon.
 * A repair assignment is started (InDisrepair to UnderRepair), stopped (back to InDisrepair) or
 * completed (full repair), and stop and complete are accepted only for the assignment the
 * installation currently holds. Repair and Abandon open and close their own event update and
 * delegate to the WithEmotion variants, which callers with an update already open can use
 * directly. The AtRandom variants change up to count installations chosen by StarInstallations and
 * scale the emotions to how many changed.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
    internal class InstallationsRepairAbandon
    {
        private readonly Game Game;

        private readonly EmotionDom EmotionDom;

        public InstallationsRepairAbandon(Game game)
        {
            this.Game = game;
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
        }

        /// <summary>
        /// Requires InDisrepair, so an installation that an assignment already holds cannot be
        /// started again.
        /// </summary>
        public bool CanStartRepairAssignment(RepairInstallationAssignment ment)
        {
            return ment.Installation != null && ment.Installation.State == InstallationState.InDisrepair;
        }

        /// <summary>
        /// Does nothing when the check fails. Passing ment links it to the installation, and the
        /// stop and complete checks compare against that link.
        /// </summary>
        public void StartRepairAssignment(RepairInstallationAssignment ment)
        {
            if (this.CanStartRepairAssignment(ment))
            {
                ment.Installation.SetStateUnderRepair(ment);
            }
        }

        /// <summary>
        /// True only while the installation is UnderRepair by this very assignment. A stale
        /// assignment whose installation was repaired, abandoned or taken over is refused.
        /// </summary>
        public bool CanStopRepairAssignment(RepairInstallationAssignment ment)
        {
            return ment.Installation != null && ment.Installation.State == InstallationState.UnderRepair && ment.Installation.CurrentRepairInstallation == ment;
        }

        public void StopRepairAssignment(RepairInstallationAssignment ment)
        {
            if (this.CanStopRepairAssignment(ment))
            {
                // Returns the installation to disrepair, passing false for the flag that
                // AbandonWithEmotion passes as showEventChangeRecord.
                ment.Installation.SetStateInDisrepair(false);
            }
        }

        /// <summary>
        /// Same condition as CanStopRepairAssignment.
        /// </summary>
        public bool CanCompleteRepairAssignment(RepairInstallationAssignment ment)
        {
            return ment.Installation != null && ment.Installation.State == InstallationState.UnderRepair && ment.Installation.CurrentRepairInstallation == ment;
        }

        public void CompleteRepairAssignment(RepairInstallationAssignment ment)
        {
            if (this.CanCompleteRepairAssignment(ment))
            {
                // The head of the assigning house is treated as the responsible character, and the
                // assignee is only listed as related.
                Character currentHead = ment.House.GetCurrentHead();
                Character assignee = ment.Assignee;
                this.Repair(ment.Installation, currentHead, assignee);
            }
        }

        /// <summary>
        /// Any non-functional state qualifies, including UnderRepair, so Repair can finish an
        /// installation that an assignment still holds.
        /// </summary>
        public bool CanRepair(Installation installation)
        {
            return installation.State != InstallationState.Functional;
        }

        public void Repair(Installation installation, Character blamedCharacter = null, Character additionalRelatedCharacter = null)
        {
            if (this.CanRepair(installation))
            {
                Character currentRuler = installation.StarSystem.GetCurrentRuler();
                Character currentLeader = installation.StarSystem.GetCurrentLeader();
                Character currentArchon = installation.StarSystem.GetCurrentArchon();
                // The ruler is related at Highest importance; the blamed and additional characters
                // are related at PlayerOnly.
                EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Installations.Repair.RepairedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                eventUpdate.SetLocation(installation.StarSystem, "StarSystem");
                eventUpdate.SetParameter("Installation", installation);
                eventUpdate.SetParameter("Effects", installation.EffectsDescriptionLong);
                eventUpdate.AddRelatedCharacter(blamedCharacter, MinimumImportance.PlayerOnly, null);
                eventUpdate.AddRelatedCharacter(additionalRelatedCharacter, MinimumImportance.PlayerOnly, null);
                eventUpdate.AddRelatedCharacter(currentRuler, MinimumImportance.Highest, null);
                // The leader and archon are shown the update only for ranged installations,
                // matching who receives emotions.
                if (installation.IsRanged)
                {
                    eventUpdate.AddShownAdditionalToCharacter(currentLeader, true);
                    eventUpdate.AddShownAdditionalToCharacter(currentArchon, true);
                }

                // Passes false for both showEventChangeRecord and cascadeToStopAssignment, where
                // RepairWithEmotion defaults to true.
                this.RepairWithEmotion(eventUpdate, installation, blamedCharacter, false, false);
                this.Game.Events.CloseUpdate(eventUpdate);
            }
        }

        /// <summary>
        /// Expects an update that is already open. It sets the star-system emotion parameter and
        /// adds the emotions before marking the installation Functional.
        /// </summary>
        public void RepairWithEmotion(EventUpdate update, Installation installation, Character blamedCharacter = null, bool showEventChangeRecord = true, bool cascadeToStopAssignment = true)
        {
            if (this.CanRepair(installation))
            {
                Character currentRuler = installation.StarSystem.GetCurrentRuler();
                Character currentLeader = installation.StarSystem.GetCurrentLeader();
                Character currentArchon = installation.StarSystem.GetCurrentArchon();
                update.SetParameter("Emotion_StarSystem", installation.StarSystem);
                this.AddRepairEmotions(update, installation, blamedCharacter, currentRuler, currentLeader, currentArchon);
                installation.SetStateFunctional(showEventChangeRecord, cascadeToStopAssignment);
            }
        }

        /// <summary>
        /// Repairs up to count installations. A count of zero or less, or no first candidate,
        /// returns before the update is touched.
        /// </summary>
        public void RepairAtRandomWithEmotion(EventUpdate update, StarSystem starSystem, int count, Character blamedCharacter = null)
        {
            StarInstallations starInstallations = starSystem.Get<StarInstallations>();
            if (starInstallations == null)
            {
                return;
            }

            Installation installation = null;
            int repairedCount = 0;
            int rangedRepairedCount = 0;
            for (int i = 0; i < count; i++)
            {
                Installation nextRandomRepairCandidate = starInstallations.GetNextRandomRepairCandidate(false);
                if (nextRandomRepairCandidate == null)
                {
                    break;
                }

                // Each repair is applied at once, with true for both showEventChangeRecord and
                // cascadeToStopAssignment.
                nextRandomRepairCandidate.SetStateFunctional(true, true);
                installation = nextRandomRepairCandidate;
                repairedCount++;
                if (nextRandomRepairCandidate.IsRanged)
                {
                    rangedRepairedCount++;
                }
            }

            if (repairedCount <= 0)
            {
                return;
            }

            Character currentRuler = starSystem.GetCurrentRuler();
            Character currentLeader = starSystem.GetCurrentLeader();
            Character currentArchon = starSystem.GetCurrentArchon();
            update.SetParameter("Emotion_StarSystem", starSystem);
            // A single repair falls back to the per-installation emotions for the one installation
            // repaired.
            if (repairedCount == 1)
            {
                this.AddRepairEmotions(update, installation, blamedCharacter, currentRuler, currentLeader, currentArchon);
                return;
            }

            // For several repairs the ruler gets the Multiple emotion at weight 2. The leader and
            // archon get it only if a ranged installation was among them: at 2 when two or more
            // were ranged, else at 1. For example, 3 repaired with 1 ranged gives ruler 2, leader
            // 1 and archon 1.
            if (currentRuler != null)
            {
                this.EmotionDom.AddEventEmotion(update, "Installations.Repair.Multiple.RepairedEmotion", currentRuler, ResponsibleParty.Solely(blamedCharacter, 1f), 2f);
            }

            if (rangedRepairedCount > 0)
            {
                // The distinctness checks keep a character holding two roles from receiving the
                // emotion twice.
                if (currentLeader != null && currentLeader != currentRuler)
                {
                    this.EmotionDom.AddEventEmotion(update, "Installations.Repair.Multiple.RepairedEmotion", currentLeader, ResponsibleParty.Solely(blamedCharacter, 1f), (rangedRepairedCount != 1) ? 2f : 1f);
                }

                if (currentArchon != null && currentArchon != currentLeader && currentArchon != currentRuler)
                {
                    this.EmotionDom.AddEventEmotion(update, "Installations.Repair.Multiple.RepairedEmotion", currentArchon, ResponsibleParty.Solely(blamedCharacter, 1f), (rangedRepairedCount != 1) ? 2f : 1f);
                }
            }
        }

        public bool CanAbandon(Installation installation)
        {
            // Refuses only installations already in disrepair, so an UnderRepair installation can
            // still be abandoned.
            return installation.State != InstallationState.InDisrepair;
        }

        public void Abandon(Installation installation, Character blamedCharacter = null)
        {
            if (this.CanAbandon(installation))
            {
                Character currentRuler = installation.StarSystem.GetCurrentRuler();
                Character currentLeader = installation.StarSystem.GetCurrentLeader();
                Character currentArchon = installation.StarSystem.GetCurrentArchon();
                EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Installations.Abandon.AbandonedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                eventUpdate.SetLocation(installation.StarSystem, "StarSystem");
                eventUpdate.SetParameter("Installation", installation);
                eventUpdate.AddRelatedCharacter(blamedCharacter, MinimumImportance.PlayerOnly, null);
                eventUpdate.AddRelatedCharacter(currentRuler, MinimumImportance.Highest, null);
                // Unlike Repair, the leader and archon are shown the update only when the lost
                // installation was functional and ranged.
                if (installation.State == InstallationState.Functional && installation.IsRanged)
                {
                    eventUpdate.AddShownAdditionalToCharacter(currentLeader, true);
                    eventUpdate.AddShownAdditionalToCharacter(currentArchon, true);
                }

                this.AbandonWithEmotion(eventUpdate, installation, blamedCharacter);
                this.Game.Events.CloseUpdate(eventUpdate);
            }
        }

        public void AbandonWithEmotion(EventUpdate update, Installation installation, Character blamedCharacter = null, bool showEventChangeRecord = true)
        {
            if (this.CanAbandon(installation))
            {
                Character currentRuler = installation.StarSystem.GetCurrentRuler();
                Character currentLeader = installation.StarSystem.GetCurrentLeader();
                Character currentArchon = installation.StarSystem.GetCurrentArchon();
                update.SetParameter("Emotion_StarSystem", installation.StarSystem);
                this.AddAbandonEmotions(update, installation, blamedCharacter, currentRuler, currentLeader, currentArchon);
                // As in RepairWithEmotion, the state change comes after the emotions.
                installation.SetStateInDisrepair(showEventChangeRecord);
            }
        }

        /// <summary>
        /// Same structure and weights as RepairAtRandomWithEmotion, using the abandon emotion keys
        /// and SetStateInDisrepair(true) for each installation.
        /// </summary>
        public void AbandonAtRandomWithEmotion(EventUpdate update, StarSystem starSystem, int count, Character blamedCharacter = null)
        {
            StarInstallations starInstallations = starSystem.Get<StarInstallations>();
            if (starInstallations == null)
            {
                return;
            }

            Installation installation = null;
            int abandonedCount = 0;
            int rangedAbandonedCount = 0;
            for (int i = 0; i < count; i++)
            {
                Installation nextRandomAbandonCandidate = starInstallations.GetNextRandomAbandonCandidate();
                if (nextRandomAbandonCandidate == null)
                {
                    break;
                }

                nextRandomAbandonCandidate.SetStateInDisrepair(true);
                installation = nextRandomAbandonCandidate;
                abandonedCount++;
                if (nextRandomAbandonCandidate.IsRanged)
                {
                    rangedAbandonedCount++;
                }
            }

            if (abandonedCount <= 0)
            {
                return;
            }

            Character currentRuler = starSystem.GetCurrentRuler();
            Character currentLeader = starSystem.GetCurrentLeader();
            Character currentArchon = starSystem.GetCurrentArchon();
            update.SetParameter("Emotion_StarSystem", starSystem);
            if (abandonedCount == 1)
            {
                this.AddAbandonEmotions(update, installation, blamedCharacter, currentRuler, currentLeader, currentArchon);
                return;
            }

            if (currentRuler != null)
            {
                this.EmotionDom.AddEventEmotion(update, "Installations.Abandon.Multiple.AbandonedEmotion", currentRuler, ResponsibleParty.Solely(blamedCharacter, 1f), 2f);
            }

            if (rangedAbandonedCount > 0)
            {
                if (currentLeader != null && currentLeader != currentRuler)
                {
                    this.EmotionDom.AddEventEmotion(update, "Installations.Abandon.Multiple.AbandonedEmotion", currentLeader, ResponsibleParty.Solely(blamedCharacter, 1f), (rangedAbandonedCount != 1) ? 2f : 1f);
                }

                if (currentArchon != null && currentArchon != currentLeader && currentArchon != currentRuler)
                {
                    this.EmotionDom.AddEventEmotion(update, "Installations.Abandon.Multiple.AbandonedEmotion", currentArchon, ResponsibleParty.Solely(blamedCharacter, 1f), (rangedAbandonedCount != 1) ? 2f : 1f);
                }
            }
        }

        /// <summary>
        /// baron receives the emotion at weight 1 for every installation. The leader and archon
        /// receive it only for ranged ones, each skipped when null or the same character as an
        /// earlier recipient. This method also sets Emotion_Installation, which the
        /// multiple-installation paths do not set.
        /// </summary>
        private void AddRepairEmotions(EventUpdate update, Installation installation, Character blamedCharacter, Character baron, Character leader, Character archon)
        {
            update.SetParameter("Emotion_Installation", installation);
            if (baron != null)
            {
                this.EmotionDom.AddEventEmotion(update, "Installations.Repair.RepairedEmotion", baron, ResponsibleParty.Solely(blamedCharacter, 1f), 1f);
            }

            if (installation.IsRanged)
            {
                if (leader != null && leader != baron)
                {
                    this.EmotionDom.AddEventEmotion(update, "Installations.Repair.RepairedEmotion", leader, ResponsibleParty.Solely(blamedCharacter, 1f), 1f);
                }

                if (archon != null && archon != leader && archon != baron)
                {
                    this.EmotionDom.AddEventEmotion(update, "Installations.Repair.RepairedEmotion", archon, ResponsibleParty.Solely(blamedCharacter, 1f), 1f);
                }
            }
        }

        /// <summary>
        /// Mirrors AddRepairEmotions with the abandon emotion key.
        /// </summary>
        private void AddAbandonEmotions(EventUpdate update, Installation installation, Character blamedCharacter, Character baron, Character leader, Character archon)
        {
            update.SetParameter("Emotion_Installation", installation);
            if (baron != null)
            {
                this.EmotionDom.AddEventEmotion(update, "Installations.Abandon.AbandonedEmotion", baron, ResponsibleParty.Solely(blamedCharacter, 1f), 1f);
            }

            if (installation.IsRanged)
            {
                if (leader != null && leader != baron)
                {
                    this.EmotionDom.AddEventEmotion(update, "Installations.Abandon.AbandonedEmotion", leader, ResponsibleParty.Solely(blamedCharacter, 1f), 1f);
                }

                if (archon != null && archon != leader && archon != baron)
                {
                    this.EmotionDom.AddEventEmotion(update, "Installations.Abandon.AbandonedEmotion", archon, ResponsibleParty.Solely(blamedCharacter, 1f), 1f);
                }
            }
        }
    }
}
