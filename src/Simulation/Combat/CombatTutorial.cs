/*
 * Registers the combat tutorial after the claims tutorial. It depends on the war tutorial and
 * queues two updates delivered by the advisor holding the military house role.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat
{
    [After(typeof(Claims.ClaimsTutorial))]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    class CombatTutorial : Tutorial
    {
        protected override void InitializeExt()
        {
            AddDependency<Politics.Wars.WarTutorial>();
            AddUpdate("Combat.TutorialUpdate1", AdvisorType.Role, Roles.HouseRole.Military);
            AddUpdate("Combat.TutorialUpdate2", AdvisorType.Role, Roles.HouseRole.Military);
        }
    }
}
