/*
 * A tutorial stage, ordered after the roles tutorial and dependent on it, that switches the
 * children feature's player actions, AI decision nodes and suggestions on and off. InitializeExt
 * registers two updates and creates, once, two clamp nodes over house population comfort.
 * EnableFeatures wires those nodes and new decision nodes into the ruler and leader AI trees and
 * the ruling-member AI, and registers suggestions; DisableFeatures undoes the same steps. Most
 * nodes are removed by type, but the two clamp nodes are removed by reference, so those instances
 * are kept in fields across enable and disable calls.
 */
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using System.Reflection;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.AI;
using Telmetra.StarDynasties.Engine.ChildrenSys.Actions;
using Telmetra.StarDynasties.Engine.ChildrenSys;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys {
    [After(typeof(RolesTutorial))]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
        class ChildrenTutorial : Tutorial {
        /// <summary>
        /// Kept in fields because DisableFeatures removes these from the Sigmoid node by instance
        /// rather than by type.
        /// </summary>
        private LinearMapClamp RulerSigmoidNode;
        private LinearMapClamp LeaderSigmoidNode;
        protected override void InitializeExt() {
            this.AddDependency<RolesTutorial>();
            this.AddUpdate("Children.GrowingTutorialUpdate1");
            this.AddUpdate("Children.GrowingTutorialUpdate2");
            // The null checks keep the existing instances if InitializeExt runs again, so a later
            // removal still matches the node that was added.
            if (this.RulerSigmoidNode == null)
                this.RulerSigmoidNode = new LinearMapClamp(new HousePopulationComfort(this.Game), 1f, 0.5f, 0.5f, 0f);
            if (this.LeaderSigmoidNode == null)
                this.LeaderSigmoidNode = new LinearMapClamp(new HousePopulationComfort(this.Game), 1, 0.5f, 0.5f, 0f);
        }
        /// <summary>
        /// Each add here has a matching removal in DisableFeatures; a node added here without a
        /// removal there would stay active after the feature is disabled.
        /// </summary>
        protected override void EnableFeatures() {
            // Registers the children action factory on ChildrenDom; DisableFeatures removes it by
            // type.
            this.Game.Domains.Get<ChildrenDom>().AddPlayerActionFactory(new ChildrenActionsFactory(this.Game));
            //Request
            this.Game.AI.RulingMemberAI.AddChildNode(new ConsiderNextChildRequest(this.Game));
            //Ruler
            this.Game.AI.RulerAI.Get<RulerStability>().AddChildNode(new ConsiderNotHavingMoreChildren(this.Game));
            this.Game.AI.RulerAI.Get<RulerStability>().AddChildNode(new ShrinkLargeHouse(this.Game));
            // Unlike the other nodes, the clamp node goes under RulerBuild's Sigmoid child rather
            // than directly under RulerBuild.
            this.Game.AI.RulerAI.Get<RulerBuild>().Sigmoid.AddChildNode(this.RulerSigmoidNode);
            this.Game.AI.RulerAI.Get<RulerBuild>().AddChildNode(new ConsiderHavingMoreChildren(this.Game));
            this.Game.AI.RulerAI.Get<RulerBuild>().AddChildNode(new EnlargeSmallHouse(this.Game));
            this.Game.AI.RulerAI.Get<RulerPersonal>().AddChildNode(new ConsiderRevokingChildPermits(this.Game));
            //Leader
            this.Game.AI.LeaderAI.Get<LeaderStability>().AddChildNode(new ConsiderNotHavingMoreChildren(this.Game));
            // The leader tree receives the same node types as the ruler tree, each as a new
            // instance.
            this.Game.AI.LeaderAI.Get<LeaderStability>().AddChildNode(new ShrinkLargeHouse(this.Game));
            this.Game.AI.LeaderAI.Get<LeaderBuild>().Sigmoid.AddChildNode(this.LeaderSigmoidNode);
            this.Game.AI.LeaderAI.Get<LeaderBuild>().AddChildNode(new ConsiderHavingMoreChildren(this.Game));
            this.Game.AI.LeaderAI.Get<LeaderBuild>().AddChildNode(new EnlargeSmallHouse(this.Game));
            this.Game.AI.LeaderAI.Get<LeaderPersonal>().AddChildNode(new ConsiderRevokingChildPermits(this.Game));

            // ChildrenDom itself is registered as a suggestion source; the last step of
            // DisableFeatures removes it again.
            this.Game.Domains.Get<SuggestionGenerator>().Add(this.Game.Domains.Get<ChildrenDom>());
        }
        /// <summary>
        /// Mirrors EnableFeatures in the same order; the type-based Remove calls drop nodes by
        /// class, so they don't need the instances created at enable time.
        /// </summary>
        protected override void DisableFeatures() {
            this.Game.Domains.Get<ChildrenDom>().RemovePlayerActionFactory<ChildrenActionsFactory>();
            //Request
            this.Game.AI.RulingMemberAI.Remove<ConsiderNextChildRequest>();
            //Ruler
            this.Game.AI.RulerAI.Get<RulerStability>().Remove<ConsiderNotHavingMoreChildren>();
            this.Game.AI.RulerAI.Get<RulerStability>().Remove<ShrinkLargeHouse>();
            // Removal by reference, which relies on the field still holding the instance that was
            // added.
            this.Game.AI.RulerAI.Get<RulerBuild>().Sigmoid.Remove(this.RulerSigmoidNode);
            this.Game.AI.RulerAI.Get<RulerBuild>().Remove<ConsiderHavingMoreChildren>();
            this.Game.AI.RulerAI.Get<RulerBuild>().Remove<EnlargeSmallHouse>();
            this.Game.AI.RulerAI.Get<RulerPersonal>().Remove<ConsiderRevokingChildPermits>();
            //Leader
            this.Game.AI.LeaderAI.Get<LeaderStability>().Remove<ConsiderNotHavingMoreChildren>();
            this.Game.AI.LeaderAI.Get<LeaderStability>().Remove<ShrinkLargeHouse>();
            this.Game.AI.LeaderAI.Get<LeaderBuild>().Sigmoid.Remove(this.LeaderSigmoidNode);
            this.Game.AI.LeaderAI.Get<LeaderBuild>().Remove<ConsiderHavingMoreChildren>();
            this.Game.AI.LeaderAI.Get<LeaderBuild>().Remove<EnlargeSmallHouse>();
            this.Game.AI.LeaderAI.Get<LeaderPersonal>().Remove<ConsiderRevokingChildPermits>();

            this.Game.Domains.Get<SuggestionGenerator>().Remove(this.Game.Domains.Get<ChildrenDom>());
        }
    }
}
