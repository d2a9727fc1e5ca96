/*
 * Lets parsed text resolve a trait by its Text value through a "traitIcon" delegate on the game's
 * parsing manager.
 */
using System;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits
{
	class TraitParserExtensions
	{
		Dictionary<string, Trait> Map = new Dictionary<string, Trait>();

		public TraitParserExtensions(Game game, IList<Trait> traitList)
		{
			for (int i = 0; i < traitList.Count; i++)
			{
				// Traits sharing a Text value overwrite each other, so the last one wins.
				Map[traitList[i].Text] = traitList[i];
			}

			game.ParsingManager.AddDelegate("traitIcon", new Func<string, object>(traitIcon));
		}

		object traitIcon(string traitName)
		{
			Trait trait = null;
			// An unknown name leaves trait null, so the delegate returns null rather than
			// throwing.
			Map.TryGetValue(traitName, out trait);
			return trait;
		}
	}
}
