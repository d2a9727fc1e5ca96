using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Events;
using Telmetra.StarDynasties.Engine.Simulation.Roles;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Components
{
	/// <summary>
	/// This is the main class that handles the updates to members of the House
	/// based on their role within the household.
	/// It also generates new Acting Heads when there
	/// are no suitable characters to assign to the House.
	/// </summary>
	[AttachOnEnable(typeof (House), false)]
	[DetachOnDisable(true)]
	class HouseActingHeadManager :
		HouseComponent,
		IEntityEventSubscriber<LegalHeadChangedEventArgs>,
		IEntityEventSubscriber<ActingHeadChangedEventArgs>,
		IEntityEventSubscriber<CharacterHouseChangedEventArgs>,
		IEntityEventSubscriber<CharacterDiedEventArgs>,
		IEntityEventSubscriber<ArrestedEventArgs>,
		IEntityEventSubscriber<ReleasedEventArgs>,
		IEntityEventSubscriber<HouseMergePreEventArgs>
	{
		private CoreDom CoreDom;
		private PoliticsDom PoliticsDom;
		private PersonalDom PersonalDom;
		private KinshipDom KinshipDom;
		private EmotionDom EmotionDom;
		private RolesDom RolesDom;

		/// <summary>
		/// Read once per type load, so a parameter change takes effect only after reload.
		/// </summary>
		private static int MaxAgeGeneratedActing = Parameters.GetInt("ActingHeadEvent.MaxAgeGeneratedActing");

		/// <summary>
		/// Set when this house is the other house of a merge and never reset here; while true, no
		/// acting head is ever created for this house.
		/// </summary>
		private bool IsOtherHouseInMergeOperation;

		public override void OnAttach()
		{
			CoreDom = Game.Domains.Get<Simulation.Core.CoreDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			PersonalDom = Game.Domains.Get<PersonalDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
			EmotionDom = Game.Domains.Get<EmotionDom>();
			RolesDom = Game.Domains.Get<RolesDom>();
		}

		public override void OnStart()
		{
			House.Get<CharacterHouseChangedEvent>().Subscribe(this);
			House.Get<LegalHeadChangedEvent>().Subscribe(this);
			House.Get<ActingHeadChangedEvent>().Subscribe(this);
			House.Get<HouseMergePreEvent>().Subscribe(this);

			House.Get<ArrestedEvent>().Subscribe(this);
			House.Get<ReleasedEvent>().Subscribe(this);

			// Only the legal and acting heads are watched for death at start; members who join
			// later are subscribed through the house-change event.
			if (House.LegalHead != null)
			{
				SubscribeToCharacterEvents(House.LegalHead);
			}

			if (House.GetActingHead() != null)
			{
				SubscribeToCharacterEvents(House.GetActingHead());
			}
		}

		//------------------------------------------
		// Subscription Part
		//------------------------------------------

		//if irrelevant legal head gets the title, opens up a new acting head event, otherwise does nothing.
		public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevLegalHead != null)
			{
				UnsubscribeFromCharacterEvents(eventArgs.PrevLegalHead);
			}
			if (eventArgs.NewLegalHead != null)
			{
				SubscribeToCharacterEvents(eventArgs.NewLegalHead);
			}

			// Runs after the subscription swap so that any acting head chosen here is already
			// tracked by the new subscriptions.
			CheckSetActingHead();
		}

		//if irrelevant acting head gets promoted, generates a new event, otherwise does nothing
		public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevActingHead != null)
			{
				UnsubscribeFromCharacterEvents(eventArgs.PrevActingHead);
			}

			if (eventArgs.NewActingHead != null)
			{
				SubscribeToCharacterEvents(eventArgs.NewActingHead);
			}

			// The exclusion list from the event keeps characters that were just replaced from
			// being picked again.
			CheckSetActingHead(eventArgs.ExcludeCharList);
		}

		//if moved out of the house, removes the character from the house's roles, in case they were there
		public void HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevHouse == House)
			{
				UnsubscribeFromCharacterEvents(eventArgs.Character);

				if (House.GetActingHead() == eventArgs.Character)
				{
					// A character who leaves the house cannot keep acting for it, so the role is
					// cleared without picking a successor.
					CoreDom.EdgeChanges.ClearActingHead(House);
				}
			}

			if (eventArgs.NewHouse == House)
			{
				SubscribeToCharacterEvents(eventArgs.Character);
			}
		}

		void IEntityEventSubscriber<ArrestedEventArgs>.HandleEvent(Entity entity, ArrestedEventArgs eventArgs)
		{
			//if character is made a prisoner
			{
				if (House.LegalHead == eventArgs.Victim)
				{
					// An arrested legal head may no longer qualify, so this can start an acting
					// head appointment.
					CheckSetActingHead();
				}
				else if (House.GetActingHead() == eventArgs.Victim)
				{
					// Only clears the role; no replacement is sought until another event calls
					// CheckSetActingHead.
					CoreDom.EdgeChanges.ClearActingHead(House);
				}
			}
		}

		void IEntityEventSubscriber<ReleasedEventArgs>.HandleEvent(Entity entity, ReleasedEventArgs eventArgs)
		{
			//if character is released from prison
			{
				if (House.LegalHead == eventArgs.Character)
				{
					// A released legal head may qualify again, which ends the current acting
					// headship.
					CheckSetActingHead();
				}
			}
		}

		public void HandleEvent(Entity entity, CharacterDiedEventArgs eventArgs)
		{
			//if character died
			{
				// Compares the event entity rather than a character in the args, since the
				// subscription is made on each character.
				if (House.GetActingHead() == entity)
				{
					CoreDom.EdgeChanges.ClearActingHead(House);
				}
			}
		}

		public void HandleEvent(Entity entity, HouseMergePreEventArgs eventArgs)
		{
			// record if the other house in the merge operation is the 'House' of this component
			if (eventArgs.OtherHouse == House)
			{
				IsOtherHouseInMergeOperation = true;
			}
		}

		private void SubscribeToCharacterEvents(Character character)
		{
			character.Get<CharacterDiedEvent>().Subscribe(this);
		}

		private void UnsubscribeFromCharacterEvents(Character character)
		{
			// might throw an exception when someone with the dead event becomes removed (thus, send a null character). Thus, make sure its enabled
			if (character.IsEnabled)
			{
				character.Get<CharacterDiedEvent>().Unsubscribe(this);
			}
		}

		//------------------------------------------
		// Update Part
		//------------------------------------------

		//if legal head is back, acting head stops.
		public void CheckSetActingHead(IList<Character> excludeCharList = null)
		{
			if (excludeCharList == null)
			{
				// Lets callers pass null while the lookups below can call Contains without a null
				// check.
				excludeCharList = MemoryHelper.EmptyList<Character>();
			}

			if (House.LegalHead != null) //at least for now, there could be a house with no legal head
			{
				Character actingHead = House.GetActingHead();

				if (actingHead == null)
				{
					//just as for the creation of the Acting Head in the LegalHeadDiesUpdate, we need to also check whether or not this
					//House is being merged with another house in a house merge operation.  If the House is being merged, then we will
					//not engage into an Acting Head operation until after the House is merged.
					if (!PoliticsDom.Head.CanBeCurrentHead(House.LegalHead) && IsOtherHouseInMergeOperation == false)
					{
						FindAndSetActingHead(excludeCharList);
					}
				}
				else if (PoliticsDom.Head.CanBeCurrentHead(House.LegalHead))
				{
					string text;

					if (House.IsRuling())
					{
						text = House.IsLeading() ? "LegalHeadResumesUpdate.Leader" : "LegalHeadResumesUpdate.Ruler";
					}
					else
					{
						text = "LegalHeadResumesUpdate.Head";
					}

					var eventUpdate = Game.Events.OpenUpdate(text, StoryAbstraction.TightDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
					eventUpdate.SetLocation(House.HomeSystem);
					eventUpdate.AddRelatedCharacter(House.LegalHead, MinimumImportance.Medium, "LegalHead");
					eventUpdate.AddRelatedCharacter(actingHead, MinimumImportance.Medium, "ActingHead");
					eventUpdate.SetParameter("Faction", House.GetFaction());
					eventUpdate.SetParameter("StarSystem", House.HomeSystem);
					eventUpdate.SetParameter("House", House);

					// Cleared while the update is still open, so the change belongs to that story
					// event.
					CoreDom.EdgeChanges.ClearActingHead(House);

					Game.Events.CloseUpdate(eventUpdate);
				}
			}
		}


		public void FindAndSetActingHead(IList<Character> excludeCharList)
		{
			Character actingHead = IdentifyActingHead(excludeCharList);

			//generates new acting head, if there is no options
			if (actingHead == null)
			{
				//generate an Acting Head
				var chance = Game.Random.Next(2);

				// Fallback when no member qualifies: a fresh character between adult age and
				// MaxAgeGeneratedActing is created in this house, so an acting head always
				// results.
				actingHead =
					CoreDom.NodeChanges.CreateCharacter(
						PersonalDom.AdultAge, MaxAgeGeneratedActing, /*sex*/ chance == 0 ? BiologicalSex.Male : BiologicalSex.Female, (Character)null,
						(Character)null, House);
			}

			string text;

			if (House.IsRuling())
			{
				text = House.IsLeading() ? "SetActingHeadUpdate.Leader" : "SetActingHeadUpdate.Ruler";
			}
			else
			{
				text = "SetActingHeadUpdate";
			}

			var eventUpdate = Game.Events.OpenUpdate(text, StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			eventUpdate.SetLocation(House.HomeSystem);
			eventUpdate.AddRelatedCharacter(actingHead, MinimumImportance.Medium, "ActingHead");
			eventUpdate.AddRelatedCharacter(House.LegalHead, MinimumImportance.Medium, "LegalHead");

			//emotions to acting head
			EmotionDom.AddEventEmotion(eventUpdate, "BecomeActingHeadEmotion", actingHead, (List<ResponsibleParty>)null);

			// Set while the update is open, after the emotion is added, so both are recorded
			// against this event.
			CoreDom.EdgeChanges.SetActingHead(actingHead);

			Game.Events.CloseUpdate(eventUpdate);
		}

		/// <summary>
		/// Runs the process that identifies the next acting head, and returns it, without setting it to acting head of the house.
		/// </summary>
		/// <returns></returns>
		public Character IdentifyNextActingHead()
		{
			Character currentActingHead = House.GetActingHead();

			if (currentActingHead == null)
			{
				return IdentifyActingHead(MemoryHelper.EmptyList<Character>());
			}
			else
			{
				// Pooled list is returned on dispose; the result is a Character and never keeps a
				// reference to it.
				using (var excludeCharList = PooledList<Character>.Get(1))
				{
					excludeCharList.Add(currentActingHead);
					return IdentifyActingHead(excludeCharList);
				}
			}
		}

		/// <summary>
		/// Priority order: spouse in the same house, then the administration advisor, then council
		/// members, then any living member. Returns null when nobody qualifies.
		/// </summary>
		private Character IdentifyActingHead(IList<Character> excludeCharList)
		{
			// this house's spouse, if he/she is a blood relation and have not been executed.
			var result = PersonalDom.GetSpouse(House.LegalHead);

			// A spouse who married in from another house is skipped.
			if (result != null && result.House == House &&
			    !excludeCharList.Contains(result) &&
			    PoliticsDom.Head.CanBeCurrentHead(result))
			{
				return result;
			}

			//Promote position #1 advisor in Administration role
			Character currentHouseHead = RolesDom.GetCouncilMember(House, HouseRole.Administration);

			if (currentHouseHead != null && !excludeCharList.Contains(currentHouseHead) &&
			    PoliticsDom.Head.CanBeCurrentHead(currentHouseHead))
			{
				return currentHouseHead;
			}

			//promotes the old guard of the family, giving a preference for direct blood relatives of the legal head
			result = RolesDom.GetCouncilMembers(House)
				.Where(c => PoliticsDom.Head.CanBeCurrentHead(c) && !excludeCharList.Contains(c))
				.OrderBy(c => KinshipDom.GetKinDistanceBetween(House.LegalHead, c))
				.ThenBy(c => c.BirthDate.Tick)
				.FirstOrDefault(); //chooses the oldest // if more than one with the same age, chooses the first one it finds

			if (result != null)
			{
				return result;
			}

			//promotes any family member, giving preference to direct blood relatives of the legal head
			result = House.LivingMemberList.Where(
				c => c.IsAlive() && c != House.LegalHead && PoliticsDom.Head.CanBeCurrentHead(c) && !excludeCharList.Contains(c))
				.OrderBy(c => KinshipDom.GetKinDistanceBetween(House.LegalHead, c))
				.ThenBy(c => c.BirthDate.Tick)
				.FirstOrDefault(); //chooses the oldest // if more than one with the same age, chooses the first one it finds

			return result;
		}
	}
}
