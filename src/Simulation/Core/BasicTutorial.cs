/*
 * Registers the steps of a tutorial: when the base tutorial initializes, two advisor updates are
 * added, both shown by a standard advisor under the house administration role.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core
{

    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class BasicTutorial : Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial.Tutorial
    {
        /// <summary>
        /// Both entries use the same advisor type and role, so they differ only by their identifier
        /// keys.
        /// </summary>
        protected override void InitializeExt()
        {
            AddUpdate("BasicTutorialUpdate1", Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial.Tutorial.AdvisorType.Standard, Telmetra.StarDynasties.Engine.Simulation.Roles.HouseRole.Administration);
            AddUpdate("BasicTutorialUpdate2", Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial.Tutorial.AdvisorType.Standard, Telmetra.StarDynasties.Engine.Simulation.Roles.HouseRole.Administration);
        }
        public BasicTutorial() {}
    }
}
