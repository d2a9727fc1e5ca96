/*
 * Settles who controls a conquered star system that belongs to a vassal faction, when its master's
 * leader is championing a claim related to that system through a war. The vassal leader gets a
 * decision: hand the system to the master faction or keep it. The weighting for that decision is
 * built once in the constructor. Accepting runs ArchonTakesOverSystem, which moves the system and
 * adjusts emotions and status. Refusing runs VassalRetainsControl, which records an emotion and
 * triggers the refusal crime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Scripts
{
    class DetermineSystemController
    {
        private readonly Game Game;
        private readonly EmotionDom EmotionDom;
        private readonly MoralityDom MoralityDom;
        private readonly WarDom WarDom;
        private readonly CoreDom CoreDom;
        private readonly SocialStatusDom SocialStatusDom;
        /// <summary>
        /// The refusal crime combines a named moral rule with a kinship rule. The same factory
        /// supplies the refuse choice's displayed outcomes, the moral-strength factor in the
        /// weighting and the act triggered on refusal.
        /// </summary>
        private readonly SimpleMoralActFactory RefuseCrime;
        private readonly List<Engine.AI.CalculationTree.ICalculationNode> DecisionWeightList;

        public DetermineSystemController(Game game)
        {
            this.Game = game;
            EmotionDom = this.Game.Domains.Get<EmotionDom>();
            MoralityDom = this.Game.Domains.Get<MoralityDom>();
            WarDom = this.Game.Domains.Get<WarDom>();
            CoreDom = this.Game.Domains.Get<CoreDom>();
            SocialStatusDom = this.Game.Domains.Get<SocialStatusDom>();
            RefuseCrime = new SimpleMoralActFactory(Game, "Politics.Wars.SystemConquered.VassalRefusedArchonDemandCrime", MoralActType.Crime,
                new MoralRuleFactory(Game, "Politics.Wars.SystemConquered.VassalRefusedArchonDemandCrimeMoralRule", -4),
                new Kinship.KinshipMoralRuleFactory(Game, -2)
                );
            // Element 0 must stay the DecisionFactorSum, because VassalRetainsControl casts it to
            // read the lowest factor's key. The factors read the "Actor", "Archon" and
            // "StarSystem" references supplied by the decision. The military factor maps the
            // CalcPWC value through the points 0, 0.5 and 1 to 1, 0 and -1, so a value of 0.75
            // contributes -0.5. A championed claim tied to the system adds a flat -0.25.
            DecisionWeightList = new List<Engine.AI.CalculationTree.ICalculationNode>()
            {
                new Engine.AI.CalculationTree.DecisionFactorSum(Game, new Engine.AI.CalculationTree.LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"),0f,1f,-0.1f,0.1f), "!SystemConquered.MasterDemand.ApprovalReason", 
                new Engine.AI.CalculationTree.ThreePointMapClamp(new Relationships.AI.AdjApprovalTo(Game, "Actor", "Archon"), -1f, 0f, 1f, -1f, 0f, 0.5f), "!SystemConquered.MasterDemand.KinshipReason",
                new Engine.AI.CalculationTree.LinearMapClamp(new Kinship.AI.AdjKinshipFactor(Game, "Actor", "Archon",false),0f,0.85f,0f,0.25f), "!SystemConquered.MasterDemand.FavoursReason",
                new Engine.AI.CalculationTree.LinearMap(new Engine.Politics.AI.FactorPoliticalComfortHeuristic(Game, new Simulation.Morality.AI.AdjMoralStrength(Game, RefuseCrime, "Actor", "Archon"),null, null, -0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f), -1f, 0f, 0f, -1f), "!SystemConquered.MasterDemand.MilitaryReason",
                new Engine.AI.CalculationTree.ThreePointMapClamp(new Simulation.Combat.AI.CalcPWC(Game, new Simulation.Military.AI.DomainMilitaryStrength(Game, "Actor", true, false, null),new Simulation.Military.AI.DomainMilitaryStrength(Game, "Archon", true, false, "Actor")),0f, 0.5f, 1f, 1f, 0f, -1f), "!SystemConquered.MasterDemand.ClaimReason",
                new Engine.AI.CalculationTree.IfThenElse((c)=>WarDom.GetWarChampioningClaimRelatedTo(c.GetCharacter("Actor"), c.GetStarSystem("StarSystem")) != null,
                new Engine.AI.CalculationTree.ConstantValue(-0.25f))),
                new Engine.AI.CalculationTree.ConstantValue(0.01f)
            };

        }

        /// <summary>
        /// Does nothing unless the system's faction has a master distinct from itself and that
        /// master's leader has a war championing a claim related to this system.
        /// </summary>
        public void Do(StarSystem starSystem, Faction losingFaction)
        {
            Faction faction = starSystem.Faction;
            Character factionLeader = faction.GetCurrentLeader();
            Faction masterFaction = faction.GetMasterFaction();
            if (masterFaction != null && faction != masterFaction)
            {
                Character masterLeader = masterFaction.GetCurrentLeader();
                War championWar = WarDom.GetWarChampioningClaimRelatedTo(masterLeader, starSystem);
                if(championWar != null)
                {
                    EventUpdate update = this.Game.Events.OpenUpdate("Politics.Wars.SystemConquered.MasterDemandDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                    update.SetLocation(starSystem, "StarSystem");
                    update.AddRelatedCharacter(masterLeader, "Archon");
                    update.SetParameter("TargetCharacter", masterLeader);

                    // The system faction's leader makes the decision. The reference names here
                    // must match those the weight factors look up.
                    Decision decision = new Decision(factionLeader, DecisionWeightList, new RefList
                    {
                        { "StarSystem", starSystem },
                        { "Archon", masterLeader }
                    });
                    decision.AddChoice(new DecisionChoice(Game, "Politics.Wars.SystemConquered.MasterDemand.AcceptChoice",
                        delegate
                        {
                            ArchonTakesOverSystem(starSystem);
                        }, new DecisionChoice.Config
                        {
                            TitleKey = "General.AcceptRequest",
                            SuggestedInfoList = new List<SuggestedInfo>
                            {
                                new SuggestedInfo(masterLeader, new Type[] { typeof(WarsPanel) })
                            }
                        }));
                    decision.AddChoice(new DecisionChoice(Game, "Politics.Wars.SystemConquered.MasterDemand.RefuseChoice",
                        delegate
                        {
                            VassalRetainsControl(starSystem, championWar);
                        }, new DecisionChoice.Config
                        {
                            TitleKey = "General.RefuseRequest",
                            SuggestedInfoList = new List<SuggestedInfo>
                            {
                                new SuggestedInfo(masterLeader, new Type[] { typeof(Simulation.Morality.JusticePanel), typeof(WarsPanel) })
                            },
                            MoralActOutcomes = RefuseCrime.GetOutcomes(factionLeader, masterLeader)
                        }));
                    this.Game.Events.CloseAsDecision(update, decision, false);
                }
            }
        }

        /// <summary>
        /// The league and the defeated leader are read before the faction change, while the system
        /// still belongs to the vassal.
        /// </summary>
        private void ArchonTakesOverSystem(StarSystem starSystem)
        {
            Data.Entities.League league = starSystem.GetLeague();
            Character defeatedLeader = starSystem.GetCurrentLeader();

            EventUpdate update = this.Game.Events.OpenUpdate("Politics.Wars.SystemConquered.ArchonTakesOverSystemUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(starSystem, "StarSystem");
            update.AddRelatedCharacter(starSystem.GetCurrentArchon(), MinimumImportance.Medium, "Archon");
            update.AddRelatedCharacter(defeatedLeader, MinimumImportance.High);

            Faction vassalFaction = starSystem.Faction;
            this.CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, league.MasterFaction);
            
            // After the transfer, starSystem.Faction is the master faction, so the vassal faction
            // read beforehand is used; its leaders lose gain emotions that were only about this system.
            foreach(Character appointee in vassalFaction.LeaderList)
            {
                this.EmotionDom.EndEmotion(appointee, (Politics.Emotions.SystemGainedEmotion e) => { return e.GainedSystems.Count() == 1 && e.GainedSystems.Contains(starSystem); });
            }

            // Every archon of the league gets a gain emotion keyed by the system's ID, with the
            // defeated leader half responsible. Its value is the league's system count minus one,
            // so a league of 6 systems gives 5.
            foreach(Character archon in league.GetArchons())
            {
                this.EmotionDom.AddEmotion(new Politics.Emotions.SystemGainedEmotion(Game, update, archon, ResponsibleParty.Solely(defeatedLeader, 0.5f), "SystemGained"+starSystem.ID.ToString(), (float)(league.GetSystems().Count()-1), starSystem.Yield(), 0.5f));
            }
            // Only the league's current archon receives the status event.
            SocialStatusDom.AddEvent(Politics.Emotions.SystemGainedStatusEvent.Get(Game, update, league.GetCurrentArchon(), starSystem));
            this.Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// The defeated leader is the system's current leader, and the crime is triggered by that
        /// leader against the current archon.
        /// </summary>
        private void VassalRetainsControl(StarSystem starSystem, War masterWar)
        {
            Character defeatedLeader = starSystem.GetCurrentLeader();
            Character archon = starSystem.GetCurrentArchon();
            EventUpdate update = this.Game.Events.OpenUpdate("Politics.Wars.SystemConquered.VassalRefusesArchonDemandUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(starSystem, "StarSystem");
            update.AddRelatedCharacter(starSystem.GetCurrentArchon(), MinimumImportance.Medium, "Archon");
            update.AddRelatedCharacter(starSystem.GetCurrentLeader(), MinimumImportance.High, "Leader");
            update.SetParameter("Claim", masterWar.ChampionedClaim);
            // For a player archon, the description uses the key of the lowest factor from the
            // factor sum's last evaluation.
            if (archon.IsPlayerCharacter())
            {
                update.AddDescription(((Engine.AI.CalculationTree.DecisionFactorSum)DecisionWeightList[0]).GetKeyOfLastLowestFactor());
            }
            update.SetParameter("TargetCharacter", starSystem.GetCurrentArchon());
            // Every archon of the league feels the refusal, with the system's leader solely
            // responsible.
            EmotionDom.AddEventEmotion(update, "Politics.Wars.SystemConquered.RefusedControl", starSystem.GetLeague().GetArchons(), ResponsibleParty.Solely(defeatedLeader, 1f), 1f);
            RefuseCrime.TriggerMoralActs(update, defeatedLeader, archon);
            this.Game.Events.CloseUpdate(update);
        }
    }
}
