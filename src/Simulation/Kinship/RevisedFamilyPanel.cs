/*
 * Family sub-panel shown for characters and ordered before the history panel. Each update sets the
 * title, tooltip and icon, and help text that names the character.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{

    [DomainComponentModel.Before(typeof (RevisedHistoryPanel))]
    [CanBeShownFor(typeof (Character))]
    class FamilyPanel : EntitySubPanelSubController
    {
        Character Character;
        public override void Initialize()
        {
        }

        protected override void Update(object entity)
        {
            SetTitle(LazyText.Get("Family"), Game.GetText("Panel.Family.Title.Tooltip",entity), "marriage");
            // The cast yields null when the entity is not a character.
            Character = entity as Character;
            SetHelpText(LazyText.Get("These are the individuals that you know that are related to ",Character));
        }
    }
}
