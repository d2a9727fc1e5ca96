/*
 * Keeps, for the galaxy, the set of tutorial types marked done, and persists it so a loaded game
 * knows which tutorials were seen. On start it replays tutorials with showing turned off, so their
 * features are enabled without opening updates. It then keeps a TutorialStartTurnTrigger on
 * whichever character is the player. Tutorial.Do and Undo report back through TrackChange, which
 * keeps the set in line with each tutorial's done state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial.Components
{
	#region Manager / Component
	[AttachOnCreate(typeof(Galaxy), false)]
	class TutorialTriggerManager : GalaxyComponent, IPersistable, IEntityEventSubscriber<PlayerCharacterChangedEventArgs>
	{
		private TutorialDom TutorialDom;
		
		#region Awake
		public override void OnAttach()
		{
			this.TutorialDom = this.Game.Domains.Get<TutorialDom>();
		}

		public override void OnCreate()
		{
			this.SeenTutorialList = new XList<Type>();
		}

		public override void OnStart()
		{
			// See which tutorials were already seen before the simulation began 
			// (e.g. loading from the simulation editor)
			bool isShowing = this.Game.IsShowingTutorial;
			// Showing stays off while replaying, so Do enables features but opens no updates; each
			// Do also calls TrackChange here. If tutorials were off to begin with, every tutorial
			// is done, which enables all features.
			this.Game.IsShowingTutorial = false;
			IList<Tutorial> tutorialList = this.TutorialDom.TutorialList;
			for (int i = 0; i < tutorialList.Count; i++)
			{
				if (!isShowing || this.SeenTutorialList.Contains(tutorialList[i].GetType()))
				{
					tutorialList[i].Do(null);
				}
			}
			this.Game.IsShowingTutorial = isShowing;

			// Make sure all future tutorial checks are performed on PlayerChangedEvent
			this.Game.Domains.Get<CoreDom>().PlayerManagement.PlayerCharacterChangedEvent.Subscribe(this);

			// Let the current player character check the tutorial stuff when at an appropriate moment
			if (this.Game.PlayerCharacter != null)
			{
				this.Game.PlayerCharacter.Add<TutorialStartTurnTrigger>();
			}
		}
		#endregion

		/// <summary>
		/// Moves the trigger so that only the current player character carries it; either side may
		/// be null, for example when there was no previous player.
		/// </summary>
		public void HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs)
		{
			// Shift the TutorialStartTurnTrigger to the new player
			if (eventArgs.PrevPlayerCharacter != null)
			{
				eventArgs.PrevPlayerCharacter.Remove<TutorialStartTurnTrigger>();
			}
			if (eventArgs.NewPlayerCharacter != null)
			{
				eventArgs.NewPlayerCharacter.Add<TutorialStartTurnTrigger>();
			}
		}

		[PersistableProperty]
		private IEnumerable<Type> SeenTutorialPersistence
		{
			// Null types are left out of the saved list.
			get { return this.SeenTutorialList.Where((Type t) => { return t != null; }); }
			set { this.SeenTutorialList = new XList<Type>(value); }
		}
		private XList<Type> SeenTutorialList;

		/// <summary>
		/// A done tutorial adds its type once; an undone one removes it, so Undo clears its seen
		/// mark.
		/// </summary>
		public void TrackChange(Tutorial tutorial)
		{
			Type tutorialType = tutorial.GetType();
			if (tutorial.IsDone)
			{
				if (!this.SeenTutorialList.Contains(tutorialType))
				{
					this.SeenTutorialList.Add(tutorialType);
				}
			}
			else
			{
				this.SeenTutorialList.Remove(tutorialType);
			}
		}

		public bool WasSeen(Type tutorialType)
		{
			return this.SeenTutorialList.Contains(tutorialType);
		}
	}
	#endregion
}
