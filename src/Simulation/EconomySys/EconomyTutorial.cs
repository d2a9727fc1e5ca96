/*
 * Switches the economy features on and off as one tutorial step. It is ordered after
 * ChildrenTutorial and depends on RolesTutorial. InitializeExt prepares the domain reference, an
 * advisor update and two calculation nodes. EnableFeatures then hooks tax management into the
 * leader stability AI and adds the Accounts panel, the tax-level player action, both build
 * sigmoids, the money negotiation factory and the suggestion generator. DisableFeatures undoes
 * each of those seven hooks.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.EconomySys.Actions;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    [After(typeof(ChildrenTutorial))]
    [System.Reflection.Obfuscation(ApplyToMembers = false, Exclude = true)]
    class EconomyTutorial : Tutorial
    {
        EconomyDom EconomyDom;

        /// <summary>
        /// Kept in a field because DisableFeatures removes the node by instance, so it must be the
        /// same object that EnableFeatures added.
        /// </summary>
        ICalculationNode RulerSigmoidNode;

        ICalculationNode LeaderSigmoidNode;

        protected override void InitializeExt()
        {
            EconomyDom = Game.Domains.Get<EconomyDom>();

            AddDependency<RolesTutorial>();

            AddUpdate("Economy.TutorialUpdate1", AdvisorType.Role, HouseRole.Administration);

            // Built only while still null, so a repeated InitializeExt keeps the instance that may
            // already be attached to the sigmoid.
            if (RulerSigmoidNode == null)
            {
                RulerSigmoidNode = new ThreePointMapClamp(
                    new InfrastructureLevelCalc(Game, "Actor"),
                    1f,
                    5f,
                    10f,
                    1f,
                    0f,
                    -0.5f);
            }

            if (LeaderSigmoidNode == null)
            {
                // Uses the same mapping arguments as the ruler node, wrapped in a Sum with a
                // single child.
                LeaderSigmoidNode =
                    new Sum(
                    new ThreePointMapClamp(new InfrastructureLevelCalc(Game, "Actor"), 1f, 5f, 10f, 1f, 0f, -0.5f));
            }
        }

        protected override void EnableFeatures()
        {
            Game.AI.LeaderAI.Get<LeaderStability>().AddChildNode(new ManageTaxLevel(Game));

            // The Accounts sub-panel appears only for houses. It is limited to the player's own
            // house unless debug mode is on.
            Game.UIManager.AddEntitySubPanelFactory(
                typeof(AccountsPanel), "Accounts", e => (e is House) && (Game.Debug.IsDebugMode || ((House)e).IsPlayerHouse()),
                "icon_money", "Panel.Accounts.Button.Tooltip");

            EconomyDom.AddPlayerActionFactory(new SetTaxLevelPlayerActionFactory(Game));

            Game.AI.RulerAI.Get<RulerBuild>().Sigmoid.AddChildNode(RulerSigmoidNode);

            Game.Domains.Get<NegotiationDom>().AddFactory(new RevisedGiveMoneyNegotiableFactory(Game));

            Game.AI.LeaderAI.Get<LeaderBuild>().Sigmoid.AddChildNode(LeaderSigmoidNode);
            
            Game.Domains.Get<SuggestionGenerator>().Add(EconomyDom);
        }

        /// <summary>
        /// Must mirror EnableFeatures. A hook added there without a matching removal here would
        /// stay active after the economy is disabled.
        /// </summary>
        protected override void DisableFeatures()
        {
            Game.AI.LeaderAI.Get<LeaderStability>().Remove<ManageTaxLevel>();

            Game.UIManager.RemoveSubPanelFactory<AccountsPanel>();

            EconomyDom.RemovePlayerActionFactory<SetTaxLevelPlayerActionFactory>();

            Game.AI.RulerAI.Get<RulerBuild>().Sigmoid.Remove(RulerSigmoidNode);

            Game.Domains.Get<NegotiationDom>().RemoveFactory<RevisedGiveMoneyNegotiableFactory>();

            Game.AI.LeaderAI.Get<LeaderBuild>().Sigmoid.Remove(LeaderSigmoidNode);
            
            Game.Domains.Get<SuggestionGenerator>().Remove(EconomyDom);
        }
    }
}
