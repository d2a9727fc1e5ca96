/*
 * Filters star systems by whether an installation of the chosen blueprint ID exists there and the
 * repair/abandon rules allow abandoning it. Both the check and the description go through the
 * installations domain. That domain is fetched when references refresh, so the refresh must run
 * with a game present before either method is used.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Filter
{
    internal class CanDoInstallationAbandonFilter : ComplexFilter<StarSystem>
    {
        private readonly StoryStringNode InstallationBlueprintIDNode;

        private InstallationsDom InstallationsDom;

        public CanDoInstallationAbandonFilter()
        {
            AddFixedChild(InstallationBlueprintIDNode = new StoryStringNode(StringPropertySize.Small, false, "Installation ID"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            if (Game != null)
            {
                InstallationsDom = Game.Domains.Get<InstallationsDom>();
            }
        }

        public override bool PassesFilter(StarSystem starSystem)
        {
            StarInstallations installations = starSystem.Get<StarInstallations>();
            if(installations != null)
            {
                Installation installation = installations.GetInstallation(InstallationBlueprintIDNode.GetValue());
                // A system fails in three ways: it has no installations component, it has no
                // installation of that blueprint, or CanAbandon refuses it.
                return installation != null && InstallationsDom.RepairAbandon.CanAbandon(installation);
            }

            return false;
        }

        public override string GetDescriptionScript()
        {
            InstallationBlueprintElement blueprint = InstallationsDom.Blueprints.GetBlueprint(InstallationBlueprintIDNode.GetValue());
            // A blueprint ID that matches nothing produces a null description.
            if (blueprint != null)
            {
                return Parameters.Format("Prediction.Filter.CanDoInstallationAbandon", "Installation", blueprint.InstallationName);
            }

            return null;
        }
    }
}
