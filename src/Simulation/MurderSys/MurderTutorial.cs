/*
 * Tutorial that turns on murder AI. It is ordered after the unrest tutorial, depends on the roles
 * tutorial and adds a security advisor update. Enabling it adds a ConsiderMurderingSomeonePersonal
 * node to five AI trees, and disabling it removes that node type from the same five.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest;
using Telmetra.StarDynasties.Engine.Simulation.Roles;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys
{
    [Obfuscation(Exclude=true, ApplyToMembers=false)]
    [After(typeof(UnrestTutorial))]
    internal class MurderTutorial : Tutorial
    {
        private MurderDom MurderDom;
        protected override void InitializeExt()
        {
            MurderDom = Game.Domains.Get<MurderDom>();
            AddDependency<RolesTutorial>();
            AddUpdate("Murder.TutorialUpdate", AdvisorType.Role, HouseRole.Security);
        }

        protected override void EnableFeatures()
        {
            // Leader and ruler AIs receive the node under their personal sub-nodes, while the
            // member, noble and ruling-member AIs receive it at their root. Each tree gets its own
            // instance.
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderPersonal>().AddChildNode(new ConsiderMurderingSomeonePersonal(Game));
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerPersonal>().AddChildNode(new ConsiderMurderingSomeonePersonal(Game));
            Game.AI.MemberAI.AddChildNode(new ConsiderMurderingSomeonePersonal(Game));
            Game.AI.NobleAI.AddChildNode(new ConsiderMurderingSomeonePersonal(Game));
            Game.AI.RulingMemberAI.AddChildNode(new ConsiderMurderingSomeonePersonal(Game));
        }

        protected override void DisableFeatures()
        {
            // Removal must mirror EnableFeatures tree by tree, or a node would stay active after
            // the feature is disabled.
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderPersonal>().Remove<ConsiderMurderingSomeonePersonal>();
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerPersonal>().Remove<ConsiderMurderingSomeonePersonal>();
            Game.AI.MemberAI.Remove<ConsiderMurderingSomeonePersonal>();
            Game.AI.NobleAI.Remove<ConsiderMurderingSomeonePersonal>();
            Game.AI.RulingMemberAI.Remove<ConsiderMurderingSomeonePersonal>();
        }
    }
}
