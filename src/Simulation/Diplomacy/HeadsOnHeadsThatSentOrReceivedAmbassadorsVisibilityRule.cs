/*
 * Keeps the heads of houses linked by ambassadors mutually aware of each other. EnsureCorrect
 * walks every enabled house and pairs its current head with the head of each house it sent an
 * ambassador to. The constructor also subscribes to legal and acting head changes. Both handlers
 * redo the pairing for the changed house in both directions: toward houses it sent ambassadors to,
 * and toward houses that installed ambassadors there.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy
{
	using Visibility.Rules;
	using Core.Events;
	using Telmetra.StarDynasties.Engine.DiplomacySys;

	internal class HeadsOnHeadsThatSentOrReceivedAmbassadorsVisibilityRule : VisibilityRule,
		DomainComponentModel.IEntityEventSubscriber<Core.Events.LegalHeadChangedEventArgs>,
		DomainComponentModel.IEntityEventSubscriber<Core.Events.ActingHeadChangedEventArgs>
	{
		public HeadsOnHeadsThatSentOrReceivedAmbassadorsVisibilityRule(Game game)
			: base(game)
		{
			this.CoreDom.EdgeChanges.LegalHeadChangedEvent.Subscribe(this);
			this.CoreDom.EdgeChanges.ActingHeadChangedEvent.Subscribe(this);
		}

		public override void EnsureCorrect()
		{
			foreach (House sendingHouse in this.Game.Galaxy.HouseList)
			{
				if (sendingHouse.IsEnabled)
				{
					// Only the sending side is walked here, and each link is still covered once,
					// from the house that sent the ambassador.
					foreach (House receivingHouse in sendingHouse.Get<HouseDiplomacy>().HousesToWhichAmbassadorSent)
					{
						this.VisibilityDom.EnsureMutualAwareness(sendingHouse.GetCurrentHead(), receivingHouse.GetCurrentHead());
					}
				}
			}
		}

		void DomainComponentModel.IEntityEventSubscriber<Core.Events.LegalHeadChangedEventArgs>.HandleEvent(DomainComponentModel.Entity entity, LegalHeadChangedEventArgs eventArgs)
		{
			HouseDiplomacy diplomacy = eventArgs.House.Get<HouseDiplomacy>();
			foreach (House receivingHouse in diplomacy.HousesToWhichAmbassadorSent)
			{
				this.VisibilityDom.EnsureMutualAwareness(eventArgs.House.GetCurrentHead(), receivingHouse.GetCurrentHead());
			}

			foreach (House sendingHouse in diplomacy.HousesThatInstalledAmbassadorsHere)
			{
				this.VisibilityDom.EnsureMutualAwareness(eventArgs.House.GetCurrentHead(), sendingHouse.GetCurrentHead());
			}
		}

		/// <summary>
		/// Mirrors the legal-head handler, so an acting-head change triggers the same re-pairing in
		/// both directions.
		/// </summary>
		void DomainComponentModel.IEntityEventSubscriber<Core.Events.ActingHeadChangedEventArgs>.HandleEvent(DomainComponentModel.Entity entity, ActingHeadChangedEventArgs eventArgs)
		{
			HouseDiplomacy diplomacy = eventArgs.House.Get<HouseDiplomacy>();
			foreach (House receivingHouse in diplomacy.HousesToWhichAmbassadorSent)
			{
				this.VisibilityDom.EnsureMutualAwareness(eventArgs.House.GetCurrentHead(), receivingHouse.GetCurrentHead());
			}

			foreach (House sendingHouse in diplomacy.HousesThatInstalledAmbassadorsHere)
			{
				this.VisibilityDom.EnsureMutualAwareness(eventArgs.House.GetCurrentHead(), sendingHouse.GetCurrentHead());
			}
		}
	}
}
