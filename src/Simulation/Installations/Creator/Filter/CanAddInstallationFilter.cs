/*
 * Filters star systems by whether an installation of the blueprint ID entered in its single child
 * node could be added there. The installations domain is fetched when references refresh, and it
 * is later needed to turn that ID into a display name for the filter's description.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Filter
{
    internal class CanAddInstallationFilter : ComplexFilter<StarSystem>
    {
        private readonly StoryStringNode InstallationBlueprintIDNode;

        private InstallationsDom InstallationsDom;

        public CanAddInstallationFilter()
        {
            AddFixedChild(InstallationBlueprintIDNode = new StoryStringNode(StringPropertySize.Small, false, "Installation ID"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // GetDescriptionScript depends on this lookup having run while a game was present.
            if (Game != null)
            {
                InstallationsDom = Game.Domains.Get<InstallationsDom>();
            }
        }

        public override bool PassesFilter(StarSystem starSystem)
        {
            StarInstallations installations = starSystem.Get<StarInstallations>();
            // A system without an installations component fails the filter instead of throwing.
            return installations != null && installations.CanAddInstallation(InstallationBlueprintIDNode.GetValue());
        }

        public override string GetDescriptionScript()
        {
            InstallationBlueprintElement blueprint = InstallationsDom.Blueprints.GetBlueprint(InstallationBlueprintIDNode.GetValue());
            // An ID that matches no blueprint produces a null description.
            if (blueprint != null)
            {
                return Parameters.Format("Prediction.Filter.CanAddInstallation", "Installation", blueprint.InstallationName);
            }

            return null;
        }
    }
}
