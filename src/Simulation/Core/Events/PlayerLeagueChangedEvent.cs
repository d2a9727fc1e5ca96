/*
 * Tracks the league of the player's faction and publishes a change when it differs from the last
 * one reported. OnAttach caches CoreDom. OnStart subscribes to the galaxy's
 * PlayerFactionChangedEvent and to the current faction's FactionLeagueChangedEvent. A change comes
 * either from the player switching faction or from the player's faction switching league. Each
 * publish reaches CoreDom's player-management event first and then this event's own subscribers.
 */
#region

using System;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
	[AttachOnEnable(typeof (Galaxy), false)]
	internal class PlayerLeagueChangedEvent : EntityEvent<PlayerLeagueChangedEventArgs>,
	                                              IEntityEventSubscriber<PlayerFactionChangedEventArgs>,
	                                              IEntityEventSubscriber<FactionLeagueChangedEventArgs>
	{

		private static readonly ILog Log = LogManager.GetLogger(typeof (PlayerFactionChangedEvent));

		private CoreDom CoreDom;

		/// <summary>
		/// Last league published, or the league captured in OnStart. The next event reports it as
		/// its previous value.
		/// </summary>
		private League CurrentLeague;

		public override void OnAttach()
		{
			CoreDom = Game.Domains.Get<CoreDom>();
		}

		public override void OnStart()
		{
			Game.Galaxy.Get<PlayerFactionChangedEvent>().Subscribe(this);
			if (Game.PlayerHouse != null)
			{
				CurrentLeague = Game.PlayerHouse.GetLeague();
				Game.PlayerHouse.GetFaction().Get<FactionLeagueChangedEvent>().Subscribe(this);
			}
		}

		/// <summary>
		/// Moves the league subscription from the previous faction to the new one. For example,
		/// switching from faction A in league L to faction B also in L publishes nothing; if B is
		/// in league M, the event goes from L to M. Losing the faction publishes null only if a
		/// league was being tracked.
		/// </summary>
		public void HandleEvent(Entity entity, PlayerFactionChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevPlayerFaction != null)
			{
				eventArgs.PrevPlayerFaction.Get<FactionLeagueChangedEvent>().Unsubscribe(this);
			}
			if (eventArgs.NewPlayerFaction == null)
			{
				if (CurrentLeague != null)
				{
					PublishEvent(null);
				}
			}
			else
			{
				eventArgs.NewPlayerFaction.Get<FactionLeagueChangedEvent>().Subscribe(this);
				if (eventArgs.NewPlayerFaction.League != CurrentLeague)
				{
					PublishEvent(eventArgs.NewPlayerFaction.League);
				}
			}
		}

		public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
		{
			// Forwarded without comparing against CurrentLeague.
			PublishEvent(eventArgs.NewLeague);
		}

		private void PublishEvent(League newLeague)
		{
			// ToStringSafe is used because either league may be null here.
			if(Log.IsDebugEnabled) Log.Debug("Player league changed from {" + CurrentLeague.ToStringSafe() + "} to {" + newLeague.ToStringSafe() + "}, firing event");
			League oldLeague = CurrentLeague;
			CurrentLeague = newLeague;
			var eventArg = new PlayerLeagueChangedEventArgs(oldLeague, newLeague);
			CoreDom.PlayerManagement.PlayerLeagueChangedEvent.Publish(eventArg);
			Publish(eventArg);
		}

	}

	internal class PlayerLeagueChangedEventArgs
	{

		public readonly League PrevPlayerLeague;
		public readonly League NewPlayerLeague;

		public PlayerLeagueChangedEventArgs(League prevPlayerLeague, League newPlayerLeague)
		{
			PrevPlayerLeague = prevPlayerLeague;
			NewPlayerLeague = newPlayerLeague;
		}

		public override string ToString()
		{
			return "PlayerLeagueChangedEvent - {" + PrevPlayerLeague + "} -> {" + NewPlayerLeague + "}";
		}

	}
}
