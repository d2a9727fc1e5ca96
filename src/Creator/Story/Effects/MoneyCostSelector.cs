/*
 * Offers the six money cost levels, from Free through Exorbitant, as an editor selection of Cost
 * values, pairing each entry in MoneyCostList with the label at the same position in
 * SelectionOptions.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary>
	/// A selector node for choosing cost values for Money items
	/// </summary>
	class MoneyCostSelector : StorySelectionNode<Cost>
	{

		private static List<Cost> MoneyCostList = new List<Cost>
		{
			Cost.Free,
			Cost.Money_Trivial,
			Cost.Money_Small,
			Cost.Money_Medium,
			Cost.Money_Large,
			Cost.Money_Exorbitant
		};

		/// <summary>
		/// These labels keep the same order and count as MoneyCostList; unlike the action-point
		/// selector, this list has a sixth level, Exorbitant.
		/// </summary>
		private static string[] SelectionOptions = new string[] {
			"Free",
			"Trivial",
			"Small",
			"Medium",
			"Large",
			"Exorbitant"
		};

		public MoneyCostSelector()
			: base("Money Cost", null)
		{
		}

		protected override List<Cost> GetItemList()
		{
			return MoneyCostList;
		}

		protected override string[] GetSelectionOptions()
		{
			base.GetSelectionOptions();
			return SelectionOptions;
		}

	}
}
