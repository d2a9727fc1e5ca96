/*
 * Tracks the ruling claims that characters hold on one star system and the owning claims that
 * factions hold on it, and advances both every turn. On each pre-turn tick of a colonized,
 * populated system, it grants or strengthens a ruling claim for the legal ruler and an owning
 * claim for the owning faction. It then weakens owning claims whose factions have long since
 * stopped owning the system. Thresholds depend on how many years the ruling house, its legal head
 * or the faction has held the system. A legal-ruler change marks the new ruler's ruling claim here
 * as exercised.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Claims;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Components {
	[AttachOnCreate(typeof(StarSystem), false)]
	class StarSystemClaims :
		StarSystemComponent,
		IPersistable,
		IPreTurnEventHandler,	// To allow claims to strengthen
		ISimulationTriggerHandler,	// To see if a ruler is now the legal ruler
		IIdentifiesIfEnabled,
		IEntityEventSubscriber<LegalRulerChangedEventArgs>
	{
		/// <summary>
		/// Years of holding needed for a weak claim; a strong claim needs double, 50. The
		/// ruling-claim estimate also uses this value for house tenure.
		/// </summary>
		const int YearsToStrengthenFactionClaim = 25;
		const int YearsToStrengthenHouseClaim = 25;
		/// <summary>
		/// Head tenure needed for a weak ruling claim. AcquireRulingClaim uses a literal 20 for
		/// strong, which equals twice this value.
		/// </summary>
		const int YearsToStrengthenHeadClaim = 10;

		List<RulingClaim> RulingClaimList = new List<RulingClaim>();
		List<OwningClaim> OwningClaimList = new List<OwningClaim>();
		EmotionDom EmotionDom;
		SocialStatusDom SocialStatusDom;

		/// <summary>
		/// The getter returns the live list. The setter copies the given sequence into a new list,
		/// so later changes to the source do not reach this component.
		/// </summary>
		[PersistableProperty]
		public IEnumerable<RulingClaim> RulingClaims {
			get { return this.RulingClaimList; }
			set { this.RulingClaimList = new List<RulingClaim>(value); }
		}

		[PersistableProperty]
		public IEnumerable<OwningClaim> OwningClaims {
			get { return this.OwningClaimList; }
			set { this.OwningClaimList = new List<OwningClaim>(value); }
		}

		/// <summary>
		/// Caches the domains that AcquireRulingClaim and AcquireOwningClaim use to attach emotions
		/// and social-status events.
		/// </summary>
		public override void OnAttach() {
			this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
			this.SocialStatusDom = this.Game.Domains.Get<SocialStatusDom>();
		}

		public override void OnStart() {
			this.StarSystem.Get<LegalRulerChangedEvent>().Subscribe(this);
		}

		public void PreTurnEvent() {
			// On an uncolonized or unpopulated system, no claims are gained and owning claims do
			// not decay.
			if (StarSystem.IsColonized == true && this.StarSystem.IsPopulated()) {
				this.AcquireRulingClaim();
				this.AcquireOwningClaim();
				this.LoseOwningClaims();
			}
		}

		public void HandleEvent(Entity entity, LegalRulerChangedEventArgs eventArgs)
		{
			// Only the first ruling claim held by the new legal ruler is marked. If the ruler
			// holds none here, nothing changes.
			RulingClaim pressedClaim = this.RulingClaimList.FirstOrDefault(c => c.Claimant == eventArgs.NewLegalRuler);
			if (pressedClaim != null) {
				pressedClaim.MarkAsExercised();
			}
		}

		/// <summary>
		/// Adds without raising events and without checking for an existing claim by the same
		/// claimant; if duplicates exist, GetRulingClaim returns only the first.
		/// </summary>
		internal void AddRulingClaimLocal(RulingClaim claim) {
			this.RulingClaimList.Add(claim);
		}

		internal void RemoveRulingClaimLocal(RulingClaim claim) {
			this.RulingClaimList.Remove(claim);
		}

		public RulingClaim GetRulingClaim(Character claimant) {
			return this.RulingClaimList.FirstOrDefault(c => c.Claimant == claimant);
		}

		public ClaimStrength GetRulingClaimStrength(Character claimant) {
			RulingClaim claim = this.GetRulingClaim(claimant);
			if (claim == null) return ClaimStrength.None;
			else return claim.Strength;
		}

		internal void AddOwningClaimLocal(OwningClaim claim) {
			this.OwningClaimList.Add(claim);
		}

		internal void RemoveOwningClaimLocal(OwningClaim claim) {
			this.OwningClaimList.Remove(claim);
		}

		public OwningClaim GetOwningClaim(Faction claimingFaction) {
			return this.OwningClaimList.FirstOrDefault(c => c.ClaimingFaction == claimingFaction);
		}

		public ClaimStrength GetOwningClaimStrength(Faction claimingFaction) {
			OwningClaim claim = this.GetOwningClaim(claimingFaction);
			if (claim == null) return ClaimStrength.None;
			else return claim.Strength;
		}

		/// <summary>
		/// Returns -1 when there is no ruling house or legal head, and 0 when the head's claim is
		/// already strong. Otherwise it returns the years until both house and head tenure pass the
		/// next threshold, clamped at 0: 25 and 10 for a first claim, 50 and 20 to strengthen.
		/// Example: house held 30 years, head 5, no claim gives max(25-30, 10-5) = 5.
		/// </summary>
		public float GetYearsToStrengthenRulingClaim() {
			House rulingHouse = this.StarSystem.RulingHouse;
			if (rulingHouse == null) return -1;
			Character rulingCharacter = rulingHouse.LegalHead;
			if (rulingCharacter == null) return -1;

			ClaimStrength claimStrength = this.GetRulingClaimStrength(rulingCharacter);
			if(claimStrength == ClaimStrength.Strong) return 0;

			float yearsHouseOwned = TimeDom.TicksToYears(this.Game.Galaxy.CurrentTime.Tick - this.StarSystem.RulingHouse_LastModifiedTime.Tick);
			float yearsHeadOwned = TimeDom.TicksToYears(this.Game.Galaxy.CurrentTime.Tick - rulingHouse.LegalHead_LastModifiedTime.Tick);

			if(claimStrength == ClaimStrength.None) {
				return Math.Max(0, Math.Max(YearsToStrengthenFactionClaim - yearsHouseOwned, YearsToStrengthenHeadClaim - yearsHeadOwned));
			} else {
				return Math.Max(0, Math.Max(YearsToStrengthenFactionClaim*2 - yearsHouseOwned, YearsToStrengthenHeadClaim*2 - yearsHeadOwned));
			}
		}

		private void AcquireRulingClaim() {
			// Tenure is truncated to whole years and must exceed 25, so 25.9 years is not enough;
			// the house needs 26 whole years.
			int yearsHouseOwned = (int)TimeDom.TicksToYears(this.Game.Galaxy.CurrentTime.Tick - this.StarSystem.RulingHouse_LastModifiedTime.Tick);
			if (yearsHouseOwned > YearsToStrengthenHouseClaim) {
				// Determine how strong the claim is
				ClaimStrength newClaimStrength = ClaimStrength.None;
				House rulingHouse = this.StarSystem.RulingHouse;
				int yearsHeadOwned = (int)TimeDom.TicksToYears(this.Game.Galaxy.CurrentTime.Tick - rulingHouse.LegalHead_LastModifiedTime.Tick);
				// Example: house 60 and head 15 gives Weak; house 60 and head 25 gives Strong;
				// house 30 and head 8 gives None, so nothing happens.
				if (yearsHeadOwned > 20 && yearsHouseOwned > 50) {
					newClaimStrength = ClaimStrength.Strong;
				} else if (yearsHeadOwned > YearsToStrengthenHeadClaim) {
					newClaimStrength = ClaimStrength.Weak;
				}

				if (newClaimStrength != ClaimStrength.None) {
					Character rulingCharacter = this.StarSystem.GetLegalRuler();
					CharacterClaims charClaims = rulingCharacter.Get<CharacterClaims>();
					// An existing claim is only ever raised here, never lowered; strengths are
					// compared by enum order.
					RulingClaim oldClaim = charClaims.GetRulingClaim(this.StarSystem);
					if (oldClaim == null) {
						if (rulingHouse.IsPlayerHouse()) {
							this.Game.Domains.Get<TutorialDom>().EnsureShown<ClaimsTutorial>();
						}

						charClaims.AddRulingClaim(this.StarSystem, newClaimStrength);
						EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Claims.RulerGainsClaimUpdate.Weak", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
						eventUpdate.SetLocation(this.StarSystem, "ClaimedEntity");
						eventUpdate.AddRelatedCharacter(rulingCharacter, MinimumImportance.High, "Character");
						eventUpdate.SetParameter("Claim", charClaims.GetRulingClaim(this.StarSystem));
						this.EmotionDom.AddEventEmotion(eventUpdate, "Claims.GainedClaimEmotion", rulingCharacter);
						if (rulingCharacter.IsCurrent()) {
							this.SocialStatusDom.AddEvent("Claims.GainClaimStatusEvent", eventUpdate, rulingCharacter);
						}
						this.Game.Events.CloseUpdate(eventUpdate);
					} else if (oldClaim.Strength < newClaimStrength) {
						if (rulingHouse.IsPlayerHouse()) {
							this.Game.Domains.Get<TutorialDom>().EnsureShown<ClaimsTutorial>();
						}

						// Strengthen() is called once per turn, however large the gap between the
						// old and new strength.
						oldClaim.Strengthen();
						EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Claims.RulerGainsClaimUpdate.Strong", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
						eventUpdate.SetLocation(this.StarSystem, "ClaimedEntity");
						eventUpdate.AddRelatedCharacter(rulingCharacter, MinimumImportance.High, "Character");
						eventUpdate.SetParameter("Claim", oldClaim);
						this.EmotionDom.AddEventEmotion(eventUpdate, "Claims.GainedClaimEmotion", rulingCharacter);
						if (rulingCharacter.IsCurrent()) {
							this.SocialStatusDom.AddEvent("Claims.GainClaimStatusEvent", eventUpdate, rulingCharacter);
						}
						this.Game.Events.CloseUpdate(eventUpdate);
					}
				}
			}
		}

		/// <summary>
		/// Returns -1 with no owning faction and 0 for a strong claim. Otherwise it returns 25 or
		/// 50 minus faction tenure, unclamped, so it turns negative once the threshold is past.
		/// Example: a weak claim with the faction holding the system for 40 years gives 50 - 40 =
		/// 10.
		/// </summary>
		public float GetYearsToStrengthenOwningClaim() {
			Faction rulingFaction = this.StarSystem.Faction;
			if (rulingFaction == null) return -1;

			ClaimStrength claimStrength = this.GetOwningClaimStrength(rulingFaction);
			if(claimStrength == ClaimStrength.Strong) return 0;

			float yearsFactionOwned = TimeDom.TicksToYears(this.Game.Galaxy.CurrentTime.Tick - this.StarSystem.Faction_LastModifiedTime.Tick);

			if(claimStrength == ClaimStrength.None) {
				return YearsToStrengthenFactionClaim - yearsFactionOwned;
			} else {
				return (YearsToStrengthenFactionClaim*2) - yearsFactionOwned;
			}
		}

		private void AcquireOwningClaim() {
			int yearsFactionOwned = (int)TimeDom.TicksToYears(this.Game.Galaxy.CurrentTime.Tick - this.StarSystem.Faction_LastModifiedTime.Tick);
			// Whole years from 26 to 50 give Weak, and 51 or more give Strong, so a faction that
			// has held the system 60 years with no claim gains a strong one at once.
			if (yearsFactionOwned > YearsToStrengthenFactionClaim) {
				// Determine how strong the claim is
				ClaimStrength newClaimStrength = yearsFactionOwned > YearsToStrengthenFactionClaim * 2 ? ClaimStrength.Strong : ClaimStrength.Weak;

				Faction rulingFaction = this.StarSystem.Faction;
				FactionClaims charClaims = rulingFaction.Get<FactionClaims>();
				OwningClaim oldClaim = charClaims.GetOwningClaim(this.StarSystem);
				if (oldClaim == null) {
					charClaims.AddOwningClaim(this.StarSystem, newClaimStrength);
					EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Claims.FactionGainsOwningClaimUpdate.Weak", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
					eventUpdate.SetLocation(this.StarSystem, null);
					eventUpdate.AddRelatedCharacter(rulingFaction.GetCurrentLeader(), MinimumImportance.High, null);
					eventUpdate.AddRelatedCharacter(this.StarSystem.GetCurrentRuler(), MinimumImportance.High, null);
					eventUpdate.SetParameter("StarSystem", this.StarSystem);
					eventUpdate.SetParameter("Claim", charClaims.GetOwningClaim(this.StarSystem));
					// The emotion goes to every leader in LeaderList, not only the current leader
					// who is added as a related character.
					this.EmotionDom.AddEventEmotion(eventUpdate, "Claims.GainedFactionClaimEmotion", rulingFaction.LeaderList);
					this.Game.Events.CloseUpdate(eventUpdate);
				} else if (oldClaim.Strength < newClaimStrength) {
					oldClaim.Strengthen();
					EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Claims.FactionGainsOwningClaimUpdate.Strong", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
					eventUpdate.SetLocation(this.StarSystem, null);
					eventUpdate.AddRelatedCharacter(rulingFaction.GetCurrentLeader(), MinimumImportance.High, null);
					eventUpdate.AddRelatedCharacter(this.StarSystem.GetCurrentRuler(), MinimumImportance.High, null);
					eventUpdate.SetParameter("StarSystem", this.StarSystem);
					eventUpdate.SetParameter("Claim", oldClaim);
					this.EmotionDom.AddEventEmotion(eventUpdate, "Claims.GainedFactionClaimEmotion", rulingFaction.LeaderList);
					this.Game.Events.CloseUpdate(eventUpdate);
				}
			}
		}

		/// <summary>
		/// Takes the larger of two remaining times, each measured against 50 years: since the
		/// claim's strength last changed, and since the faction last owned the system. With no
		/// ownership record, the second term is 50 - 50 = 0. Example: strength changed 30 years ago
		/// and ownership ended 40 years ago gives max(20, 10) = 20. Unclamped.
		/// </summary>
		public float GetYearsToWeakenOwningClaim(OwningClaim owningClaim) {
			float yearsClaimMade = TimeDom.TicksToYears(this.Game.Galaxy.CurrentTime.Tick - owningClaim.Strength_LastModifiedTime.Tick);
			WorldTime lastTimeWhenFactionOwnedThis = this.StarSystem.GetLastTimeWhenFactionWas(owningClaim.ClaimingFaction);
			float yearsFactionOwned = (lastTimeWhenFactionOwnedThis == null ? (float)YearsToStrengthenFactionClaim*2 : TimeDom.TicksToYears(this.Game.Galaxy.CurrentTime.Tick - lastTimeWhenFactionOwnedThis.Tick));
			// Very important to use FACTION-owned here, system-owned isn't reliable...
			return Math.Max(YearsToStrengthenFactionClaim*2 - yearsClaimMade, YearsToStrengthenFactionClaim*2 - yearsFactionOwned);
		}

		private void LoseOwningClaims() {
			// A claim is weakened only when three things hold: its faction no longer owns the
			// system, its strength has not changed for more than 50 whole years, and the faction
			// either never owned the system or last did so more than 50 whole years ago.
			for (int i=0; i<this.OwningClaimList.Count; ++i) {
				OwningClaim claim = this.OwningClaimList[i];
				if (claim.ClaimingFaction != this.StarSystem.Faction) {
					if ((int)TimeDom.TicksToYears(this.Game.Galaxy.CurrentTime.Tick - claim.Strength_LastModifiedTime.Tick) > YearsToStrengthenFactionClaim*2) {
						WorldTime lastTimeWhenFactionOwnedThisSystem = this.StarSystem.GetLastTimeWhenFactionWas(claim.ClaimingFaction);
						if (lastTimeWhenFactionOwnedThisSystem == null || (int)TimeDom.TicksToYears(this.Game.Galaxy.CurrentTime.Tick - lastTimeWhenFactionOwnedThisSystem.Tick) > YearsToStrengthenFactionClaim*2) {
							claim.Weaken();
							// At None the index steps back so the same slot is checked again,
							// which keeps the next claim from being skipped if the weakened one
							// has left the list.
							if (claim.Strength == ClaimStrength.None) i--;
						}
					}
				}
			}
		}

	}
}
