/*
 * Handles a character's death. It opens a death update whose name depends on the character's tie
 * to the player, adds an emotion for each living character that knows of the death, marks the
 * character dead, and closes the update. If the character has an estate, it then finds or
 * generates an heir and hands the estate over. TransferEstate runs a NonHouseEstateTransfer first,
 * which moves wealth, social debt and claims and records what moved. Only then does the house
 * change hands, so the inherited update can carry both, with the transfer set as a persistable
 * event parameter.
 */
namespace Telmetra.StarDynasties.Engine {
	using Telmetra.StarDynasties.Engine.Diagnostics;
	using Telmetra.StarDynasties.Engine.Simulation.Claims;
	using Telmetra.StarDynasties.Engine.Simulation.Morality;
	using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging;
	using Telmetra.StarDynasties.Engine.Simulation.Morality.Components;
	using Telmetra.StarDynasties.Engine.Simulation.Politics;
	using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;
	using Telmetra.StarDynasties.Engine.EconomySys;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Telmetra.StarDynasties.Engine.Persistence;
	using System.Reflection;
	using Telmetra.StarDynasties.Engine.Text;
    using Core = Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Memory.Collections;

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class DeathInheritance {
		private Game Game;
		private EmotionDom Emotion;
		private RelationshipsDom Relationships;
		private PersonalDom Personal;
		private PoliticsDom PoliticsDom;
		private Inheritance.InheritanceDom InheritanceDom;
		private VisibilityDom Visibility;
		private EconomyDom Economy;
        private MoralityDom Morality;
        private Core.CoreDom CoreDom;
        private KinshipDom KinshipDom;
		
		/// <summary>
		/// Looks up each domain once here and keeps it for every later death handled by this
		/// instance.
		/// </summary>
		public DeathInheritance(Game game) {
			this.Game = game;
			this.Economy = Game.Domains.Get<EconomyDom>();
			Relationships = Game.Domains.Get<RelationshipsDom>();
			Personal = Game.Domains.Get<PersonalDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			InheritanceDom = Game.Domains.Get<Inheritance.InheritanceDom>();
            Visibility = Game.Domains.Get<VisibilityDom>();
			Emotion = Game.Domains.Get<EmotionDom>();
            Morality = Game.Domains.Get<MoralityDom>();
            CoreDom = Game.Domains.Get<Core.CoreDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

		/// <summary>
		/// When blamedCharacter is given, it is the sole responsible party, with portion 1, for
		/// every mourner's emotion; null is passed straight through to ResponsibleParty.Solely.
		/// </summary>
		public void CharacterDied(Character character, Character blamedCharacter = null) {
			string eventName;
            // Checks run in priority order: the player character first, then close or normal kin
            // of the player, then rulers (leaders apart from other rulers), then everyone else.
            if (character.IsPlayerCharacter())
                eventName = "CharacterDiedUpdate.PC";
            else if (KinshipDom.AreCloseKin(character, Game.PlayerCharacter) || KinshipDom.AreNormalKin(character, Game.PlayerCharacter))
                eventName = "CharacterDiedUpdate.Kin";
            else if (character.IsRuler()) {
                if (character.IsLeader())
                    eventName = "CharacterDiedUpdate.Leader";
                else
                    eventName = "CharacterDiedUpdate.Ruler";
            } else
				eventName = "CharacterDiedUpdate";

			var ev = Game.Events.OpenUpdate(eventName, contextWhileOpen: Evaluator.ContextWhileOpen.Normal, defaultChildAbstraction: Evaluator.StoryAbstraction.TightDependent);
			ev.SetLocation(character.Location);
			ev.AddRelatedCharacter(character, Evaluator.MinimumImportance.Medium, "Character");

			using (var livingCharacterList = character.GetLivingCharactersThatKnowThis()) {
				for (int i = 0; i < livingCharacterList.Count; i++) {
					var affinityToCharacter = Relationships.GetApprovalEmpathyFor(livingCharacterList[i], character);
					// The exponent 1.5 keeps the sign but reshapes the size: 0.25 gives 0.125, -1
					// gives -1, and a magnitude above 1 grows, so 4 gives 8.
					var emotionStrength = (float)Math.Pow(Math.Abs(affinityToCharacter), 1.5) * Math.Sign(affinityToCharacter);
					Emotion.AddEventEmotion(ev, "CharacterDiedEmotion", effectedCharacter: livingCharacterList[i], responsiblePartyList: ResponsibleParty.Solely(blamedCharacter, responsibilityPortion: 1f), intensityMultiplier: emotionStrength);
				}
			}
            
            // Death is recorded while the update is still open. The update is closed before story
            // events and the estate transfer run, so those raise their own updates.
            Personal.MarkAsDead(character, Game.Galaxy.CurrentTime);
			Game.Events.CloseUpdate(ev);

			InheritanceDom.StoryEventsOnDeath.Do(character);

			if (HasEstate(character)) {
				PassOnEstate(character);
			}
		}

		/// <summary>
		/// When IdentifyHeir finds no heir, a legal deceased may still get a generated one. For a
		/// noble house this happens only if the house has living members or the deceased carries
		/// social debt. For a leading house a whole new house is generated and its legal head is
		/// taken. If a legal deceased still has no heir, the house's home system is cleared.
		/// </summary>
		private void PassOnEstate(Character deceased) {
			var house = deceased.House;
            var isHeadHeir = true;
			var heir = InheritanceDom.IdentifyHeir(deceased, out isHeadHeir);
			if (heir == null && deceased.IsLegal()) {
				var houseType = house.GetHouseType();
				if (houseType == HouseType.Noble) {
					// For a HouseType.Noble house, a heir is created only when the house still has
					// living members or when the deceased carries social debt.
					if (house.LivingMemberList.Count() > 0 || IsInteresting(deceased))
						heir = PoliticsDom.GenerateNew.NewNobleHeir(house, null);
				} else if (houseType == HouseType.Leading) {
					// The new house is built at the deceased house's home system, and the args
					// object is disposed by the using block once the house exists.
					using (var houseArgs = NewHouseArgs.Get(house.HomeSystem)) {
						houseArgs.GenerateMembersAndHead = true;
						houseArgs.GenerateFullFamily = true;
						heir = PoliticsDom.GenerateNew.NewHouse(houseArgs).LegalHead;
                    }
				}
			}
			if (heir != null) {
                // Only heads among those who knew the deceased are made aware of the heir, and
                // only when the deceased is legal.
                if (deceased.IsLegal()) {
                    using (var livingCharacterList = deceased.GetLivingCharactersThatKnowThis()) {
                        for (int i = 0; i < livingCharacterList.Count; i++)
                            if (livingCharacterList[i].IsHead())
                                Visibility.EnsureAwarenessOf(livingCharacterList[i], heir);
                    }
                }
				// A deceased that is not legal passes a null house, so only wealth, debts, charges
				// and claims move; isHeadHeir becomes notLossIfPlayerHouse.
				TransferEstate(deceased, deceased.IsLegal() ? house : null, heir, isHeadHeir);
			} else if (deceased.IsLegal())
				CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(house, null);
		}

		/// <summary>
		/// Any legal character counts as having an estate. Otherwise it takes social debt, a
		/// nonzero wealth (negative included) or at least one claim.
		/// </summary>
		private bool HasEstate(Character deceased) {
            if (deceased.IsLegal())
                return true;
            if(deceased.Get<CharacterSocialDebt>().SocialDebtList.Any())
				return true;
			if (deceased.Get<CharacterEconomy>().Wealth != 0)
				return true;
			if (deceased.Get<Simulation.Claims.Components.CharacterClaims>().AllClaimList.Any())
				return true;
			return false;
		}

		/// <summary>
		/// Non-house parts move first so their record can be attached to whichever update follows.
		/// With a house, the update names the estate by house type: the home system for a ruling
		/// house, the house itself for a noble house, and the faction otherwise. Without a house,
		/// an update is raised only if something non-house actually moved.
		/// </summary>
		private void TransferEstate(Character deceased, House inheritedHouse, Character heir, bool notLossIfPlayerHouse) {
			var nonHouseEstateTransfer = new NonHouseEstateTransfer(Game, deceased, heir);
			nonHouseEstateTransfer.Execute();
            
			if (inheritedHouse != null) {
				var houseType = inheritedHouse.GetHouseType();
                // Home system and faction are read before TransferHouse, so the update describes
                // the estate as it was before the heir took it.
                var prevHomeSystem = inheritedHouse.HomeSystem;
                var prevFaction = inheritedHouse.GetFaction();
                
                var ev = Game.Events.OpenUpdate("InheritedUpdate", Evaluator.StoryAbstraction.LeakyDependent, contextWhileOpen: Evaluator.ContextWhileOpen.Normal, defaultChildAbstraction: Evaluator.StoryAbstraction.TightDependent);
				ev.SetLocation(inheritedHouse.HomeSystem);
				ev.AddRelatedCharacter(heir, houseType == HouseType.Noble ? Evaluator.MinimumImportance.High : Evaluator.MinimumImportance.Medium, "Character");
				ev.SetParameter("Estate", houseType == HouseType.Ruling ? (ITextAppendable)prevHomeSystem : houseType == HouseType.Noble ? (ITextAppendable)inheritedHouse : prevFaction);
				ev.SetParameter("NonHouseInheritance", nonHouseEstateTransfer);

                PoliticsDom.House.TransferHouse(inheritedHouse, heir, responsibleCharacter: null, notLossIfPlayerHouse: notLossIfPlayerHouse);

				// Inheritance events are published while the update is still open.
				OnInherited(heir, deceased);
				Game.Events.CloseUpdate(ev);
			} else {
				if (!nonHouseEstateTransfer.IsEmpty) {
					var ev = Game.Events.OpenUpdate("InheritedNonHouseUpdate", contextWhileOpen: Evaluator.ContextWhileOpen.Normal, defaultChildAbstraction: Evaluator.StoryAbstraction.TightDependent);
					ev.SetLocation(heir.Location);
					ev.AddRelatedCharacter(heir, Evaluator.MinimumImportance.High, "Heir");
					ev.AddRelatedCharacter(deceased, Evaluator.MinimumImportance.High, "Deceased");
					ev.SetParameter("NonHouseInheritance", nonHouseEstateTransfer);
					OnInherited(heir, deceased);
					Game.Events.CloseUpdate(ev);
				}
			}
		}
        
        /// <summary>
        /// Publishes the same args to the heir's own event component first, then to the domain-wide
        /// event; the args are disposed when the using block ends.
        /// </summary>
        private void OnInherited(Character heir, Character previousHolder) {
            using (var args = Simulation.Inheritance.CharacterInheritedEventArgs.Get(heir, previousHolder)) {
                heir.Get<Simulation.Inheritance.CharacterInheritedEvent>().Publish(args);
                InheritanceDom.CharacterInheritedEvent.Publish(args);
            }
		}

		/// <summary>
		/// True only when the character carries at least one social debt.
		/// </summary>
		private bool IsInteresting(Character character) {
            if (character.Get<CharacterSocialDebt>().SocialDebtList.Any())
				return true;
			return false;
		}

		/// <summary>
		/// Moves everything except the house from deceased to heir and keeps a record of it for the
		/// inherited update's text.
		/// </summary>
		class NonHouseEstateTransfer : IPersistable, ITextAppendable, IInitializable {
			/// <summary>
			/// Shared by every instance on the same thread; AppendTo fills it for one debt group at
			/// a time and clears it after each.
			/// </summary>
			[ThreadStatic]
			private static List<SocialDebt> ScratchDebtList;

			/// <summary>
			/// HeirClaimList stays null when the deceased held no claims, so null counts as empty.
			/// </summary>
			public bool IsEmpty { get { return Wealth == 0 && SocialDebtList.Count == 0 && ChargeList.Count == 0 && (HeirClaimList == null || HeirClaimList.Count == 0); } }

			private Game Game;
            private Core.CoreDom CoreDom;

			[PersistableField("0.9.7.6")]
			private Character Heir;
			[PersistableField]
			private Character Deceased;
			[PersistableProperty]
			public float Wealth { get; private set; }
			[PersistableField]
			private PersistableList<SocialDebt> SocialDebtList;
			[PersistableField]
			private PersistableList<JusticeCharge> ChargeList;
			[PersistableField]
			private PersistableList<Simulation.Claims.CharacterClaim> HeirClaimList;

			public NonHouseEstateTransfer(Game game, Character deceased, Character heir) {
                this.Game = game;
                CoreDom = Game.Domains.Get<Core.CoreDom>();
				Deceased = deceased;
				Heir = heir;
			}

			/// <summary>
			/// Game and CoreDom are not persisted fields, so after loading they are set again here.
			/// </summary>
			public void Initialize(Game game) {
                this.Game = game;
                CoreDom = Game.Domains.Get<Core.CoreDom>();
			}

			public void Execute() {
				// Execute runs once per instance: SocialDebtList is null only until
				// TransferMorality fills it.
				Error.Assert(SocialDebtList == null);

				TransferWealth();
				TransferMorality();
				TransferClaims();
			}

			private void TransferWealth() {
				var wealth = Deceased.Get<CharacterEconomy>();
				var heirWealth = Heir.Get<CharacterEconomy>();

				// The amount is recorded before it moves, including a negative balance, and the
				// deceased is left at zero.
				Wealth = wealth.Wealth;
				heirWealth.AddWealth(wealth.Wealth);
				wealth.SetWealth(0);
			}

			private void TransferMorality() {
				var chargingDom = Game.Domains.Get<ChargingDom>();
				var moralityDom = Game.Domains.Get<MoralityDom>();

				// TransferDebt hands the deceased's debts to the heir, and its result is kept for
				// display. Charges the deceased was responsible for are only listed here, not
				// changed.
				SocialDebtList = new PersistableList<SocialDebt>(Deceased.Get<CharacterSocialDebt>().TransferDebt(Heir));
				ChargeList = new PersistableList<JusticeCharge>(chargingDom.GetChargesResponsibleFor(Deceased));
			}

			/// <summary>
			/// Each claim is copied to every child and every sibling of the deceased, then removed.
			/// Claims are first copied into a separate list, which lets each one be removed as it
			/// is handled.
			/// </summary>
			private void TransferClaims() {
				var claimsDom = Game.Domains.Get<Claims.ClaimsDom>();
                var personalDom = Game.Domains.Get<PersonalDom>();
                var transferred = false;

				using (var claimList = Deceased.Get<Simulation.Claims.Components.CharacterClaims>().AllClaimList.ToPooledList()) {
					for (int i = 0; i < claimList.Count; i++) {
						transferred = true;
						foreach (var child in Deceased.ChildList)
							TransferClaim(claimList[i], child, false);

                        using (var siblingList = personalDom.GetSiblings(Deceased, false))
                            for (int j = 0; j < siblingList.Count; j++)
                                TransferClaim(claimList[i], siblingList[j], true);

						claimList[i].Remove();
					}
				}

				// Snapshots all of the heir's claims, not only those just passed down, and only
				// when the deceased held at least one claim. The heir receives claims here only as
				// a child, a sibling, or a descendant reached through dead relatives.
				if (transferred)
					HeirClaimList = new PersistableList<Simulation.Claims.CharacterClaim>(Heir.Get<Simulation.Claims.Components.CharacterClaims>().AllClaimList);
			}

			/// <summary>
			/// Children get a strong copy only if the claimant ever exercised the claim; siblings
			/// always get a weak one. A dead inheritor passes the claim to each of its children,
			/// recursively, so a dead son with two living daughters gives both daughters a copy. A
			/// dead inheritor with no children ends that branch.
			/// </summary>
			public void TransferClaim(Simulation.Claims.CharacterClaim claim, Character inheritor, bool forceWeakCopy) {
				if (inheritor.IsAlive()) {
					claim.GiveCopy(inheritor, forceWeakCopy || !claim.WasEverExercisedByClaimant);
					return;
				}
				foreach (var child in inheritor.ChildList)
					TransferClaim(claim, child, forceWeakCopy);
			}

			/// <summary>
			/// Wealth is mentioned only when the heir is the player. Debts fall into four groups,
			/// by whether the heir is actor or target and whether strength is negative or positive.
			/// A debt of zero strength, or one not involving the heir, shows in none of them.
			/// </summary>
			void ITextAppendable.AppendTo(LazyText text, TextContext context) {
				var pro = Heir.IsPlayerCharacter() ? "You" : "They";
				if (Wealth != 0 && Heir.IsPlayerCharacter()) {
					text.Append(pro, " inherit ").AppendNeutral(Wealth).Append(" credits");
				}
				if (SocialDebtList.Count > 0) {
					if (!text.IsEmpty)
						text.Append(Environment.NewLine);
					if (ScratchDebtList == null)
						ScratchDebtList = new List<SocialDebt>(Math.Max(64, SocialDebtList.Count));
					for (int i = 0; i < SocialDebtList.Count; i++)
						if (SocialDebtList[i].Actor == Heir && SocialDebtList[i].Strength < 0)
							ScratchDebtList.Add(SocialDebtList[i]);
					AppendActs(text, ScratchDebtList, pro, " can be held accountable for the following:");
					ScratchDebtList.Clear();
					for (int i = 0; i < SocialDebtList.Count; i++)
						if (SocialDebtList[i].TargetCharacter == Heir && SocialDebtList[i].Strength < 0)
							ScratchDebtList.Add(SocialDebtList[i]);
					AppendActs(text, ScratchDebtList, pro, " can seek revenge for the following:");
					ScratchDebtList.Clear();
					for (int i = 0; i < SocialDebtList.Count; i++)
						if (SocialDebtList[i].Actor == Heir && SocialDebtList[i].Strength > 0)
							ScratchDebtList.Add(SocialDebtList[i]);
					AppendActs(text, ScratchDebtList, pro, " can ask to be repaid for the following:");
					ScratchDebtList.Clear();
					for (int i = 0; i < SocialDebtList.Count; i++)
						if (SocialDebtList[i].TargetCharacter == Heir && SocialDebtList[i].Strength > 0)
							ScratchDebtList.Add(SocialDebtList[i]);
					AppendActs(text, ScratchDebtList, pro, " can be asked to repay the following:");
					ScratchDebtList.Clear();
				}
				if (ChargeList.Count > 0) {
					if (!text.IsEmpty)
						text.Append(Environment.NewLine).Append(Environment.NewLine);
					text.Append(pro, " are responsible for delivering justice for the following:");
					for (int i = 0; i < ChargeList.Count; i++) {
						text.Append(Environment.NewLine).Append("  - ", ChargeList[i].Criminal, "'s crimes against ", ChargeList[i].Victim);
					}
				}
				if (HeirClaimList != null && HeirClaimList.Count > 0) {
					if (!text.IsEmpty)
						text.Append(Environment.NewLine).Append(Environment.NewLine);
					text.Append(pro, " have a legitimate claim to the following:");
					for (int i = 0; i < HeirClaimList.Count; i++) {
						text.Append(Environment.NewLine).Append("  - ", HeirClaimList[i]);
					}
				}
			}
			/// <summary>
			/// An empty list writes nothing, so groups with no debts add no header or line break.
			/// </summary>
			private void AppendActs(LazyText text, List<SocialDebt> debtList, string pronoun, string header) {
				if (debtList.Count > 0) {
					if (!text.IsEmpty)
						text.Append(Environment.NewLine);
					text.Append(pronoun, header);
					foreach (var c in debtList) {
						text.Append(Environment.NewLine).Append("  - ", c);
					}
				}
			}
		}
	}
}
