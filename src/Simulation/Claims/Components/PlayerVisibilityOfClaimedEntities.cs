using System.Linq;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Components
{
	#region Using directives

	#endregion

	/// <summary>
	/// This class, plus <see cref="PlayerVisibilityOfWarClaimEntities"/> are a kind of auto-servant thing that listens out for the player becoming authorised to champion anything that they weren't before - probably
	/// out of necessity due to mass exodus caused by player actions (fun, eh?) - and in so doing ensures that they have visibility of the faction or system being championed (which is necessary if they are to be
	/// able to exercise the claim over it).
	///
	/// If an integrity check finds something they can champion but haven't got visibility of, it means one of the event subscriptions/scenarios isn't being handled above (and it is expected to be).
	/// </summary>
	[AttachOnEnable(typeof(Galaxy), false)]
	internal class PlayerVisibilityOfClaimedEntities : GalaxyComponent, IIntegrityChecker,
	    IEntityEventSubscriber<PlayerHouseChangedEventArgs>, IEntityEventSubscriber<CharacterHouseChangedEventArgs>,
	    IEntityEventSubscriber<PlayerFactionChangedEventArgs>, IEntityEventSubscriber<SystemFactionChangedEventArgs>,
	    IEntityEventSubscriber<RulingHouseChangedEventArgs>,
	    IEntityEventSubscriber<PlayerLeagueChangedEventArgs>, IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
	    IEntityEventSubscriber<MasterFactionChangedEventArgs>, IEntityEventSubscriber<LegalHeadChangedEventArgs>,
	    IEntityEventSubscriber<ActingHeadChangedEventArgs>
	{
		/// <summary>
		/// Debug output here names each system or faction that becomes visible and the claim that
		/// caused it, so a failing integrity check can be matched against what the handlers
		/// actually did.
		/// </summary>
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof (PlayerVisibilityOfClaimedEntities));
		private CoreDom CoreDom;
		private VisibilityDom VisibilityDom;
		private ClaimsDom ClaimsDom;

		/// <summary>
		/// Domains are resolved once at attach time; every handler and the integrity check rely on
		/// these fields being set before OnStart runs.
		/// </summary>
		public override void OnAttach()
		{
			CoreDom = Game.Domains.Get<CoreDom>();
			VisibilityDom = Game.Domains.Get<VisibilityDom>();
			ClaimsDom = Game.Domains.Get<ClaimsDom>();
		}

		/// <summary>
		/// Subscriptions form a chain of house, then faction, then league, and each level is
		/// subscribed only when the level above is non-null. A player with no house therefore gets
		/// only the global player-change and head-change events until one of those handlers fills
		/// in the rest.
		/// </summary>
		public override void OnStart()
		{
			House playerHouse = Game.PlayerHouse;
			CoreDom.PlayerManagement.PlayerHouseChangedEvent.Subscribe(this);
			if (playerHouse != null)
			{
				// Subscribe to the player's house-change event.
				playerHouse.Get<CharacterHouseChangedEvent>().Subscribe(this);
			}

			Faction playerFaction = playerHouse == null ? null : playerHouse.GetFaction();

			CoreDom.PlayerManagement.PlayerFactionChangedEvent.Subscribe(this);
			if (playerFaction != null)
			{
				SubscribeToFactionEvents(playerFaction);
			}

			League playerLeague = playerFaction == null ? null : playerFaction.League;

			CoreDom.PlayerManagement.PlayerLeagueChangedEvent.Subscribe(this);
			if (playerLeague != null)
			{
				SubscribeToLeagueEvents(playerLeague);
			}

			// Initial setup
			if (Game.PlayerHouse != null)
			{
				// This subscribes the player's house to the same event a second time, after the
				// subscription made above.
				Game.PlayerHouse.Get<CharacterHouseChangedEvent>().Subscribe(this);
			}

			// And the cherry on the cake! A claim opportunity bestowed on anyone in the master branch of the player's family
			CoreDom.EdgeChanges.LegalHeadChangedEvent.Subscribe(this);
			CoreDom.EdgeChanges.ActingHeadChangedEvent.Subscribe(this);
		}

		/// <summary>
		/// Only claims the player can champion right now are checked. A hidden claimed entity here
		/// means some change reached the player without passing through one of the handlers below.
		/// </summary>
		public void IntegrityCheck(IntegrityReport report)
		{
			if (Game.PlayerCharacter != null)
			{
				foreach (Claim claim in ClaimsDom.Pressing.GetChampionableClaims(Game.PlayerCharacter))
				{
					if (!claim.IsClaimedEntityVisible)
					{
						report.AddFailure(string.Format("Claim:{{{0}}}, Current Exerciser:{{{1}}} should be visible to the player ({2}) as they can champion it, but it isn't",
							claim, claim.CurrentExerciser, Game.PlayerCharacter));
					}
				}
			}
		}

		/// <summary>
		/// The old house is unsubscribed with UnsubscribeSafe, so a previous house that was never
		/// subscribed does not stop the switch. The new house is subscribed before its members'
		/// claims are made visible.
		/// </summary>
		public void HandleEvent(Entity entity, PlayerHouseChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevPlayerHouse != null)
			{
				eventArgs.PrevPlayerHouse.Get<CharacterHouseChangedEvent>().UnsubscribeSafe(this);
			}

			if (eventArgs.NewPlayerHouse != null)
			{
				eventArgs.NewPlayerHouse.Get<CharacterHouseChangedEvent>().Subscribe(this);
				EnsureVisibilityOfHouseClaimedEntities(eventArgs.NewPlayerHouse);
			}
		}

		public void HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs)
		{
			// This reacts only when a character joins the player's house. Leaving the house grants
			// nothing and revokes nothing, because visibility is only ever added.
			if (eventArgs.NewHouse == Game.PlayerHouse)
			{
				// If the player character wasn't able to champion any of the claims before, this is their (rather unlikely) chance to now.

				EnsureVisibilityOfClaimedEntities(eventArgs.Character);
			}
		}

		public void HandleEvent(Entity entity, PlayerFactionChangedEventArgs eventArgs)
		{
			// Sub/unsub from events
			if (eventArgs.PrevPlayerFaction != null)
			{
				eventArgs.PrevPlayerFaction.Get<SystemFactionChangedEvent>().UnsubscribeSafe(this);
				foreach (StarSystem us in eventArgs.PrevPlayerFaction.SystemList)
				{
					// This uses plain Unsubscribe rather than UnsubscribeSafe, so it assumes every
					// system in the old faction was subscribed by SubscribeToFactionEvents or by a
					// system-faction change.
					us.Get<RulingHouseChangedEvent>().Unsubscribe(this);
				}
			}

			if (eventArgs.NewPlayerFaction != null)
			{
				SubscribeToFactionEvents(eventArgs.NewPlayerFaction);
				EnsureVisibilityOfFactionClaimedEntities(eventArgs.NewPlayerFaction);

				// League claims come into range only through the master faction, so joining a
				// non-master faction adds just that faction's own rulers.
				if (eventArgs.NewPlayerFaction.IsMasterFaction())
				{
					// And if their new faction is also the league master faction, that brings all league claims into range, loike.
					EnsureVisibilityOfLeagueClaimedEntities();
				}
			}
		}

		public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
		{
			// If the new faction is the player's faction, it's probably now of benefit to them if they are able to champion the system's ruling house (which is rather likely, what with being the ruling faction, &c)
			if (eventArgs.NewFaction == Game.PlayerHouse.GetFaction())
			{
				// Hooray! They're now the ruling faction. Look, they've got visibility of their own ruling house!
				EnsureVisibilityOfHouseClaimedEntities(eventArgs.StarSystem.RulingHouse);
				// And we need to watch out for subsequent ruling house changes.
				eventArgs.StarSystem.Get<RulingHouseChangedEvent>().Subscribe(this);
			}
			else
			{
				// No longer the ruling faction. Don't need to watch for new ruling houses, then.
				eventArgs.StarSystem.Get<RulingHouseChangedEvent>().Unsubscribe(this);
			}
		}

		/// <summary>
		/// Only systems ruled by the player's faction are subscribed, so any new ruling house here
		/// belongs to a system the player's faction holds.
		/// </summary>
		public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
		{
			if (eventArgs.NewRulingHouse != null)
			{
				EnsureVisibilityOfHouseClaimedEntities(eventArgs.NewRulingHouse);
			}
		}

		public void HandleEvent(Entity entity, PlayerLeagueChangedEventArgs eventArgs)
		{
			// Sub/unsub from events
			if (eventArgs.PrevPlayerLeague != null)
			{
				eventArgs.PrevPlayerLeague.Get<FactionLeagueChangedEvent>().UnsubscribeSafe(this);
				eventArgs.PrevPlayerLeague.Get<MasterFactionChangedEvent>().UnsubscribeSafe(this);
			}

			if (eventArgs.NewPlayerLeague != null)
			{
				SubscribeToLeagueEvents(eventArgs.NewPlayerLeague);
				// Their faction might now find it desirous of the power (power = visibility) over the claims within its new league
				// But only if their faction is the master faction.
				EnsureVisibilityOfLeagueClaimedEntities();
			}
		}

		public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
		{
			// If the player character is descended from the new master's stock, they now have permission to champion him.
			if (eventArgs.NewLegalHead != null && CoreDom.Traversal.IsMaster(Game.PlayerCharacter, eventArgs.NewLegalHead))
			{
				EnsureVisibilityOfClaimedEntities(eventArgs.NewLegalHead);
			}
		}

		public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
		{
			// As above.
			if (eventArgs.NewActingHead != null && CoreDom.Traversal.IsMaster(Game.PlayerCharacter, eventArgs.NewActingHead))
			{
				EnsureVisibilityOfClaimedEntities(eventArgs.NewActingHead);
			}
		}

		private void SubscribeToFactionEvents(Faction newPlayerFaction)
		{
			// Since their new faction might either lose or gain systems, we need to be sure to update visibility of those newly-owned-but-previously-ruled-by-others systems
			newPlayerFaction.Get<SystemFactionChangedEvent>().Subscribe(this);
			// Every system currently owned is subscribed so that a later change of ruling house
			// reveals the new rulers' claims. Systems gained later are added in the
			// SystemFactionChanged handler.
			foreach (StarSystem us in newPlayerFaction.SystemList)
			{
				us.Get<RulingHouseChangedEvent>().Subscribe(this);
			}
		}

		private void SubscribeToLeagueEvents(League newPlayerLeague)
		{
			// Since their new faction might turn master, bringing all league claims into play for them
			newPlayerLeague.Get<FactionLeagueChangedEvent>().Subscribe(this);
			newPlayerLeague.Get<MasterFactionChangedEvent>().Subscribe(this);
		}

		public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
		{
			// Our league has ended up with a new master, so bring all claims over it back into play!
			EnsureVisibilityOfLeagueClaimedEntities();
		}

		public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
		{
			// Moved to a new league - if that new league is the player's and the player's house is archon then the claims over it should be back in play!
			if (eventArgs.NewLeague == Game.PlayerHouse.GetLeague() && Game.PlayerHouse.IsArchon())
			{
				EnsureVisibilityOfFactionClaimedEntities(eventArgs.Faction);
			}
		}

		private void EnsureVisibilityOfHouseClaimedEntities(House house)
		{
			if (house != null)
			{
				foreach (Character us in house.LivingMemberList)
				{
					EnsureVisibilityOfClaimedEntities(us);
				}
			}
		}

		private void EnsureVisibilityOfClaimedEntities(Character character)
		{
			if (character != null)
			{
				CharacterClaims claims = character.Get<CharacterClaims>();

				// Ruling claims reveal only the claimed system. Leading claims also reveal every
				// system the claimed faction owns and every faction it holds master claims over,
				// because championing a faction brings all of these into play.
				foreach (RulingClaim rulingClaim in claims.RulingClaims)
				{
					GiveVisibilityOf(rulingClaim.ClaimedSystem, rulingClaim);
				}

				foreach (LeadingClaim leadingClaim in claims.LeadingClaims)
				{
					GiveVisibilityOf(leadingClaim.ClaimedFaction, leadingClaim);
					FactionClaims factionClaims = leadingClaim.ClaimedFaction.Get<FactionClaims>();
					foreach (OwningClaim owningClaim in factionClaims.OwningClaims)
					{
						GiveVisibilityOf(owningClaim.ClaimedSystem, leadingClaim);
					}
					foreach (MasterClaim masterClaim in factionClaims.MasterAsMasterClaims)
					{
						GiveVisibilityOf(masterClaim.ClaimedFaction, leadingClaim);
					}
				}
			}
		}

		private void EnsureVisibilityOfFactionClaimedEntities(Faction faction)
		{
			if (faction != null)
			{
				// Both the legal and the acting ruler are covered, since either can hold claims.
				// EnsureVisibilityOfClaimedEntities ignores a null ruler.
				foreach (StarSystem us in faction.SystemList)
				{
					EnsureVisibilityOfClaimedEntities(us.GetLegalRuler());
					EnsureVisibilityOfClaimedEntities(us.GetActingRuler());
				}
			}
		}

		private void EnsureVisibilityOfLeagueClaimedEntities()
		{
			// This dereferences the player house and its faction without null checks.
			Faction playerFaction = Game.PlayerHouse.GetFaction();			// Might break for unplayable factions

			if (playerFaction.League != null && playerFaction.IsMasterFaction())
			{
				foreach (Faction faction in playerFaction.League.FactionList)
				{
					EnsureVisibilityOfFactionClaimedEntities(faction);
				}
			}
		}

		private void GiveVisibilityOf(StarSystem starSystem, Claim contextClaim)
		{
			// IsVisible is queried only when debug logging is on, so the check adds no cost
			// otherwise. EnsureAwarenessOf is always called whether or not the entity was already
			// visible.
			if (Log.IsDebugEnabled && !VisibilityDom.IsVisible(starSystem))
			{
				Log.Debug("Giving player visibility of " + starSystem + " (because they could now champion " + contextClaim + ")");
			}

			VisibilityDom.EnsureAwarenessOf(starSystem);
		}

		private void GiveVisibilityOf(Faction faction, Claim contextClaim)
		{
			if (Log.IsDebugEnabled && !VisibilityDom.IsVisible(faction))
			{
				Log.Debug("Giving player visibility of " + faction + " (because they could now champion " + contextClaim + ")");
			}

			VisibilityDom.EnsureAwarenessOf(faction);
		}
	}
}
