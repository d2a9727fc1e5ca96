/*
 * A map display mode: for each star system it gives fill and contrast colours, a tooltip, icons
 * and text, and for each faction a border colour, all relative to a focus entity.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Map
{
    internal interface IMapMode
    {
        Text.ITextElement Icon { get; }

        /// <summary>
        /// Colours come back through out parameters rather than a return value, so one call yields
        /// both.
        /// </summary>
        void GetColors([NotNull] StarSystem starSystem, [UsedImplicitly] out RGBColor color,
                       [UsedImplicitly] out RGBColor contrastColor, Entity focus);

        /// <summary>
        /// Tooltip, icons and text may each be null, so callers must handle a system with nothing
        /// to show.
        /// </summary>
        [CanBeNull, UsedImplicitly]
        LazyText GetTooltip([NotNull] StarSystem starSystem, Entity focus);

        [Pure, CanBeNull, UsedImplicitly]
        System.Collections.Generic.IEnumerable<ITextElement> GetIcons([NotNull] StarSystem starSystem, Entity focus);

        [UsedImplicitly]
        RGBColor GetBorderColor([NotNull] Faction faction, bool forceVisibility, Entity focus);

        [Pure, CanBeNull, UsedImplicitly]
        LazyText GetText([NotNull] StarSystem starSystem, Entity focus);
    }
}
