/*
 * Keeps a character's claims: ruling claims on star systems and leading claims on factions, each
 * in its own persisted list, plus a combined list of both that OnAttach rebuilds from the typed
 * lists. Adding or removing a claim updates three things together: the typed list, the combined
 * list and the claim component on the claimed system or faction. It then publishes a change event
 * both on this component and through the claims domain. OnAttach must run before claims change,
 * since it fetches the domains used for publishing and debug actions and creates the masked view
 * of leading claims. Query methods search the lists linearly and return None or null when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Components
{
	[AttachOnCreate(typeof(Character), false), DetachOnDisable(false)]
	internal class CharacterClaims : CharacterClaimChangedEvent, IDebugActionFactory, IDebugActionWithTargetFactory, ITrimmable, IPersistable, IIntegrityChecker
	{
		/// <summary>
		/// A view of leading claims as faction and strength pairs, built from LeadingClaimList;
		/// SetLeadingClaimMasked edits this view, not the real claims. It stays null until OnAttach
		/// runs.
		/// </summary>
		public IList<MaskedClaim> MaskedLeadingClaimList { get; private set; }

		/// <summary>
		/// The setter copies the given sequence into a new list, so loading replaces the list
		/// instead of sharing the caller's collection; the getter returns the live list.
		/// </summary>
		[PersistableProperty]
		public IEnumerable<RulingClaim> RulingClaims
		{
			get
			{
				return this.RulingClaimList;
			}
			set
			{
				this.RulingClaimList = new List<RulingClaim>(value);
			}
		}

		[PersistableProperty]
		public IEnumerable<LeadingClaim> LeadingClaims
		{
			get
			{
				return this.LeadingClaimList;
			}
			set
			{
				this.LeadingClaimList = new List<LeadingClaim>(value);
			}
		}

		/// <summary>
		/// Returns a read-only wrapper, so callers must go through the add and remove methods to
		/// change claims.
		/// </summary>
		public IList<CharacterClaim> AllClaimList
		{
			get
			{
				return this._AllClaimList.AsReadOnly();
			}
		}

		private Character Character
		{
			get
			{
				return this.Entity as Character;
			}
		}

		/// <summary>
		/// Only the typed lists are persisted, so the combined list is rebuilt here from them,
		/// ruling claims first.
		/// </summary>
		public override void OnAttach()
		{
			this.Emotion = this.Game.Domains.Get<EmotionDom>();
			this.ClaimsDom = this.Game.Domains.Get<Telmetra.StarDynasties.Engine.Claims.ClaimsDom>();
			this.VisibilityDom = this.Game.Domains.Get<VisibilityDom>();

			foreach (RulingClaim rulingClaim in this.RulingClaimList)
			{
				this._AllClaimList.Add(rulingClaim);
			}

			foreach (LeadingClaim leadingClaim in this.LeadingClaimList)
			{
				this._AllClaimList.Add(leadingClaim);
			}

			this.MaskedLeadingClaimList = new CharacterClaims.MaskedLeadingClaims(this.Game, this);
		}

		/// <summary>
		/// Once the base trim has run, a disabled component detaches itself from its character.
		/// </summary>
		public override void Trim()
		{
			base.Trim();

			if (!base.IsEnabled)
			{
				this.Detach();
			}
		}

		/// <summary>
		/// Reports two kinds of failure: a disabled component that still holds claims, and a null
		/// entry in the combined list.
		/// </summary>
		public void IntegrityCheck(IntegrityReport report)
		{
			if (!base.IsEnabled)
			{
				if (this.RulingClaimList.Count != 0 || this.LeadingClaimList.Count != 0)
				{
					report.AddFailure(this.Character.ToString() + " is disabled but still has associated claims");
				}
			}

			if (this._AllClaimList.Contains(null))
			{
				report.AddFailure(this.Character.ToString() + " is tracking null claims");
			}
		}

		/// <summary>
		/// A single debug action that calls EnsureAwarenessOf for every claimed system and every
		/// claimed faction.
		/// </summary>
		public IEnumerable<DebugAction> GetDebugActions()
		{
			yield return new DebugAction("Claims: Get visibility of claimed", 
				DebugVisibility.Internal,
				new Action(() =>
			{
				foreach (var item in this.RulingClaimList)
				{
					this.VisibilityDom.EnsureAwarenessOf(item.ClaimedSystem);
				}

				foreach (var item in this.LeadingClaimList)
				{
					this.VisibilityDom.EnsureAwarenessOf(item.ClaimedFaction);
				}

			}));

		}

		/// <summary>
		/// The target may yield both a star system and a faction, so up to two groups of actions
		/// are produced. With no claim, the action gives a Weak claim. With a claim, it offers
		/// Weaken, and offers Strengthen only while the claim is Weak. The claim is looked up when
		/// the actions are enumerated, so each lambda acts on that claim object even if it is
		/// removed later.
		/// </summary>
		public IEnumerable<DebugAction> GetDebugActions(DomainComponentModel.Entity targetEntity)
		{
			StarSystem targetStarSystem = targetEntity.GetStarSystem();

			if (targetStarSystem != null)
			{
				var rulingClaim = this.GetRulingClaim(targetStarSystem);

				if (rulingClaim == null)
				{
					yield return new DebugAction("Claims: Give Baron Claim: " + targetStarSystem.GetName(true), new Action(() =>
					{
						this.AddRulingClaim(targetStarSystem, Telmetra.StarDynasties.Engine.Claims.ClaimStrength.Weak);
					}));

				}
				else
				{
					yield return new DebugAction("Claims: Weaken Baron Claim: " + targetStarSystem.GetName(true), new Action(() =>
					{
						rulingClaim.Weaken();
					}));

					if (rulingClaim.Strength == Telmetra.StarDynasties.Engine.Claims.ClaimStrength.Weak)
					{
						yield return new DebugAction("Claims: Strengthen Baron Claim: " + targetStarSystem.GetName(true), new Action(() =>
						{
							rulingClaim.Strengthen();
						}));
					}
				}
			}

			Faction targetFaction = targetEntity.GetFaction();

			if (targetFaction != null)
			{
				var leadingClaim = this.GetLeadingClaim(targetFaction);

				if (leadingClaim == null)
				{
					yield return new DebugAction("Claims: Give Duke Claim: " + targetFaction.GetName(true), new Action(() =>
					{
						this.AddLeadingClaim(targetFaction, Telmetra.StarDynasties.Engine.Claims.ClaimStrength.Weak);
					}));
				}
				else
				{
					yield return new DebugAction("Claims: Weaken Duke Claim: " + targetFaction.GetName(true), new Action(() =>
					{
						leadingClaim.Weaken();
					}));

					if (leadingClaim.Strength == ClaimStrength.Weak)
					{
						yield return new DebugAction("Claims: Strengthen Duke Claim: " + targetFaction.GetName(true), new Action(() =>
						{
							leadingClaim.Strengthen();
						}));

					}
				}
			}
		}

		/// <summary>
		/// None is ignored. A new claim is registered with the claimed system's StarSystemClaims
		/// and announced. An existing weaker claim gets a single Strengthen call, not repeated
		/// until it reaches claimStrength, and an equal or stronger claim is left alone; no event
		/// is published in either of these cases. For example, an existing Weak claim asked for a
		/// stronger strength is strengthened exactly once.
		/// </summary>
		public void AddRulingClaim(StarSystem claimedSystem, ClaimStrength claimStrength)
		{
			if (claimStrength != ClaimStrength.None)
			{
				RulingClaim rulingClaim = this.GetRulingClaim(claimedSystem);

				if (rulingClaim == null)
				{
					rulingClaim = new RulingClaim(this.Game, this.Character, claimedSystem, claimStrength);
					this.RulingClaimList.Add(rulingClaim);
					this._AllClaimList.Add(rulingClaim);
					rulingClaim.ClaimedSystem.Get<StarSystemClaims>().AddRulingClaimLocal(rulingClaim);

					this.PublishCharacterClaimChangedEvent(rulingClaim);
				}
				else
				{
					if (rulingClaim.Strength < claimStrength)
					{
						rulingClaim.Strengthen();
					}
				}
			}
		}

		/// <summary>
		/// Only a claim present in this character's list is unregistered and announced; removing it
		/// twice or passing another character's claim does nothing.
		/// </summary>
		public void RemoveRulingClaim(RulingClaim claim)
		{
			if (this.RulingClaimList.Remove(claim))
			{
				this._AllClaimList.Remove(claim);
				claim.ClaimedSystem.Get<StarSystemClaims>().RemoveRulingClaimLocal(claim);

				this.PublishCharacterClaimChangedEvent(claim);
			}
		}

		/// <summary>
		/// Returns the first claim on the system; AddRulingClaim keeps at most one claim per
		/// system.
		/// </summary>
		public RulingClaim GetRulingClaim(StarSystem claimedSystem)
		{
			for (int i = 0; i < this.RulingClaimList.Count; i++)
			{
				RulingClaim rulingClaim = this.RulingClaimList[i];

				if (rulingClaim.ClaimedSystem == claimedSystem)
				{
					return rulingClaim;
				}
			}

			return null;
		}

		public ClaimStrength GetRulingClaimStrength(StarSystem claimedSystem)
		{
			RulingClaim rulingClaim = this.GetRulingClaim(claimedSystem);

			if (rulingClaim != null)
			{
				return rulingClaim.Strength;
			}
			else
			{
				return ClaimStrength.None;
			}
		}

		/// <summary>
		/// Edits only the masked view. None removes the faction's entry; any other strength
		/// replaces it with a new pair, since MaskedClaim is immutable. A faction with no entry is
		/// added unless the strength is None. The loop stops at the first matching entry.
		/// </summary>
		public void SetLeadingClaimMasked(Faction claimedFaction, ClaimStrength claimStrength)
		{
			for (int i = 0; i < this.MaskedLeadingClaimList.Count; i++)
			{
				if (this.MaskedLeadingClaimList[i].Claimed == claimedFaction)
				{
					if (claimStrength == ClaimStrength.None)
					{
						this.MaskedLeadingClaimList.RemoveAt(i);
					}
					else
					{
						this.MaskedLeadingClaimList[i] = new MaskedClaim(claimedFaction, claimStrength);
					}

					return;
				}
			}

			if (claimStrength != ClaimStrength.None) this.MaskedLeadingClaimList.Add(new MaskedClaim(claimedFaction, claimStrength));
		}

		/// <summary>
		/// Follows the same rules as AddRulingClaim, with the new claim registered on the faction's
		/// FactionClaims.
		/// </summary>
		public void AddLeadingClaim(Faction claimedFaction, ClaimStrength claimStrength)
		{
			if (claimStrength != ClaimStrength.None)
			{
				LeadingClaim leadingClaim = this.GetLeadingClaim(claimedFaction);

				if (leadingClaim == null)
				{
					leadingClaim = new LeadingClaim(this.Game, this.Character, claimedFaction, claimStrength);
					this.LeadingClaimList.Add(leadingClaim);
					this._AllClaimList.Add(leadingClaim);
					leadingClaim.ClaimedFaction.Get<FactionClaims>().AddLeadingClaimLocal(leadingClaim);

					this.PublishCharacterClaimChangedEvent(leadingClaim);
				}
				else
				{
					if (leadingClaim.Strength < claimStrength)
					{
						leadingClaim.Strengthen();
					}
				}
			}
		}

		/// <summary>
		/// Follows the same rules as RemoveRulingClaim, unregistering the claim from the faction's
		/// FactionClaims.
		/// </summary>
		public void RemoveLeadingClaim(LeadingClaim claim)
		{
			if (this.LeadingClaimList.Remove(claim))
			{
				this._AllClaimList.Remove(claim);
				claim.ClaimedFaction.Get<FactionClaims>().RemoveLeadingClaimLocal(claim);

				this.PublishCharacterClaimChangedEvent(claim);
			}
		}

		public LeadingClaim GetLeadingClaim(Faction claimedFaction)
		{
			for (int i = 0; i < this.LeadingClaimList.Count; i++)
			{
				LeadingClaim leadingClaim = this.LeadingClaimList[i];

				if (leadingClaim.ClaimedFaction == claimedFaction)
				{
					return leadingClaim;
				}
			}

			return null;
		}

		/// <summary>
		/// Reads the masked view, so the result can differ from GetLeadingClaimStrength once
		/// SetLeadingClaimMasked has changed an entry.
		/// </summary>
		public ClaimStrength GetLeadingClaimStrengthMasked(Faction claimedFaction)
		{
			for (int i = 0; i < this.MaskedLeadingClaimList.Count; i++)
			{
				MaskedClaim masked = this.MaskedLeadingClaimList[i];

				if (masked.Claimed == claimedFaction)
				{
					return masked.Strength;
				}
			}

			return ClaimStrength.None;
		}

		public ClaimStrength GetLeadingClaimStrength(Faction claimedFaction)
		{
			LeadingClaim leadingClaim = this.GetLeadingClaim(claimedFaction);

			if (leadingClaim != null)
			{
				return leadingClaim.Strength;
			}
			else
			{
				return ClaimStrength.None;
			}
		}

		/// <summary>
		/// Leaves out a ruler's claim on their home system and, for a leader, the claim on the led
		/// faction. For example, a ruler leading faction F, with ruling claims on home system S and
		/// system T and leading claims on F and G, gets T and G. The result is lazy: the filters
		/// run against the lists as they are when enumerated, while the home system and faction are
		/// read at call time.
		/// </summary>
		public IEnumerable<Claim> GetUnusedClaims()
		{
			if (this.Character.IsRuler())
			{
				var ruledSystem = this.Character.GetHomeSystem();

				if (this.Character.IsLeader())
				{
					Faction ledFaction = this.Character.GetFaction();

					return Enumerable.Concat(RulingClaimList.Where(c => c.ClaimedSystem != ruledSystem).Cast<Claim>(),
						LeadingClaimList.Where(c => c.ClaimedFaction != ledFaction).Cast<Claim>());
				}
				else
				{
					return Enumerable.Concat(RulingClaimList.Where(c => c.ClaimedSystem != ruledSystem).Cast<Claim>(),
						LeadingClaimList.Cast<Claim>());
				}
			}
			else
			{
				return Enumerable.Concat(RulingClaimList.Cast<Claim>(),
					LeadingClaimList.Cast<Claim>());
			}
		}

		/// <summary>
		/// Lazily yields the character's own ruling and leading claims. Then, only for a current
		/// character who leads a faction, it yields that faction's owning claims and the claims
		/// where the faction is master.
		/// </summary>
		public IEnumerable<Claim> GetClaimsWhereController()
		{
			foreach (RulingClaim rulingClaim in this.RulingClaimList)
			{
				yield return rulingClaim;
			}

			foreach (LeadingClaim leadingClaim in this.LeadingClaimList)
			{
				yield return leadingClaim;
			}

			if ((Entity as Character).IsCurrent() == true && (Entity as Character).IsLeader())
			{
				FactionClaims masterFactionClaims = this.Character.GetFaction().Get<FactionClaims>();

				foreach (OwningClaim owningClaim in masterFactionClaims.OwningClaims)
				{
					yield return owningClaim;
				}

				foreach (MasterClaim masterClaim in masterFactionClaims.MasterAsMasterClaims)
				{
					yield return masterClaim;
				}
			}
		}

		/// <summary>
		/// Both publishes share one args object, which the using block disposes right after them,
		/// so subscribers must not keep it past the call.
		/// </summary>
		private void PublishCharacterClaimChangedEvent(Claim claim)
		{
			using (CharacterClaimChangeEventArgs eventArgs = CharacterClaimChangeEventArgs.Get(this.Character, claim))
			{
				this.Publish(eventArgs);
				ClaimsDom.CharacterClaimChangedEvent.Publish(eventArgs);
			}
		}

		private List<RulingClaim> RulingClaimList = new List<RulingClaim>();

		private List<LeadingClaim> LeadingClaimList = new List<LeadingClaim>();

		private PooledEnumeratorList<CharacterClaim> _AllClaimList = new PooledEnumeratorList<CharacterClaim>();

		private EmotionDom Emotion;

		private Telmetra.StarDynasties.Engine.Claims.ClaimsDom ClaimsDom;

		private VisibilityDom VisibilityDom;

		public const int MaxExpectedClaims = 471;

		/// <summary>
		/// Supplies the base masked list with the live leading claims: their count, each entry as a
		/// faction and strength pair, and a fill that copies all of them in order.
		/// </summary>
		private class MaskedLeadingClaims : MaskedListBase<MaskedClaim>
		{
			public MaskedLeadingClaims(Game game, CharacterClaims characterClaims) : base(game)
			{
				this.CharacterClaims = characterClaims;
			}

			protected override int CountUnmasked
			{
				get
				{
					return this.CharacterClaims.LeadingClaimList.Count;
				}
			}

			protected override void Fill(IList<MaskedClaim> maskedList)
			{
				for (int i = 0; i < this.CharacterClaims.LeadingClaimList.Count; i++)
				{
					maskedList.Add(this.GetValueUnmasked(i));
				}
			}

			protected override MaskedClaim GetValueUnmasked(int index)
			{
				return new MaskedClaim(this.CharacterClaims.LeadingClaimList[index].ClaimedFaction, this.CharacterClaims.LeadingClaimList[index].Strength);
			}

			private readonly CharacterClaims CharacterClaims;
		}
	}
}
