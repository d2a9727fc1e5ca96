/*
 * Adds a diplomacy advisor tutorial that shows one update from the advisor in the diplomacy house
 * role. It turns no features on or off. It runs after the rebellion tutorial and depends on both
 * that tutorial and the roles tutorial.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using System.Reflection;
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys {
    [After(typeof (RebellionTutorial))]
  [Obfuscation(Exclude = true, ApplyToMembers = false)]
  internal class DiplomacyTutorial : Tutorial {
    private DiplomacyDom DiplomacyDom;
        protected override void InitializeExt() {
      this.DiplomacyDom = this.Game.Domains.Get<DiplomacyDom>();
      this.AddDependency<RebellionTutorial>();
      this.AddDependency<RolesTutorial>();
      this.AddUpdate("Diplomacy.TutorialUpdate1", Tutorial.AdvisorType.Role, HouseRole.Diplomacy);
    }
    /// <summary>
    /// Both feature hooks are left empty, because this tutorial gates nothing.
    /// </summary>
    protected override void EnableFeatures() {
    }
    protected override void DisableFeatures() {
    }
  }
}
