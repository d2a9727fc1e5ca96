using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts
{
    class PressClaimDemand
    {
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PressClaimDemand));
        
        public readonly DemandMoralActFactory DemandCrime;

        readonly Game Game;
        readonly ClaimsDom ClaimsDom;
        readonly CoreDom CoreDom;
        readonly WarDom WarDom;
        readonly EmotionDom EmotionDom;
        readonly PoliticsDom PoliticsDom;
        readonly MoralityDom MoralityDom;
        readonly OpinionDom OpinionDom;
        readonly SocialStatusDom SocialStatusDom;
        readonly VisibilityDom VisibilityDom;

        readonly ICalculationNode ChainDemandWeight;
        readonly ICalculationNode RefuseDemandWeight;
        readonly ICalculationNode RefuseAcceptWarDemandWeight;
        readonly ICalculationNode RefuseFixedDemandWeight;

        readonly Dictionary<string, DecisionFactorSum[]> AcceptFixedDemandWeightsCache = new Dictionary<string, DecisionFactorSum[]>();

        public PressClaimDemand(Game game)
        {
            Game = game;
            ClaimsDom = Game.Domains.Get<ClaimsDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            WarDom = Game.Domains.Get<WarDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            OpinionDom = Game.Domains.Get<OpinionDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();

            DemandCrime = new DemandMoralActFactory(Game);

            var consequenceChoices = new IfElseList(
                new IfElseList.ConditionalDelegateDef(c => !c.GetCharacter("Actor").IsRuler()), new ConstantValue("In-house or leads to system rebellion", 1f),
                new IfElseList.ConditionalDelegateDef(c => CoreDom.Traversal.IsMaster(c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter"))), new Multiply("May lead to ruler or vassal leader rebellion by target character", new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Actor", "Actor"), -1, 0, 1, 0.25f, 1, 2), new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Actor", "TargetCharacter"), -1, 0, 1, 2, 1, 0.25f)),
                new IfElseList.ConditionalDelegateDef(c => CoreDom.Traversal.IsMaster(c.GetCharacter("TargetCharacter"), c.GetCharacter("Actor"))), new Multiply("May lead to ruler or vassal leader rebellion by actor", new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "TargetCharacter", "Actor"), -1, 0, 1, 0.25f, 1, 2), new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "TargetCharacter", "TargetCharacter"), -1, 0, 1, 2, 1, 0.25f)),
                new IfElseList.ConditionalDelegateDef(c => WarDom.DeclareWar.CanDeclareWar(c.GetCharacter("Actor"), c.GetFaction("TargetCharacter"), true)), new Multiply("May lead to war", new ThreePointMapClamp(new CalcPWC(Game, new DomainMilitaryStrength(Game, "Actor"), new DomainMilitaryStrength(Game, "TargetCharacter")), 0, 0.5f, 1, 0.1f, 1, 4)),
                new IfElseList.ConditionalDelegateDef(c => c.GetFaction("Actor").Get<FactionWars>().IsExplicitlyAtWarWith(c.GetFaction("TargetCharacter"))), new Multiply("May end the war", new ThreePointMapClamp(new CalcPWC(Game, new DomainMilitaryStrength(Game, "Actor"), new DomainMilitaryStrength(Game, "TargetCharacter")), 0, 0.5f, 1, 4, 1, 0.5f)),
                new ConstantValue("No consequence?", 1f));

            var refuseConsequenceChoices = new IfElseList(
                new IfElseList.ConditionalDelegateDef(c => !c.GetCharacter("Actor").IsRuler()), new ConstantValue("In-house or leads to system rebellion", 1f),
                new IfElseList.ConditionalDelegateDef(c => CoreDom.Traversal.IsMaster(c.GetCharacter("Actor"), c.GetCharacter("AskingCharacter"))), new Multiply("Leads to ruler or vassal leader rebellion by asking character", new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Actor", "Actor"), -1, 0, 1, 0.25f, 1, 2), new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Actor", "AskingCharacter"), -1, 0, 1, 2, 1, 0.25f)),
                new IfElseList.ConditionalDelegateDef(c => CoreDom.Traversal.IsMaster(c.GetCharacter("AskingCharacter"), c.GetCharacter("Actor"))), new Multiply("Leads to ruler or vassal leader rebellion by actor", new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "AskingCharacter", "Actor"), -1, 0, 1, 0.25f, 1, 2), new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "AskingCharacter", "AskingCharacter"), -1, 0, 1, 2, 1, 0.25f)),
                new IfElseList.ConditionalDelegateDef(c => WarDom.DeclareWar.CanDeclareWar(c.GetCharacter("Actor"), c.GetFaction("AskingCharacter"), true) || c.GetFaction("Actor").Get<FactionWars>().IsExplicitlyAtWarWith(c.GetFaction("AskingCharacter"))), new Multiply("Leads to war or continues the war", new ThreePointMapClamp(new CalcPWC(Game, new DomainMilitaryStrength(Game, "Actor"), new DomainMilitaryStrength(Game, "AskingCharacter")), 0, 0.5f, 1, 0.1f, 1, 4)),
                new ConstantValue("No consequence?", 1f));

            var demandedTargetFactorsList = new List<ICalculationNode>(4);
            demandedTargetFactorsList.Add(new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "TargetCharacter"), -2, 0, 2, 0.25f, 1, 2));
            demandedTargetFactorsList.Add(new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetCharacter", false), 0, 0.85f, 1, 1.5f));
            demandedTargetFactorsList.Add(new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrengthFromChoice("Actor"), null, null, -0.2f, 0.2f, 0.6f, 3, 1, 0.25f), -2, -1, 0, 0.1f, 0.25f, 1));
            demandedTargetFactorsList.Add(consequenceChoices);
            
            ChainDemandWeight = new Square(new Multiply(demandedTargetFactorsList.ToArray()));
            RefuseDemandWeight = new Square(new Multiply(new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "Claimant"), -2, 0, 2, 4, 1, 0.25f), new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "Claimant", false), 0, 0.85f, 1, 0.5f), new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "CurrentController"), -2, 0, 2, 0.25f, 1, 4), new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "CurrentController", false), 0, 0.85f, 1, 2), new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "AskingCharacter"), -1, 0, 1, 2, 1, 0.5f), refuseConsequenceChoices));
            RefuseAcceptWarDemandWeight = new Square(new Multiply(new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "Claimant"), -2, 0, 2, 4, 1, 0.25f), new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "Claimant", false), 0, 0.85f, 1, 0.5f), new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "CurrentController"), -2, 0, 2, 0.25f, 1, 4), new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "CurrentController", false), 0, 0.85f, 1, 2), new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "AskingCharacter"), -1, 0, 1, 2, 1, 0.5f), new ThreePointMapClamp(new CalcPWC(Game, new DomainMilitaryStrength(Game, "Actor"), new DomainMilitaryStrength(Game, "AskingCharacter")), 0, 0.5f, 1, 0.1f, 1, 4)));
            RefuseFixedDemandWeight = new ConstantValue(0.01f);
        }

        public void CacheAcceptFixedDemandWeight(string key, DecisionFactorSum extendedFactors)
        {
            // The array is indexed by (int)DemandConsequence, so this relies on the enum values
            // running from 0 without gaps; a value past the length would throw when it is stored.
            var cachedArray = new DecisionFactorSum[System.Enum.GetValues(typeof(DemandConsequence)).Length];
            var fixedDemandFactors = GetAcceptFixedDemandWeight();
            // Each consequence gets its own DecisionFactorSum built from the same shared fixed
            // factors, so adding per-consequence factors to one does not change the others.
            foreach (DemandConsequence consequence in System.Enum.GetValues(typeof(DemandConsequence)))
            {
                var calculator = new DecisionFactorSum(fixedDemandFactors);
                switch (consequence)
                {
                    case DemandConsequence.TargetRebels:
                        // Both lines add under the same reason key, so they show as one reason.
                        // The actor's support of itself maps -1→0.25, 0→0, 1→-0.25, and its
                        // support of the asker maps the other way.
                        calculator.AddFactor("!Claims.AcceptFixedDemand.ActorPoliticalSupport", new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Actor", "Actor"), -1, 0, 1, 0.25f, 0, -0.25f));
                        calculator.AddFactor("!Claims.AcceptFixedDemand.ActorPoliticalSupport", new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Actor", "AskingCharacter"), -1, 0, 1, -0.25f, 0, 0.25f));
                        break;
                    case DemandConsequence.ActorRebels:
                        calculator.AddFactor("!Claims.AcceptFixedDemand.AskingPoliticalSupport", new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "AskingCharacter", "Actor"), -1, 0, 1, 0.25f, 0, -0.25f));
                        calculator.AddFactor("!Claims.AcceptFixedDemand.AskingPoliticalSupport", new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "AskingCharacter", "AskingCharacter"), -1, 0, 1, -0.25f, 0, 0.25f));
                        break;
                    case DemandConsequence.StartWar:
                    case DemandConsequence.EndWar:
                        // Both strength factors share one reason key. With PWC mapped 0→-0.5,
                        // 0.34→0 and 1→0.5, a PWC below 0.34 counts against accepting.
                        calculator.AddFactor("!Claims.AcceptFixedDemand.StrengthReason", new ThreePointMapClamp(new CalcPWC(Game, new DomainMilitaryStrength(Game, "AskingCharacter"), new DomainMilitaryStrength(Game, "Actor")), 0, 0.34f, 1, -0.5f, 0, 0.5f));
                        calculator.AddFactor("!Claims.AcceptFixedDemand.StrengthReason", new ThreePointMapClamp(new PWCWorstOwnSystemFromTarget("AskingCharacter", true), 0, 0.67f, 1, -0.5f, 0, 0.5f));
                        break;
                }
                // Caller-supplied factors go in last, after the consequence-specific ones, for
                // every consequence.
                calculator.AddFactors(extendedFactors);
                cachedArray[(int)consequence] = calculator;
            }
            // A second call with the same key replaces the earlier array.
            AcceptFixedDemandWeightsCache[key] = cachedArray;
        }

        public DecisionFactorSum GetAcceptFixedDemandWeight()
        {
            // LinearMapClamp takes input min, input max, output min, output max. For example
            // HasTrait in -1..1 becomes -0.15..0.15, and approval -1..1 passes through unchanged
            // as -1..1.
            return new DecisionFactorSum(Game,
                new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0, 1, -0.1f, 0.1f),
                "!Claims.AcceptFixedDemand.AggressiveReason",
                new LinearMapClamp(new HasTrait<Brave>(Game, "Actor"), -1, 1, -0.15f, 0.15f),
                "!Claims.AcceptFixedDemand.ProudReason",
                new LinearMapClamp(new HasTrait<Proud>(Game, "Actor"), -1, 1, -0.15f, 0.15f),
                "!Claims.AcceptFixedDemand.ApprovalToReason",
                new LinearMapClamp(new AdjApprovalTo(Game, "Actor", "AskingCharacter"), -1, 1, -1, 1),
                "!Claims.AcceptFixedDemand.ApprovalFromReason",
                new LinearMapClamp(new ApprovalTo(Game, "AskingCharacter", "Actor"), -1, 1, -0.25f, 0.25f));
        }

        /// <summary>
        /// Throws if CacheAcceptFixedDemandWeight was never called for this key. The actor is
        /// passed as the demanding side of GetDemandConsequence.
        /// </summary>
        public DecisionFactorSum GetCachedAcceptFixedDemandWeight(string key, Character actor, Character demandingCharacter)
        {
            return AcceptFixedDemandWeightsCache[key][(int)GetDemandConsequence(actor, demandingCharacter)];
        }

        public bool CanAcceptWarDemand(Character defendingLeader, Faction attackingFaction)
        {
            return CanAcceptWarDemand(defendingLeader, attackingFaction, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Every failure hides the option and never shows it as disabled. invalidReason is not used
        /// by the shown checks.
        /// </summary>
        public VisibleValidity CanAcceptWarDemand(Character defendingLeader, Faction attackingFaction, LazyText invalidReason)
        {
            // Cannot guarantee that the defending leaders are still valid when this, for example, is an
            // AI UtilityQuickAction for another (non defending) character to suggest accepting the war demand
            if (defendingLeader == null || attackingFaction == null)
            {
                return VisibleValidity.InvalidHide;
            }
            if (!defendingLeader.IsAlive() || !defendingLeader.IsCurrent() || !defendingLeader.IsLeader())
            {
                return VisibleValidity.InvalidHide;
            }

            var defendingFaction = defendingLeader.GetFaction();
            var war = defendingFaction.Get<FactionWars>().GetExplicitWarWith(attackingFaction);
            
            if (war == null || war.ChampionedClaim == null)
            {
                return VisibleValidity.InvalidHide;
            }
            // Check that it is the defending leader's side being asked
            if (war.DefendingFaction != defendingFaction)
            {
                return VisibleValidity.InvalidHide;
            }

            // ValidateClaim can clear ChampionedClaim, so the claim is checked again after this
            // call.
            war.ValidateClaim();

            if (war.ChampionedClaim == null)
            {
                return VisibleValidity.InvalidHide;
            }
            // The attacking faction's current leader is the one asking here.
            if (!ClaimsDom.Pressing.CanPress(war.ChampionedClaim, defendingLeader, attackingFaction.GetCurrentLeader(), true))
            {
                return VisibleValidity.InvalidHide;
            }
            return VisibleValidity.Valid;
        }

        public string GetDemandActionName(Character demandedFromCharacter, Claim claim)
        {
            // The first factory that can press the claim directly gives the name. If none can, the
            // generic demand name is used.
            foreach (var f in ClaimsDom.ClaimPressingFactoryList)
            {
                if (f.CanPressDirectly(demandedFromCharacter, claim))
                {
                    return f.DemandActionName;
                }
            }
            return "Claims.DemandAction";
        }
        
        /// <summary>
        /// Order matters. A non-ruler demander always counts as rebelling, and master checks come
        /// before war checks. EndWar is the fallback when no earlier case matches, so it also
        /// covers pairs for which no war can be declared.
        /// </summary>
        public DemandConsequence GetDemandConsequence(Character demandingCharacter, Character askedCharacter)
        {
            if (!demandingCharacter.IsRuler())
            {
                return DemandConsequence.NonRulerActorRebels;
            }
            if (CoreDom.Traversal.IsMaster(askedCharacter, demandingCharacter))
            {
                return DemandConsequence.ActorRebels;
            }
            if (CoreDom.Traversal.IsMaster(demandingCharacter, askedCharacter))
            {
                return DemandConsequence.TargetRebels;
            }
            if (WarDom.DeclareWar.CanDeclareWar(demandingCharacter, askedCharacter.GetFaction(), true))
            {
                return DemandConsequence.StartWar;
            }
            return DemandConsequence.EndWar;
        }

        public void DynamicDemand(Character actor, Character targetCharacter, Claim claim, Character blamedCharacter)
        {
            // The asked character needs to see the claim before the decision and its texts are
            // built.
            claim.EnsureChampionHasVisibility(targetCharacter);

            var consequence = GetDemandConsequence(actor, targetCharacter);

            EventUpdate update = Game.Events.OpenUpdate("Claims.PressDemandDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(actor.Location);
            // When the consequence is EndWar, both characters only need to be listed, not
            // described.
            update.AddRelatedCharacter(actor, consequence == DemandConsequence.EndWar ? MinimumImportance.Low : MinimumImportance.Medium, "Character");
            update.AddRelatedCharacter(targetCharacter, consequence == DemandConsequence.EndWar ? MinimumImportance.Low : MinimumImportance.Medium, "AskedCharacter");
            update.AddRelatedCharacter(claim.ClaimantController, MinimumImportance.PlayerOnly);
            update.SetParameter("StarSystem", actor.GetHomeSystem());
            update.SetParameter("Claim", claim);
            update.SetParameter("ConsequenceActor", actor);
            update.SetParameter("ConsequenceTarget", targetCharacter);
            // Only a head gets the consequence text. The key is formed from the enum name, so
            // renaming an enum value breaks the text lookup.
            if (actor.IsHead())
            {
                update.AddDescription("!Demands.ConsequenceDescription." + consequence);
            }
            EmotionDom.AddEventEmotion(update, "Claims.DemandEmotion", targetCharacter, ResponsibleParty.Solely(actor, 1f), claim.CrimeMitigationStrength);
            // The claimant is upset on its own account only when a third party makes the demand on
            // its behalf and is not the blamed character.
            if (actor != blamedCharacter && actor != claim.ClaimantController)
            {
                EmotionDom.AddEventEmotion(update, "Claims.DemandOnMyBehalfEmotion", claim.ClaimantController, ResponsibleParty.Solely(actor, 1f), 1);
            }
            // The moral acts fire when the demand is made, before any answer. Their outcomes are
            // kept for a possible refusal.
            var demandOutcomes = MoralityDom.TriggerMoralActs(update, DemandCrime.GetMoralActs(actor, targetCharacter, claim));

            Decision decision = new Decision(targetCharacter, null, null);

            bool canPressDirectly = false;
            // Every factory that can press directly adds its own accept choice, so several direct
            // choices can appear.
            foreach (var f in ClaimsDom.ClaimPressingFactoryList)
            {
                if (f.CanPressDirectly(targetCharacter, claim))
                {
                    var pressChoice = f.GetAcceptDemandChoice(blamedCharacter, targetCharacter, claim);
                    // PreDemandAccept runs before the factory's own accept action. It ends any war
                    // between the two factions and records the new champion.
                    pressChoice.AddPreSequence(() => { if (Log.IsDebugEnabled) Log.Debug(targetCharacter + " pressing {" + claim + "} directly, using " + f.GetType().Name); PreDemandAccept(actor, targetCharacter, claim); });
                    decision.AddChoice(pressChoice);
                    canPressDirectly = true;
                }
            }
            // If no choice above for directly pressing the claim is displayed
            if (!canPressDirectly)
            {
                // Accepting here passes the demand on. The target becomes the asker in a new
                // DynamicDemand, so chains can be of any length, and blamedCharacter stays the
                // same along the chain.
                foreach (var demandInTurnTarget in ClaimsDom.Pressing.GetDemandTargets(claim, targetCharacter))
                {
                    decision.AddChoice(new DecisionChoice(Game, "Claims.DemandAcceptRaiseDemandChoice",
                    () => { if (Log.IsDebugEnabled) Log.Debug(targetCharacter + " accepted demand to press {" + claim + "} and will demand in turn from " + demandInTurnTarget); PreDemandAccept(actor, targetCharacter, claim); DynamicDemand(targetCharacter, demandInTurnTarget, claim, blamedCharacter); },
                    new DecisionChoice.Config()
                    {   
                        RelatedCharacter = demandInTurnTarget,
                        ParameterDictionary = new Dictionary<string, object> { { "TargetCharacter", demandInTurnTarget } },
                        MoralActOutcomes = DemandCrime.GetOutcomes(targetCharacter, demandInTurnTarget, claim),
                        WeightCalculation = ChainDemandWeight,
                        ExtendContext = new RefList { { "TargetCharacter", demandInTurnTarget } },
                    }));
                }
            }
            // Always have the answer no option
            decision.AddChoice(new DecisionChoice(Game, "Claims.DemandRefuseChoice",
                () => { if (Log.IsDebugEnabled) Log.Debug(targetCharacter + " refused demand to press {" + claim + "}"); RefuseDemand(actor, targetCharacter, claim, blamedCharacter, null, demandOutcomes); },
                new DecisionChoice.Config() { DoNotFilter = true, WeightCalculation = RefuseDemandWeight,
                    ExtendContext = new RefList { { "Claimant", claim.ClaimantController }, { "CurrentController", claim.CurrentExerciser }, { "AskingCharacter", actor } },
                }));
            
            // Needs at least one accept choice besides the refusal. A claim that can be neither
            // pressed directly nor passed on trips this assert.
            Engine.Diagnostics.Error.Assert(decision.NumChoices > 1);
            
            Game.Events.CloseAsDecision(update, decision);
        }
        


        /// <summary>
        /// For demands not tied to a claim. The caller supplies the open update and the accept
        /// choice, and this method closes the update.
        /// </summary>
        public void FixedDemand(EventUpdate update, Character actor, Character targetCharacter, DecisionChoice acceptDemandChoice, object refuseDemandParameter)
        {
            var demandOutcomes = MoralityDom.TriggerMoralActs(update, DemandCrime.GetMoralActs(actor, targetCharacter, null));

            Decision decision = new Decision(targetCharacter, null, new RefList { { "AskingCharacter", actor } });
            acceptDemandChoice.AddPreSequence(() => PreDemandAccept(actor, targetCharacter, null));
            decision.AddChoice(acceptDemandChoice);
            // The fixed refusal weight is a flat 0.01. The asker is also the blamed character.
            decision.AddChoice(new DecisionChoice(Game, "Claims.DemandRefuseChoice", () => RefuseDemand(actor, targetCharacter, null, actor, refuseDemandParameter, demandOutcomes), new DecisionChoice.Config() { DoNotFilter = true, WeightCalculation = RefuseFixedDemandWeight }));

            DemandConsequence consequence = GetDemandConsequence(actor, targetCharacter);
            update.SetParameter("ConsequenceActor", actor);
            update.SetParameter("ConsequenceTarget", targetCharacter);
            // Each case adds the same key that "!Demands.ConsequenceDescription." + consequence
            // would give. Unlike DynamicDemand, it is added whether or not the actor is a head.
            switch (consequence)
            {
                case DemandConsequence.ActorRebels:
                    update.AddDescription("!Demands.ConsequenceDescription.ActorRebels");
                    break;
                case DemandConsequence.EndWar:
                    update.AddDescription("!Demands.ConsequenceDescription.EndWar");
                    break;
                case DemandConsequence.NonRulerActorRebels:
                    update.AddDescription("!Demands.ConsequenceDescription.NonRulerActorRebels");
                    break;
                case DemandConsequence.StartWar:
                    update.AddDescription("!Demands.ConsequenceDescription.StartWar");
                    break;
                case DemandConsequence.TargetRebels:
                    update.AddDescription("!Demands.ConsequenceDescription.TargetRebels");
                    break;
            }
            
            Game.Events.CloseAsDecision(update, decision);
        }

        /// <summary>
        /// Expects an explicit war with a championed claim, as checked by CanAcceptWarDemand.
        /// Without one, war or claim is null and the accesses below throw.
        /// </summary>
        public void ConsiderWarDemand(Character currentLeader, Faction attackingFaction, bool canRefuse = true)
        {
            var faction = currentLeader.GetFaction();
            var attackingLeader = attackingFaction.GetCurrentLeader();
            var war = faction.Get<FactionWars>().GetExplicitWarWith(attackingFaction);
            var claim = war.ChampionedClaim;

            EventUpdate update = Game.Events.OpenUpdate("Claims.ConsiderWarDemandUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(faction.CapitalSystem);
            update.AddRelatedCharacter(attackingLeader, "AttackingLeader");
            update.SetParameter("Claim", claim);

            Decision decision = new Decision(currentLeader, null, null);
            bool canPressDirectly = false;
            foreach (var f in ClaimsDom.ClaimPressingFactoryList)
            {
                if (f.CanPressDirectly(currentLeader, claim))
                {
                    var pressChoice = f.GetAcceptDemandChoice(attackingLeader, currentLeader, claim);
                    // The attacking leader counts as the asker, so accepting ends the war between
                    // the two factions.
                    pressChoice.AddPreSequence(() => PreDemandAccept(attackingLeader, currentLeader, claim));
                    decision.AddChoice(pressChoice);
                    canPressDirectly = true;
                }
            }
            // If no choice above for directly pressing the claim is displayed
            if (!canPressDirectly)
            {
                foreach (var demandInTurnTarget in ClaimsDom.Pressing.GetDemandTargets(claim, currentLeader))
                {
                    decision.AddChoice(new DecisionChoice(Game, "Claims.ConsiderWarDemandAcceptChoice",
                        () => { PreDemandAccept(attackingLeader, currentLeader, claim); DynamicDemand(currentLeader, demandInTurnTarget, claim, attackingLeader); },
                        new DecisionChoice.Config()
                        {
                            TitleKey = "Claims.DemandAcceptRaiseDemandChoice.Title",
                            RelatedCharacter = demandInTurnTarget,
                            ParameterDictionary = new Dictionary<string, object> { { "TargetCharacter", demandInTurnTarget } },
                            MoralActOutcomes = DemandCrime.GetOutcomes(currentLeader, demandInTurnTarget, claim),
                            WeightCalculation = ChainDemandWeight,
                            ExtendContext = new RefList { { "TargetCharacter", demandInTurnTarget } },
                        }));
                }
            }
            // Refusing does nothing here, so the war simply goes on. With canRefuse false the
            // leader must accept or pass the demand on.
            if (canRefuse)
            {
                decision.AddChoice(new DecisionChoice(Game, "Claims.WarDemandRefuseChoice", () => { }, new DecisionChoice.Config()
                { 
                    DoNotFilter = true, WeightCalculation = RefuseAcceptWarDemandWeight,
                    ExtendContext = new RefList { { "Claimant", claim.ClaimantController }, { "CurrentController", claim.CurrentExerciser }, { "AskingCharacter", attackingLeader } },
                }));
            }
            // Unlike the other decisions, this one is closed with false.
            Game.Events.CloseAsDecision(update, decision, false);
        }

        void RefuseDemand(Character demandingCharacter, Character refusingCharacter, Claim claim, Character blamedCharacter, object updateDemandParameter, IEnumerable<MoralActOutcome> demandOutcomes)
        {
            // The consequence is worked out again at refusal time, so changes since the demand was
            // made, such as a new master or a war that started, are taken into account.
            var consequence = GetDemandConsequence(demandingCharacter, refusingCharacter);
            if (Log.IsDebugEnabled) Log.Debug("Demand (" + (claim==null?"null":claim.ToString()) + ") refused, consequence: " + consequence);

            EventUpdate update = Game.Events.OpenUpdate("Claims.RefusedDemandUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(refusingCharacter.Location);
            update.AddRelatedCharacter(refusingCharacter, consequence == DemandConsequence.EndWar ? MinimumImportance.Low : MinimumImportance.Medium, "Character");
            update.AddRelatedCharacter(demandingCharacter, consequence == DemandConsequence.EndWar ? MinimumImportance.Low : MinimumImportance.Medium, "DemandingCharacter");
            if (updateDemandParameter != null)
            {
                update.SetParameter("Demand", updateDemandParameter);
            }

            // A null claim marks a fixed demand. Both branches test this, once for the update's
            // name and once for the emotions.
            if (claim == null)
            {
                // A fixed demand
                update.UpdateName = "Claims.RefusedDemandUpdate.Fixed";
            }
            else
            {
                update.AddRelatedCharacter(claim.ClaimantController, MinimumImportance.PlayerOnly);
                update.SetParameter("Claim", claim);
            }
            if (claim == null)
            {
                // A fixed demand
                var demanderFaction = demandingCharacter.GetFaction();
                var refusingCharacterFaction = refusingCharacter.GetFaction();
                // If the two factions are already at war, refusing a fixed demand adds no extra
                // grievance.
                if (!demanderFaction.Get<FactionWars>().IsExplicitlyAtWarWith(refusingCharacterFaction))
                {
                    EmotionDom.AddEventEmotion(update, "Claims.RefusedFixedDemandEmotion", demandingCharacter, ResponsibleParty.Solely(refusingCharacter, 1), 1);
                }
            }
            else
            {
                EmotionDom.AddEventEmotion(update, "Claims.RefusedDynamicDemandEmotion", claim.ClaimantController, ResponsibleParty.Solely(refusingCharacter, 1), 1);
                // Also offend the demander if it is not the claim holder themselves
                if (claim.ClaimantController != demandingCharacter)
                {
                    // A demander who is not the claimant takes half the offence, 0.5 against the
                    // claimant's 1.
                    EmotionDom.AddEventEmotion(update, "Claims.RefusedDynamicDemandEmotion", demandingCharacter, ResponsibleParty.Solely(refusingCharacter, 1), 0.5f);
                }
            }
            // The refusal update is closed before any rebellion or war starts, so those events
            // follow it.
            Game.Events.CloseUpdate(update);

            // Only heads carry out consequences. Refusals to anyone else only produce the update
            // and emotions.
            if (!demandingCharacter.IsHead())
            {
                return;
            }

            if (demandingCharacter.IsRuler())
            {
                if (demandingCharacter.IsLeader())
                {
                    // Possible that they are masters so rebellion / faction split
                    if (CoreDom.Traversal.IsEitherMasterOfOther(demandingCharacter, refusingCharacter))
                    {
                        // When the refuser is an archon, the demander rebels against it. Otherwise
                        // the refuser rebels, and the bool tells which side starts it.
                        if (refusingCharacter.IsArchon()) 
                        { 
                            PoliticsDom.LeaderRebellion.Rebel(demandingCharacter, claim, true, demandOutcomes); 
                        }
                        else 
                        { 
                            PoliticsDom.LeaderRebellion.Rebel(refusingCharacter, claim, false, demandOutcomes); 
                        }
                    }
                    else
                    {
                        var demanderFaction = demandingCharacter.GetFaction();
                        var refusingCharacterFaction = refusingCharacter.GetFaction();
                        // Where a new war is allowed it is declared and carries the claim.
                        // Otherwise any existing war just counts as active again.
                        if (WarDom.DeclareWar.CanDeclareWar(demandingCharacter, refusingCharacterFaction, true))
                        {
                            WarDom.DeclareWar.Do(demanderFaction, refusingCharacterFaction, null, claim, demandOutcomes);
                        }
                        else 
                        {
                            var existingWarWithRefusingFaction = demanderFaction.Get<FactionWars>().GetExplicitWarWith(refusingCharacterFaction);
                            if (existingWarWithRefusingFaction != null)
                            {
                                existingWarWithRefusingFaction.ActionOccurred();
                            }
                        }
                    }
                }
                else
                {
                    // A ruler who does not lead the faction rebels as a ruler, blaming
                    // blamedCharacter.
                    PoliticsDom.RulerRebellion.Rebel(demandingCharacter, claim, blamedCharacter, demandOutcomes);
                }
            }
            else
            {
                // A non-ruler's whole house rises up in its system.
                PoliticsDom.SystemRebellion.Do(demandingCharacter.House, blamedCharacter, claim, demandOutcomes, false);
            }
        }

        /// <summary>
        /// Accepting ends any explicit war between the asking faction and the accepting faction.
        /// The asking faction is passed to End as the side that ends it.
        /// </summary>
        void PreDemandAccept(Character askingCharacter, Character acceptingCharacter, Claim claim)
        {
            var askingFaction = askingCharacter.GetFaction();
            var acceptingFaction = acceptingCharacter.GetFaction();
            if (askingFaction != acceptingFaction)
            {
                // Check to see if the target is at war with the asking character
                var war = askingFaction.Get<FactionWars>().GetExplicitWarWith(acceptingFaction);
                if (war != null)
                {
                    // Sets how the war-ending event links into the story. It must be called right
                    // before End so that it applies to the event End creates.
                    Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
                    war.End(askingFaction, War.EndCelebration.MajorIfMostGains, War.EndCelebration.MinorIfMostGains);
                }
            }
            if (claim != null)
            {
                // A fixed demand has no claim, so it only ends wars.
                claim.TrackChampionedBy(acceptingCharacter);
            }
        }
    }
}
