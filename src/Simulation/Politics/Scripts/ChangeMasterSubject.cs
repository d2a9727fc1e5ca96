/*
 * When the first character is the master of the second, clears the grievances between the two
 * houses in both directions and records the forgiveness as an event. ForgiveTrespasses collects
 * each house head's crimes against the other house's legal or acting head, summing absolute
 * strengths into four intensity totals. It also collects justice charges each house holds against
 * the other house's heads. If anything was found, it opens one event update, attaches emotions to
 * both houses' head lists, removes the debts and charges, and then closes the update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    internal class ChangeMasterSubject
    {
        #region Fields

        /// <summary>
        /// Scales the summed strength of forgiven crimes into emotion intensity. For example, a
        /// single debt of strength -5 counts as 5 and yields an intensity of 1.5.
        /// </summary>
        private const float CrimesForgivenIntensityMultiplier = 0.3f;
        /// <summary>
        /// Scales lost grievances more heavily than forgiven crimes, so the same debt of strength 5
        /// yields an intensity of 3.0 for the wronged house.
        /// </summary>
        private const float GrievancesLostIntensityMultiplier = 0.6f;

        private readonly Game Game;
        private readonly CoreDom CoreDom;
        private readonly MoralityDom MoralityDom;
        private readonly EmotionDom EmotionDom;
        private readonly ChargingDom ChargingDom;

        #endregion

        #region Constructors
        /// <summary>
        /// Resolves each domain once from the game's registry, so the domains must already be
        /// registered when this object is constructed.
        /// </summary>
        public ChangeMasterSubject(Game game)
        {
            Game = game;
            CoreDom = Game.Domains.Get<CoreDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            ChargingDom = Game.Domains.Get<ChargingDom>();
        }
        #endregion

        public void ForgiveTrespasses(Character master, Character subject)
        {
            // Runs only in the master-to-subject direction; if the check fails, the call does
            // nothing.
            if (CoreDom.Traversal.IsMaster(master, subject))
            {
                House masterHouse = master.House;
                House subjectHouse = subject.House;
                float masterForgivenCrimesIntensity = 0f;
                float masterLostGrievancesIntensity = 0f;
                float subjectForgivenCrimesIntensity = 0f;
                float subjectLostGrievancesIntensity = 0f;
                PersistableList<SocialDebt> crimesToRemove = new PersistableList<SocialDebt>();
                List<JusticeCharge> chargesToRemove;

                // These are the crimes of the subject house's current head. A match is a grievance
                // the master house loses and a crime the subject is forgiven.
                using (var masterDebtCollection = MoralityDom.GetCrimesAccountableFor(subjectHouse.GetCurrentHead()))
                {
                    for (int i = 0; i < masterDebtCollection.Count; i++)
                    {
                        // Checks both the legal and the acting head, because the target of the
                        // crime may hold either role.
                        if (masterDebtCollection[i].TargetCharacter == masterHouse.LegalHead
                            || masterDebtCollection[i].TargetCharacter == masterHouse.GetActingHead())
                        {
                            // Matches are copied out before the using block disposes the
                            // collection, and they are removed only later.
                            crimesToRemove.Add(masterDebtCollection[i]);
                            masterLostGrievancesIntensity += Math.Abs(masterDebtCollection[i].Strength);
                            subjectForgivenCrimesIntensity += Math.Abs(masterDebtCollection[i].Strength);
                        }
                    }
                }

                // This mirrors the loop above with the roles swapped: crimes of the master house's
                // head against the subject house's heads.
                using (var subjectDebtCollection = MoralityDom.GetCrimesAccountableFor(masterHouse.GetCurrentHead()))
                {
                    for (int i = 0; i < subjectDebtCollection.Count; i++)
                    {
                        if (subjectDebtCollection[i].TargetCharacter == subjectHouse.LegalHead
                            || subjectDebtCollection[i].TargetCharacter == subjectHouse.GetActingHead())
                        {
                            crimesToRemove.Add(subjectDebtCollection[i]);
                            subjectLostGrievancesIntensity += Math.Abs(subjectDebtCollection[i].Strength);
                            masterForgivenCrimesIntensity += Math.Abs(subjectDebtCollection[i].Strength);
                        }
                    }
                }

                chargesToRemove = new List<JusticeCharge>();
                // These are charges the master house is responsible for that name the subject
                // house's legal or acting head as the criminal; the next line covers the reverse.
                chargesToRemove.AddRange(masterHouse.Get<HouseCharging>().ChargeResponsibleForList.Where(c => c.Criminal == subjectHouse.LegalHead || c.Criminal == subjectHouse.GetActingHead()));
                chargesToRemove.AddRange(subjectHouse.Get<HouseCharging>().ChargeResponsibleForList.Where(c => c.Criminal == masterHouse.LegalHead || c.Criminal == masterHouse.GetActingHead()));

                // No event is opened when there is nothing to forgive.
                if (crimesToRemove.Count > 0 || chargesToRemove.Count > 0)
                {
                    EventUpdate eventUpdate = Game.Events.OpenUpdate("Politics.MasterSubjectForgiveGrievancesUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                    eventUpdate.SetLocation(subject.GetHomeSystem(), null);
                    eventUpdate.AddRelatedCharacter(master, MinimumImportance.High, "Master");
                    eventUpdate.AddRelatedCharacter(subject, MinimumImportance.High, "Subject");
                    // The crime list is attached while its debts still exist, since they are
                    // removed further down.
                    eventUpdate.SetParameter("Crimes", crimesToRemove);

                    // Each emotion is added only when its total is nonzero. A house that lost no
                    // grievances therefore gets no lost-grievances emotion.
                    if (masterForgivenCrimesIntensity != 0)
                    {
                        EmotionDom.AddEventEmotion(eventUpdate, "Politics.ForgivenCrimesEmotion", masterHouse.HeadList, null, masterForgivenCrimesIntensity * CrimesForgivenIntensityMultiplier);
                    }

                    if (masterLostGrievancesIntensity != 0)
                    {
                        EmotionDom.AddEventEmotion(eventUpdate, "Politics.LostGrievancesEmotion", masterHouse.HeadList, null, masterLostGrievancesIntensity * GrievancesLostIntensityMultiplier);
                    }

                    if (subjectForgivenCrimesIntensity != 0)
                    {
                        EmotionDom.AddEventEmotion(eventUpdate, "Politics.ForgivenCrimesEmotion", subjectHouse.HeadList, null, subjectForgivenCrimesIntensity * CrimesForgivenIntensityMultiplier);
                    }

                    if (subjectLostGrievancesIntensity != 0)
                    {
                        EmotionDom.AddEventEmotion(eventUpdate, "Politics.LostGrievancesEmotion", subjectHouse.HeadList, null, subjectLostGrievancesIntensity * GrievancesLostIntensityMultiplier);
                    }

                    // Removal happens after the emotions are computed and attached, and inside the
                    // open update, so the removals fall within this event.
                    foreach (var debt in crimesToRemove)
                    {
                        debt.Remove();
                    }

                    foreach (var charge in chargesToRemove)
                    {
                        charge.Remove();
                    }
                    
                    // The update is closed only after every debt and charge has been removed.
                    Game.Events.CloseUpdate(eventUpdate);
                }
            }
        }
    }
}
