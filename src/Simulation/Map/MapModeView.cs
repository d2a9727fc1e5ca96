/*
 * Adapts an IMapMode for the view layer. Each method unwraps the StarSystemView or FactionView to
 * its model and forwards the call. The focus view becomes its model cast to Entity, and null is
 * passed when focus is null or its model is not an Entity, so the map mode receives models rather
 * than view objects.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Views.Views;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Map {
    public class MapModeView {
        private readonly IMapMode MapMode;
        public ITextElement Icon {
            get { return MapMode.Icon; }
        }
        /// <summary>
        /// Internal constructor, so outside code cannot create these views and receives them
        /// already built around a map mode.
        /// </summary>
        internal MapModeView(IMapMode mapMode) {
            this.MapMode = mapMode;
        }
        /// <summary>
        /// Both colors come back through out parameters that the map mode fills.
        /// </summary>
        public void GetColors(StarSystemView starSystem, out RGBColor color, out RGBColor contrastColor, EntityView focus) {
            MapMode.GetColors(starSystem.StarSystem, out color, out contrastColor, focus == null ? null : focus.Model as Entity);
        }
        public LazyText GetTooltip(StarSystemView starSystem, EntityView focus) {
            return MapMode.GetTooltip(starSystem.StarSystem, focus == null ? null : focus.Model as Entity);
        }
        public IEnumerable<ITextElement> GetIcons(StarSystemView starSystem, EntityView focus) {
            return MapMode.GetIcons(starSystem.StarSystem, focus == null ? null : focus.Model as Entity);
        }
        public RGBColor GetBorderColor(FactionView faction, bool forceVisibility, EntityView focus) {
            return MapMode.GetBorderColor(faction.Faction, forceVisibility, focus == null ? null : focus.Model as Entity);
        }
        public LazyText GetText(StarSystemView starSystem, EntityView focus) {
            return MapMode.GetText(starSystem.StarSystem, focus == null ? null : focus.Model as Entity);
        }
    }
}
