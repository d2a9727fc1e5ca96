using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Persistence;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Components
{
	/// <summary>
	/// Attached to every house on creation, this component holds the acting head's own wealth so
	/// the house treasury and the person's money stay apart.
	/// </summary>
	[AttachOnCreate(typeof(House), true)]
	internal class ActingWealthTransfer
		: HouseComponent
		, IPersistable
		, IEntityEventSubscriber<ActingHeadChangedEventArgs>
	{
		/// <summary>
		/// Wealth the current acting head had before taking office, given back when he leaves;
		/// persisted so a reload mid-reign still returns it.
		/// </summary>
		[PersistableField]
		private float PersonalWealthOfActingHead;

		#region implemented abstract members of HouseComponent

		public override void OnStart()
		{
			base.OnStart ();
			House.Get<ActingHeadChangedEvent> ().Subscribe (this);
		}

		#endregion


		#region IEntityEventSubscriber implementation

		/// <summary>
		/// Order matters: the old holder is emptied before the new one is filled, so the treasury
		/// is moved, never doubled, even when both are the same character.
		/// </summary>
		void IEntityEventSubscriber<ActingHeadChangedEventArgs>.HandleEvent (
			Entity entity, ActingHeadChangedEventArgs eventArgs)
		{
			// collect the treasury of the previous acting head
			//(or of the previous legal head if this is the first acting head)
			float amount = 0f;
			if (eventArgs.PrevActingHead != null)
			{
				var cEco = eventArgs.PrevActingHead.Get<CharacterEconomy> ();
				amount = cEco.Wealth;
				// Zeroing before adding back leaves him only his starting wealth; whatever he
				// earned or spent in office stays with the treasury.
				cEco.SetWealth (0f);

				// ... and give the old acting head his personal wealth back,
				// with which he started the reign
				cEco.AddWealth (PersonalWealthOfActingHead);
			}
			else
			{
				// First acting head: the treasury sits with the legal head, who has no stored
				// personal wealth to keep, so he ends with nothing.
				var legalHead = House.LegalHead;
				if (legalHead == null)
					throw new InvalidOperationException ("The acting head of a house is " +
					                                     "being changed while it has no legal head");

				var cEco = legalHead.Get<CharacterEconomy> ();
				amount = cEco.Wealth;
				cEco.SetWealth (0f);
			}
			// now give the collected treasury to the new acting head
			// ... or if the title is now empty, to the legal head
			// ... of course, also remember his personal wealth
			if (eventArgs.NewActingHead != null)
			{
				var cEco = eventArgs.NewActingHead.Get<CharacterEconomy> ();
				// Overwrites the stored value, which is safe only because the previous holder was
				// paid back above.
				PersonalWealthOfActingHead = cEco.Wealth;
				cEco.SetWealth (0f);
				cEco.AddWealth (amount);
			}
			else
			{
				// Title left empty: the treasury returns to the legal head, added on top of
				// whatever he holds.
				var legalHead = House.LegalHead;
				if (legalHead == null)
					throw new InvalidOperationException ("The acting head of a house is " +
					                                     "being changed while it has no legal head");

				var cEco = legalHead.Get<CharacterEconomy> ();
				cEco.AddWealth (amount);
			}
		}

		#endregion
	}
}
