/*
 * Attached to every StarSystem when it is created, this component builds value wrappers for the
 * system's current faction and ruling house. It also provides debug tooling. One action hands a
 * populated system to a target entity's faction through the CoreDom edge-change service. One
 * internal data view lists the system's nearby systems and whether each is in colonized space.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	[AttachOnCreate(typeof(StarSystem))]
	internal class StarSystemCore : StarSystemComponent, IDebugActionWithTargetFactory, IDebugGetDataFactory
	{
		public MaskedFactionOfStarSystem MaskedFaction { get; private set; }
		public MaskedRulingHouseOfStarSystem MaskedRulingHouse { get; private set; }

		#region AttachDetach

		public override void OnAttach()
		{
			base.OnAttach();

			//Init MaskedValues etc.
			this.MaskedFaction = new MaskedFactionOfStarSystem(this.StarSystem);
			// Both wrappers are created on attach, so they are null before attach.
			this.MaskedRulingHouse = new MaskedRulingHouseOfStarSystem(this.StarSystem);
		}
		#endregion

		//Debug
		#region Debug
		public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
		{
			Faction targetFaction = targetEntity.GetFaction();

			// The action is offered only when the target has a faction, that faction is not the
			// current owner, and the system is populated.
			if (targetFaction != null && this.StarSystem.Faction != targetFaction && this.StarSystem.IsPopulated())
				yield return new DebugAction("Core: Give to "+ targetFaction.GetName(true), () => { this.Game.Domains.Get<CoreDom>().EdgeChanges.ChangeFactionOfStarSystem(this.StarSystem, targetFaction, true); });
		}

		IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
		{
			// ShowNearby is passed as a delegate, so the text is built only when this data is
			// requested.
			yield return new DebugGetData("Core: Show Nearby", DebugVisibility.Internal, this.ShowNearby);
		}

		private LazyText ShowNearby()
		{
			LazyText output = LazyText.Get();
			// The proximity component on the same system supplies the nearby list.
			var nearbyComponent = this.StarSystem.Get<Telmetra.StarDynasties.Engine.ProximitySys.StarProximity>();

			// Appends one entry per nearby system, made of the system followed by its
			// IsInColonizedSpace flag. An empty list gives empty text.
			for (int index = 0; index < nearbyComponent.NearbySystemList.Count; index++)
				output.Append(nearbyComponent.NearbySystemList[index], ": IsInColonizedSpace = " + nearbyComponent.NearbySystemList[index].IsInColonizedSpace);

			return output;
		}
		#endregion

		#region MaskedFaction
		/// <summary>
		/// Supplies the wrapper's real value by reading the system's current Faction on each call.
		/// </summary>
		public class MaskedFactionOfStarSystem : MaskedEntityValue<StarSystem, Faction>
		{
			public MaskedFactionOfStarSystem(StarSystem starSystem) : base(starSystem)
			{

			}

			protected override Faction GetRealValue()
			{
				return this.Source.Faction;
			}
		}
		#endregion

		#region MaskedRulingHouse
		/// <summary>
		/// Supplies the wrapper's real value by reading the system's current RulingHouse on each
		/// call.
		/// </summary>
		public class MaskedRulingHouseOfStarSystem : MaskedEntityValue<StarSystem, House>
		{
			public MaskedRulingHouseOfStarSystem(StarSystem starSystem) : base(starSystem)
			{

			}

			protected override House GetRealValue()
			{
				return this.Source.RulingHouse;
			}
		}
		#endregion
	}
}
