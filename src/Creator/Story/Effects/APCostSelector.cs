/*
 * Offers the five action-point cost levels as an editor selection of Cost values, pairing each
 * entry in APCostList with the label at the same position in SelectionOptions.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	class APCostSelector : StorySelectionNode<Cost>
	{

		private static List<Cost> APCostList = new List<Cost>
		{
			Cost.Free,
			Cost.AP_Trivial,
			Cost.AP_Small,
			Cost.AP_Medium,
			Cost.AP_Large
		};

		/// <summary>
		/// These labels keep the same order and count as APCostList, five each, so a new cost needs
		/// its label inserted at the same index.
		/// </summary>
		private static string[] SelectionOptions = new string[] {
			"Free",
			"Trivial",
			"Small",
			"Medium",
			"Large"
		};

		public APCostSelector()
			: base("AP Cost", null)
		{
		}

		protected override List<Cost> GetItemList()
		{			
			return APCostList;
		}

		protected override string[] GetSelectionOptions()
		{
			base.GetSelectionOptions();
			return SelectionOptions;
		}

	}
}
