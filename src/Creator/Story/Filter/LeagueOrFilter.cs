/*
 * Binds the generic OR filter to League entities, adding no behaviour of its own.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
	[UseReadableName("Are Any True For League (OR)")]
	class LeagueOrFilter : OrFilter<League>
	{
		public LeagueOrFilter()
			: base()
		{
		}
	}
}
