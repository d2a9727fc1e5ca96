/*
 * Keeps each character's list of illicit romances and reacts to the events that affect them.
 * OnAttach caches the emotion and romance domains. OnStart then subscribes to the character's
 * pregnancy and spouse-change events, but only when those components exist, so the two HandleEvent
 * overloads run only for such characters. A spouse change ends any romance with the new spouse and
 * passes the change on to the rest. A pregnancy adds jealousy emotions to the other lovers of both
 * parents. Disabling ends every listed romance, and IntegrityCheck reports romances whose victims
 * and spouses do not match.
 */
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using IntegrityReport = Telmetra.StarDynasties.Engine.Diagnostics.IntegrityReport;

namespace Telmetra.StarDynasties.Engine.RomanceSys {
	[AttachOnEnable(typeof(Character)), DetachOnDisable]
	internal class CharacterRomance : CharacterComponent, IPersistable, IIntegrityChecker, IEntityEventSubscriber<CharacterPregnantEventArgs>, IEntityEventSubscriber<CharacterSpouseChangedEventArgs> {
		/// <summary>
		/// Callers get a read-only view of the list; additions and removals go through
		/// AddIllicitRomance and RemoveIllicitRomance.
		/// </summary>
		public IList<IllicitRomance> IllicitRomanceList {
			get {
				return this._IllicitRomanceList.AsReadOnly();
			}
		}

		/// <summary>
		/// The list is saved and loaded through this property instead of the public one. On load,
		/// the setter builds a fresh pooled list from the loaded sequence and replaces the current
		/// list.
		/// </summary>
		[PersistableProperty]
		private IEnumerable<IllicitRomance> IllicitRomanceList_Persistence {
			get {
				return this._IllicitRomanceList;
			}
			set {
				this._IllicitRomanceList = new PooledEnumeratorList<IllicitRomance>(value);
			}
		}

		private PooledEnumeratorList<IllicitRomance> _IllicitRomanceList = new PooledEnumeratorList<IllicitRomance>();
		private EmotionDom EmotionDom;
		private RomanceDom RomanceDom;

		public override void OnAttach() {
			this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
			this.RomanceDom = this.Game.Domains.Get<RomanceDom>();
		}

		public override void OnStart() {
			PregnancyComponent pregnancy = this.Character.Get<PregnancyComponent>();
			if (pregnancy != null) {
				pregnancy.Subscribe(this);
			}

			CharacterSpouseChangedEvent e = this.Character.Get<CharacterSpouseChangedEvent>();
			if (e != null) {
				e.Subscribe(this);
			}
		}

		public override void OnDisable() {
			// The loop runs over a copy so that it stays valid if EndRomance removes entries from
			// this list while it runs.
			foreach (IllicitRomance ir in this._IllicitRomanceList.ToList()) {
				this.RomanceDom.EndRomance(ir.FirstPartner, ir.SecondPartner, null, true);
			}
		}

		public void HandleEvent(Entity entity, CharacterSpouseChangedEventArgs eventArgs) {
			// A romance with the character who has just become the spouse is ended. Every other
			// romance receives both the previous spouse and the new one.
			for (int i = 0; i < this._IllicitRomanceList.Count; i++) {
				if (this._IllicitRomanceList[i].GetOtherPartner(this.Character) == eventArgs.NewSpouse) {
					this.Game.Events.SetNextChildEdge(Evaluator.StoryAbstraction.Replace);
					this.RomanceDom.EndRomance(this.Character, eventArgs.NewSpouse, null, false);
					// Steps back one index so that, if ending the romance removed entry i, the
					// entry that shifts into i is not skipped.
					i--;
				} else {
					this._IllicitRomanceList[i].OnSpouseChanged(this.Character, eventArgs.PrevSpouse, eventArgs.NewSpouse);
				}
			}
		}
		
		public void AddIllicitRomance(IllicitRomance romance) {
			this._IllicitRomanceList.Add(romance);
		}

		public void RemoveIllicitRomance(IllicitRomance romance) {
			this._IllicitRomanceList.Remove(romance);
		}

		/// <summary>
		/// Returns the first romance in which partner is on either side. Returns null when nothing
		/// matches or when partner is this character itself.
		/// </summary>
		public IllicitRomance GetRomanceWith(Character partner) {
			if (partner != this.Character) {
				for (int i = 0; i < this._IllicitRomanceList.Count; i++) {
					if (this._IllicitRomanceList[i].FirstPartner == partner || this._IllicitRomanceList[i].SecondPartner == partner) return this._IllicitRomanceList[i];
				}
			}

			return null;
		}


		public void HandleEvent(Entity entity, CharacterPregnantEventArgs eventArgs) {
			this.AddJealousyEmotions(eventArgs.PartialUpdate, eventArgs.Father);

			// Because pregnancy event typically fires from the perspective of the mother, that's the perspective from which
			// we mostly process our emotions here.
			// However, we need to make sure to do the same thing on the other parent, because they will also consider their 
			// other romances jealous at the same time.
			eventArgs.Father.Get<CharacterRomance>().AddJealousyEmotions(eventArgs.PartialUpdate, eventArgs.Mother);
		}

		/// <summary>
		/// For each romance whose other lover is not the co-parent, that lover gets
		/// ExpectingJealousyEmotion at 0.5, with this character and the co-parent equally
		/// responsible. For example, with lovers A and B where B is the co-parent, only A is
		/// affected.
		/// </summary>
		private void AddJealousyEmotions(EventUpdate pregnancyUpdate, Character otherParent) {
			for (int i = 0; i < this._IllicitRomanceList.Count; i++) {
				IllicitRomance ir = this._IllicitRomanceList[i];
				Character otherLover = (ir.FirstPartner == this.Character ? ir.SecondPartner : ir.FirstPartner);
				if (otherLover != otherParent) {
					// A revealed romance attaches the emotion to the pregnancy update itself; a
					// hidden one gets a separate hidden update instead.
					if (ir.IsRevealed) {
						this.EmotionDom
							.AddEventEmotion(pregnancyUpdate, "ChildrenSys.ExpectingJealousyEmotion", otherLover,
							ResponsibleParty.Equal(this.Character, otherParent), 0.5f);
					} else {
						// The hidden update is registered with the romance through
						// TrackRevealableUpdate and given the emotion before CloseUpdate, so both
						// are added while it is still open.
						EventUpdate u = this.Game.Events.OpenUpdate("Romance.LoverExpectingChildUpdate",
							ContextWhileOpen.Normal,
							Evaluator.StoryAbstraction.TightDependent);
						u.SetLocation(this.Character.Location);
						u.AddRelatedCharacter(this.Character, MinimumImportance.PlayerOnly, "Parent");
						u.AddRelatedCharacter(otherLover, MinimumImportance.Highest, "Character");
						u.SetParameter("OtherParent", otherParent);
						u.IsHidden = true;
						ir.TrackRevealableUpdate(u);
						this.EmotionDom
							.AddEventEmotion(u, "ChildrenSys.ExpectingJealousyEmotion", otherLover,
							ResponsibleParty.Equal(this.Character, otherParent), 0.5f);
						this.Game.Events.CloseUpdate(u);
					}
				}
			}
		}

		#region Integrity
		/// <summary>
		/// For each romance, every enabled victim must be the spouse of one of the partners, or a
		/// failure is logged. Each partner's spouse must also appear among the enabled victims.
		/// </summary>
		public void IntegrityCheck(IntegrityReport report) {
			PersonalDom personal = this.Game.Domains.Get<PersonalDom>();

			for (int i = 0; i < this._IllicitRomanceList.Count; i++) {
				Character FirstPartnerSpouse = personal.GetSpouse(this._IllicitRomanceList[i].FirstPartner);
				Character SecondPartnerSpouse = personal.GetSpouse(this._IllicitRomanceList[i].SecondPartner);
				// These flags start true when the partner has no spouse, so an unmarried partner
				// never produces a missing-victim failure. Otherwise a flag turns true only when
				// that spouse is found among the victims.
				bool firstPartnerSpouseIsPresent = FirstPartnerSpouse == null;
				bool secondPartnerSpouseIsPresent = SecondPartnerSpouse == null;
				foreach (Character victim in this._IllicitRomanceList[i].Victims) {
					// Disabled victims are skipped entirely, so they can neither cause nor satisfy
					// either check.
					if (victim.IsEnabled == false) continue;
					if (victim == FirstPartnerSpouse) {
						firstPartnerSpouseIsPresent = true;
						continue;
					}
					if (victim == SecondPartnerSpouse) {
						secondPartnerSpouseIsPresent = true;
						continue;
					}
					report.AddFailure(this._IllicitRomanceList[i].FirstPartner.ToString() + " and " +
						this._IllicitRomanceList[i].SecondPartner.ToString() + " are in an illicit romance where a victim (" + victim.ToString() + ") is a spouse of neither of them");
				}
				if (!firstPartnerSpouseIsPresent) {
					report.AddFailure(this._IllicitRomanceList[i].FirstPartner.ToString() + " is in an illicit romance (with " +
						this._IllicitRomanceList[i].SecondPartner.ToString() + ") but their spouse (" + FirstPartnerSpouse.ToString() + ") is not tracked as a victim");
				}
				if (!secondPartnerSpouseIsPresent) {
					report.AddFailure(this._IllicitRomanceList[i].SecondPartner.ToString() + " is in an illicit romance (with " +
						this._IllicitRomanceList[i].FirstPartner.ToString() + ") but their spouse (" + SecondPartnerSpouse.ToString() + ") is not tracked as a victim");
				}
			}
		}
		#endregion
	}
}
