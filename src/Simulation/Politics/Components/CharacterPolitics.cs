/*
 * Offers a debug action on a character that moves them into the house of the chosen target entity.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Components
{
	[AttachOnEnable(typeof(Character), false)]
	[DetachOnDisable]
	internal class CharacterPolitics : CharacterComponent, IDebugActionWithTargetFactory
	{
		#region Public/Base Overrides

		public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
		{
			// When the target has no house, the iterator yields nothing and no action is offered.
			House targetHouse = targetEntity.GetHouse();

			if (targetHouse != null)
			{
				yield return new DebugAction("Core: Move to " + targetHouse.GetName(true),
					() => Game.Domains.Get<PoliticsDom>().House.ChangeHouse(Character, targetHouse, null));
			}
		}

		#endregion
	}
}
