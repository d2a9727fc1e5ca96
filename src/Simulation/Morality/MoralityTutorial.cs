/*
 * A tutorial ordered after EconomyTutorial that queues one standard advisor update for the
 * Administration role. While its features are enabled, it offers a Justice sub-panel, with a
 * balance icon and tooltip key, on character entities. Disabling the features removes that panel
 * factory again.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    [Obfuscation(Exclude=true, ApplyToMembers=false)]
    [After(typeof(EconomyTutorial))]
    internal class MoralityTutorial : Tutorial
    {
        protected override void InitializeExt()
        {
            AddUpdate("Morality.TutorialUpdate1", AdvisorType.Standard, HouseRole.Administration);
        }
        protected override void EnableFeatures()
        {
            base.EnableFeatures();

            // The predicate limits the Justice panel to Character entities.
            Game.UIManager.AddEntitySubPanelFactory(
                typeof(JusticePanel),
                "Justice",
                (e) => e is Character,
                "balance",
                "Panel.Justice.Button.Tooltip");

        }
        protected override void DisableFeatures()
        {
            base.DisableFeatures();
            Game.UIManager.RemoveSubPanelFactory<JusticePanel>();
        }
    }
}
