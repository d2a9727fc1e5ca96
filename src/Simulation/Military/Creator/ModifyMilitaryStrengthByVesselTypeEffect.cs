/*
 * Story effect that adds a fixed amount to one vessel type's fleet strength for each house in a
 * linked list. Its three fixed children supply the houses, the vessel type and an amount limited
 * to -100 through 100. OnRefsUpdated caches the MilitaryDom that Do relies on whenever the game
 * reference changes. The scratch HouseList is filled from the link at the start of Do and cleared
 * at the end.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
	class ModifyMilitaryStrengthByVesselTypeEffect : Telmetra.StarDynasties.Engine.Creator.Story.Effects.StoryNodeEffect
	{
		#region Fields
		private List<House> HouseList = new List<House>();

		private Telmetra.StarDynasties.Engine.Creator.Story.StoryNumberNode Amount;
		private Telmetra.StarDynasties.Engine.Creator.Story.Context.ListLink<House> HouseListLink;
		private Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<Vessel> VesselSelector;

		private MilitaryDom MilitaryDom;
		#endregion

		#region Initialization
		public				ModifyMilitaryStrengthByVesselTypeEffect()
			: base(null, null)
		{
			Ordering = Telmetra.StarDynasties.Engine.Creator.Story.Effects.StoryNodeEffectOrdering.Earlier;

			this.AddFixedChild(this.HouseListLink = new Telmetra.StarDynasties.Engine.Creator.Story.Context.ListLink<House>("House(s)"));
			this.AddFixedChild(this.VesselSelector = new Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<Vessel>(null, null));
			this.AddFixedChild(this.Amount = new Telmetra.StarDynasties.Engine.Creator.Story.StoryNumberNode("Amount", 0.0f, -100.0f, 100.0f));
		}
		#endregion

		protected override void OnRefsUpdated()
		{
			if (this.Game != null)
				this.MilitaryDom = this.Game.Domains.Get<MilitaryDom>();
			else
				this.MilitaryDom = null;
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			this.HouseListLink.Get(this.HouseList);
			for (int i = 0; i < this.HouseList.Count; i++)
			{
				FleetStrength deltaStrength = this.GetDeltaStrength();

				FleetStrength strength = this.MilitaryDom.GetStrength(HouseList[i]);
				strength += deltaStrength;
				this.MilitaryDom.SetStrength(HouseList[i], strength.ToReal());
			}
			this.HouseList.Clear();
		}
		private FleetStrength			GetDeltaStrength()
		{
			Vessel vessel = this.VesselSelector.GetSelectedItem();
			float amount = this.Amount.GetValue();

			// Only the slot matching the selected vessel gets the amount and the other two are
			// zero; for example, Interceptor with 20 gives (0, 20, 0).
			return new FleetStrength(vessel == Vessel.Bomber ? amount : 0.0f, vessel == Vessel.Interceptor ? amount : 0.0f, vessel == Vessel.Frigate ? amount : 0.0f);
		}

		/// <summary>
		/// Returns null when no house list is linked. Otherwise it formats the prediction text,
		/// using the vessel's enum value as an index into VesselElementList to get the icon ID and
		/// its hex color.
		/// </summary>
		public override string GetDescriptionScript()
		{
			if (this.HouseListLink.HasValue == true)
			{
				Vessel vessel = this.VesselSelector.GetSelectedItem();

				return Parameters.Format("Prediction.Effect.ModifyMilitaryStrengthByVesselType", "Amount", this.Amount.GetValue(),
					"VesselCol", Telmetra.StarDynasties.Engine.Simulation.Military.MilitaryDom.VesselElementList[(int)vessel].Image.Color.ToHex(),
					"VesselImageID", Telmetra.StarDynasties.Engine.Simulation.Military.MilitaryDom.VesselElementList[(int)vessel].Image.ID,
					"HouseList", this.HouseListLink.GetDescriptionScript());
			}
			return null;
		}
	}
}
