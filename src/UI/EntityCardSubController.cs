/*
 * Shows an entity on a card control: the entity and an optional contrast character are turned into
 * views by the game's view manager and passed to the card controller together with an optional
 * world time.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.UI
{
    internal class EntityCardSubController : ControlSubController<IEntityCardController>, IEntityCardSubController
    {
        internal static readonly UISize DefaultSize = new UISize(144, 128);

        public EntityCardSubController(Game game, IPanelSubController parent, IEntityCardController controller)
            : base(game, parent, controller)
        {
        }

        public void Set(Entity entity, Character contrastCharacter = null, WorldTime atTime = null)
        {
            // Entities use GetEntityView rather than the typed GetView used for the contrast
            // character.
            Controller.Set(Game.ViewManager.GetEntityView(entity), Game.ViewManager.GetView<CharacterView>(contrastCharacter), atTime);
        }
    }
}
