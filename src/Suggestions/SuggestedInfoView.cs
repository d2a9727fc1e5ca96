/*
 * Holds one suggested entry for display. The entity is mapped to its view at construction, and the
 * info type sequence is copied into a list, so later changes to the source sequence don't show
 * here.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Suggestions
{
	public class SuggestedInfoView
	{
		public readonly Views.Views.EntityView EntityView;

		private readonly List<Type> InfoList;

		internal SuggestedInfoView(Game game, SuggestedInfo suggestedInfo)
		{
			EntityView = game.ViewManager.GetEntityView(suggestedInfo.Entity);
			InfoList = suggestedInfo.InfoSequence.ToList();
		}

		public IEnumerable<Type> InfoSequence { get { return InfoList; } }
	}
}
