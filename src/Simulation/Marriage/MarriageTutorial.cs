/*
 * Switches the marriage and romance features on and off as a tutorial stage. Initializing it
 * registers two advisor updates. Enabling it attaches player action factories, AI decision nodes,
 * a suggestion source and a negotiation factory to the game, and disabling it detaches each of
 * them again. EnableFeatures and DisableFeatures mirror each other entry for entry, so anything
 * added to one needs a matching removal in the other. InitializeExt must run first, because both
 * rely on the domains and sigmoid nodes it stores.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.RomanceSys.Actions;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Marriage.AI;
using Telmetra.StarDynasties.Engine.Simulation.Marriage.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Marriage.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Suggestions;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage
{
    /// <summary>
    /// Declares that this tutorial comes after BasicTutorial in the domain component model.
    /// </summary>
    [After(typeof(BasicTutorial)), Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class MarriageTutorial : Tutorial
    {
        private MarriageDom MarriageDom;
        private RomanceDom RomanceDom;
        /// <summary>
        /// Kept as fields because DisableFeatures removes these nodes from the build sigmoids by
        /// instance, whereas the other AI nodes are removed by type.
        /// </summary>
        private ThreePointMapClamp RulerSigmoidNode;
        private ThreePointMapClamp LeaderSigmoidNode;

        protected override void InitializeExt()
        {
            MarriageDom = Game.Domains.Get<MarriageDom>();
            RomanceDom = Game.Domains.Get<RomanceDom>();
            AddUpdate("MarriageTutorialUpdate1", AdvisorType.Standard, HouseRole.Administration);
            AddUpdate("MarriageTutorialUpdate2", AdvisorType.Standard, HouseRole.Administration);
            // The ruler and leader nodes take identical arguments but are separate instances, one
            // per sigmoid, each scoring NumUnmarriedCloseKin for the "Actor" parameter.
            RulerSigmoidNode = new ThreePointMapClamp(new NumUnmarriedCloseKin( Game, "Actor"), 0, 1, 3, 0, 0.5f, 1);
            LeaderSigmoidNode = new ThreePointMapClamp(new NumUnmarriedCloseKin(Game, "Actor"), 0, 1, 3, 0, 0.5f, 1);
            
        }

        protected override void EnableFeatures()
        {
            // Divorce consideration goes to the member and ruling member AIs and to ruler and
            // leader aggression. Each attachment gets a fresh node instance.
            MarriageDom.AddPlayerActionFactory(new MarriageActionsFactory(Game));
            Game.AI.MemberAI.AddChildNode(new ConsiderAskingForDivorce(Game));
            Game.AI.RulingMemberAI.AddChildNode(new ConsiderAskingForDivorce(Game));
            // The stored node is attached here so that the same object can be found and removed
            // later.
            Game.AI.RulerAI.Get<RulerBuild>().Sigmoid.AddChildNode(RulerSigmoidNode);
            Game.AI.RulerAI.Get<RulerAggression>().AddChildNode(new ConsiderDivorcingSpouse(Game));
            Game.AI.RulerAI.Get<RulerAggression>().AddChildNode(new ConsiderDivorcingEachMember(Game));
            Game.AI.LeaderAI.Get<LeaderBuild>().Sigmoid.AddChildNode(LeaderSigmoidNode);
            Game.AI.LeaderAI.Get<LeaderAggression>().AddChildNode(new ConsiderDivorcingEachMember(Game));
            Game.AI.LeaderAI.Get<LeaderAggression>().AddChildNode(new ConsiderDivorcingSpouse(Game));
            // MarriageDom itself is registered as a suggestion source. The romance factories and
            // the romance-proposal node for five AI trees follow.
            Game.Domains.Get<SuggestionGenerator>().Add(MarriageDom);
            RomanceDom.AddPlayerActionFactory(new SuggestIllicitRomancePlayerActionFactory(Game));
            RomanceDom.AddPlayerActionFactory(new EndRomancePlayerActionFactory(Game));
            Game.AI.LeaderAI.Get<LeaderPersonal>().AddChildNode(new ConsiderMakingRomanceProposals(Game));
            Game.AI.RulerAI.Get<RulerPersonal>().AddChildNode(new ConsiderMakingRomanceProposals(Game));
            Game.AI.MemberAI.AddChildNode(new ConsiderMakingRomanceProposals(Game));
            Game.AI.RulingMemberAI.AddChildNode(new ConsiderMakingRomanceProposals(Game));
            Game.AI.NobleAI.AddChildNode(new ConsiderMakingRomanceProposals(Game));
            // The hand-in-marriage negotiable factory is added last and is also removed last in
            // DisableFeatures.
            Game.Domains.Get<NegotiationDom>().AddFactory(new HandInMarriageNegotiableFactory(Game));
        }

        protected override void DisableFeatures()
        {
            // Undoes EnableFeatures in the same order. Factories and most nodes are removed by
            // type, and the two sigmoid nodes by the references kept from InitializeExt.
            MarriageDom.RemovePlayerActionFactory<MarriageActionsFactory>();
            Game.AI.MemberAI.Remove<ConsiderAskingForDivorce>();
            Game.AI.RulingMemberAI.Remove<ConsiderAskingForDivorce>();
            Game.AI.RulerAI.Get<RulerBuild>().Sigmoid.Remove(RulerSigmoidNode);
            Game.AI.RulerAI.Get<RulerAggression>().Remove<ConsiderDivorcingSpouse>();
            Game.AI.RulerAI.Get<RulerAggression>().Remove<ConsiderDivorcingEachMember>();
            Game.AI.LeaderAI.Get<LeaderBuild>().Sigmoid.Remove(LeaderSigmoidNode);
            Game.AI.LeaderAI.Get<LeaderAggression>().Remove<ConsiderDivorcingEachMember>();
            Game.AI.LeaderAI.Get<LeaderAggression>().Remove<ConsiderDivorcingSpouse>();
            Game.Domains.Get<SuggestionGenerator>().Remove(MarriageDom);
            RomanceDom.RemovePlayerActionFactory<SuggestIllicitRomancePlayerActionFactory>();
            RomanceDom.RemovePlayerActionFactory<EndRomancePlayerActionFactory>();
            Game.AI.LeaderAI.Get<LeaderPersonal>().Remove<ConsiderMakingRomanceProposals>();
            Game.AI.RulerAI.Get<RulerPersonal>().Remove<ConsiderMakingRomanceProposals>();
            Game.AI.MemberAI.Remove<ConsiderMakingRomanceProposals>();
            Game.AI.RulingMemberAI.Remove<ConsiderMakingRomanceProposals>();
            Game.AI.NobleAI.Remove<ConsiderMakingRomanceProposals>();
            Game.Domains.Get<NegotiationDom>().RemoveFactory<HandInMarriageNegotiableFactory>();
        }
    }
}
