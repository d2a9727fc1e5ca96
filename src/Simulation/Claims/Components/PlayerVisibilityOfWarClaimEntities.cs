/*
 * Whenever a character becomes legal or acting leader, this grants that character visibility of
 * every claim their faction is championing as attacker in its explicit wars. The same wars and
 * claims are then checked for the player character as an integrity check. Subscriptions to the two
 * leadership edge-change events are made once, in OnStart.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Components
{
	#region Using directives

	#endregion

	/// <summary>
	/// Part two of PlayerVisibilityOfClaimedEntities' lot - but this pair are kind of opposite, one MUST listen, the other is non-essential and thus should only be checked for integrity.
	/// </summary>
	[AttachOnEnable(typeof(Galaxy), true)]
	[ModifyInNextMajorRelease]
	internal class PlayerVisibilityOfWarClaimEntities : GalaxyComponent, IIntegrityChecker,
		IEntityEventSubscriber<LegalLeaderChangedEventArgs>,
		IEntityEventSubscriber<ActingLeaderChangedEventArgs>
	{
		public override void OnStart()
		{
			base.OnStart();

			CoreDom core = Game.Domains.Get<CoreDom>();
			core.EdgeChanges.LegalLeaderChangedEvent.Subscribe(this);
			core.EdgeChanges.ActingLeaderChangedEvent.Subscribe(this);
		}

		/// <summary>
		/// Reports nothing when there is no player character, player faction or FactionWars. Only
		/// wars the player's faction attacks with a championed claim are checked.
		/// </summary>
		void IIntegrityChecker.IntegrityCheck(IntegrityReport report)
		{
			if (Game.PlayerCharacter == null)
			{
				return;
			}

			Faction playerFaction = Game.PlayerCharacter.GetFaction();
			if (playerFaction == null)
			{
				return;
			}

			FactionWars wars = playerFaction.Get<FactionWars>();

			if (wars == null)
			{
				return;
			}

			foreach (War explicitWar in wars.ExplicitWars)
			{
				if (explicitWar.AttackingFaction == playerFaction && explicitWar.ChampionedClaim != null)
				{
					if (!explicitWar.ChampionedClaim.CheckChampionHasVisibility(Game.PlayerCharacter))
					{
						report.AddFailure(string.Format("Claim:{{{0}}}, Current Exerciser:{{{1}}} should be visible to the player ({2}) as they are at war championing it, but it isn't",
							explicitWar.ChampionedClaim, explicitWar.ChampionedClaim.CurrentExerciser, Game.PlayerCharacter));
					}
				}
			}
		}

		/// <summary>
		/// Only the incoming leader is handled. Visibility is only ever granted here, so the
		/// previous leader keeps whatever they had.
		/// </summary>
		void IEntityEventSubscriber<LegalLeaderChangedEventArgs>.HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs)
		{
			EnsureVisibility(eventArgs.NewLegalLeader);
		}

		void IEntityEventSubscriber<ActingLeaderChangedEventArgs>.HandleEvent(Entity entity, ActingLeaderChangedEventArgs eventArgs)
		{
			EnsureVisibility(eventArgs.NewActingLeader);
		}

		private void EnsureVisibility(Character character)
		{
			// A null or non-leader character is skipped, so a leadership event whose new holder
			// does not count as a leader grants nothing.
			if (character != null && character.IsLeader())
			{
				Faction leftFaction = character.GetFaction();
				FactionWars wars = leftFaction.Get<FactionWars>();
				if (wars == null)
				{
					return;
				}

				foreach (War explicitWar in wars.ExplicitWars)
				{
					// These are the same conditions the integrity check uses, so every claim it
					// expects to be visible is one this loop grants visibility of.
					if (explicitWar.AttackingFaction == leftFaction && explicitWar.ChampionedClaim != null)
					{
						explicitWar.ChampionedClaim.EnsureChampionHasVisibility(character);
					}
				}
			}
		}
	}
}
