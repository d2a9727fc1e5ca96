/*
 * Switches vassalage gameplay on and off as a tutorial step that is ordered after the punishment
 * tutorial. InitializeExt resolves the politics and negotiation domains and registers the advisor
 * update. EnableFeatures then plugs AI calculation nodes, player action factories, negotiation
 * factories and the vassal-limit suggestions into shared game systems, and DisableFeatures takes
 * the same pieces out again. The two feature methods must stay symmetric, because anything added
 * and not removed stays active after the tutorial is disabled.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Punishment;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Nodes.ManageDirectVassalCount;
using Telmetra.StarDynasties.Engine.Text;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics
{
    [After(typeof(PunishmentTutorial))]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class VassalageTutorial : Tutorial
    {
        private PoliticsDom PoliticsDom;
        private NegotiationDom NegotiationDom;
        /// <summary>
        /// The three sigmoid nodes are kept in fields because DisableFeatures removes them from the
        /// AI trees by instance, while every other addition is removed by type.
        /// </summary>
        private ICalculationNode RulerSigmoidNode;
        private ICalculationNode LeaderApprovalSigmoidNode;
        private ICalculationNode LeaderEnemiesSigmoidNode;

        protected override void InitializeExt()
        {
            base.InitializeExt();
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
            this.NegotiationDom = this.Game.Domains.Get<NegotiationDom>();

            this.AddUpdate("Politics.VassalageTutorial", AdvisorType.Standard, HouseRole.Administration);
        }

        protected override void EnableFeatures()
        {
            base.EnableFeatures();

            // The ruler and leader approval nodes are built with identical arguments, but as
            // separate instances, so each aggression tree holds and later removes its own node.
            this.RulerSigmoidNode = new LinearMapClamp(
                new PoliticalApprovalHeuristic(this.Game),
                -1,
                1,
                -2,
                2);
            this.LeaderApprovalSigmoidNode = new LinearMapClamp(
                new PoliticalApprovalHeuristic(this.Game),
                -1,
                1,
                -2,
                2);
            this.LeaderEnemiesSigmoidNode = new ThreePointMapClamp(
                new FactionNumEnemiesAnalysis(this.Game, "Actor"),
                -1,
                0.35f,
                1,
                -1.35f,
                0,
                0.65f
                );

            // Ruler aggression gets the approval node. Leader aggression gets both the approval
            // node and the enemies node, and leader stability gets a ConsiderReducingDirectVassals
            // node.
            this.Game.AI.RulerAI.Get<RulerAggression>().Sigmoid.AddChildNode(this.RulerSigmoidNode);
            this.Game.AI.LeaderAI.Get<LeaderAggression>().Sigmoid.AddChildNode(this.LeaderApprovalSigmoidNode);
            this.Game.AI.LeaderAI.Get<LeaderAggression>().Sigmoid.AddChildNode(this.LeaderEnemiesSigmoidNode);
            this.Game.AI.LeaderAI.Get<LeaderStability>().AddChildNode(new ConsiderReducingDirectVassals(this.Game, false));

            this.PoliticsDom.AddPlayerActionFactory(new FormVassalPlayerActionFactory(this.Game));
            this.PoliticsDom.AddPlayerActionFactory(new GrantIndependencePlayerActionFactory(this.Game));

            // Each factory added here has a matching RemoveFactory call in DisableFeatures; the
            // removal order differs, but each factory is removed by its type.
            this.NegotiationDom.AddFactory(new RevisedGiveSystemNegotiableFactory(this.Game));
            this.NegotiationDom.AddFactory(new GiveVassalNegotiableFactory(this.Game));
            this.NegotiationDom.AddFactory(new SurrenderFactionNegotiableFactory(this.Game));
            this.NegotiationDom.AddFactory(new VassalageNegotiableFactory(this.Game));

            this.Game.Domains.Get<SuggestionGenerator>().Add(this.PoliticsDom.VassalLimitSuggestions);
        }

        protected override void DisableFeatures()
        {
            base.DisableFeatures();
            // Base cleanup runs first, then each addition from EnableFeatures is undone. The
            // sigmoid removals use the stored instances, so EnableFeatures must have run for these
            // references to be set.
            this.Game.AI.RulerAI.Get<RulerAggression>().Sigmoid.Remove(this.RulerSigmoidNode);
            this.Game.AI.LeaderAI.Get<LeaderAggression>().Sigmoid.Remove(this.LeaderApprovalSigmoidNode);
            this.Game.AI.LeaderAI.Get<LeaderAggression>().Sigmoid.Remove(this.LeaderEnemiesSigmoidNode);
            this.Game.AI.LeaderAI.Get<LeaderStability>().Remove<ConsiderReducingDirectVassals>();
            this.PoliticsDom.RemovePlayerActionFactory<FormVassalPlayerActionFactory>();
            this.PoliticsDom.RemovePlayerActionFactory<GrantIndependencePlayerActionFactory>();

            this.NegotiationDom.RemoveFactory<RevisedGiveSystemNegotiableFactory>();
            this.NegotiationDom.RemoveFactory<GiveVassalNegotiableFactory>();
            this.NegotiationDom.RemoveFactory<VassalageNegotiableFactory>();
            this.NegotiationDom.RemoveFactory<SurrenderFactionNegotiableFactory>();

            this.Game.Domains.Get<SuggestionGenerator>().Remove(this.PoliticsDom.VassalLimitSuggestions);
        }
    }
}
