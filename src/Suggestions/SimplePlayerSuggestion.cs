/*
 * Builds a player suggestion from an icon text element and a list of suggested entries. The icon
 * is either passed in, or assembled from an image id, a colour, a tooltip and an optional entity
 * that the game's view manager maps to its view. The entries are copied into a list once, and each
 * enumeration of SuggestedInfos wraps them in new view objects.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Suggestions
{
	internal class SimplePlayerSuggestion : IPlayerSuggestion
	{
		private readonly Game Game;
		private readonly List<SuggestedInfo> SuggestedInfoList;

		public ITextElement Icon
		{
			get; private set;
		}
		public IEnumerable<SuggestedInfoView> SuggestedInfos
		{
			get { return SuggestedInfoList.Select(i => new SuggestedInfoView(Game, i)); }
		}

		internal SimplePlayerSuggestion(Game game, ITextElement icon, params SuggestedInfo[] info)
		{
			Game = game;
			Icon = icon;
			SuggestedInfoList = info.ToList();
		}
		internal SimplePlayerSuggestion(Game game, string imageID, RGBColor color, LazyText tooltipText, object entity, params SuggestedInfo[] info)
			: this(game, new SimpleTextElement("Icon", new SimpleImageRef(imageID, color), MapToView(game, entity), tooltipText), info)
		{ }
		/// <summary>
		/// Passes null as the entity, so the icon is built from the view manager's
		/// GetEntityView(null).
		/// </summary>
		internal SimplePlayerSuggestion(Game game, string imageID, RGBColor color, LazyText tooltipText, params SuggestedInfo[] info)
			: this(game, imageID, color, tooltipText, null, info)
		{ }

		private static object MapToView(Game game, object entity)
		{
			return game.ViewManager.GetEntityView(entity);
		}
	}
}
