/*
 * Attached to each House while it is enabled, this component keeps a persisted list of characters
 * the house hosts and builds value wrappers for the legal head, acting head, home system and
 * living members when it attaches. Callers add and remove hosted characters through the two list
 * methods, and the house cannot be disabled while that list is non-empty. The integrity check
 * cross-checks the house's member and head lists and verifies that each hosted character is alive
 * and names this house as its HostingHouse in CharacterCore. Only the house side of that link is
 * kept here, so the character's side has to be set elsewhere to pass the check.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	[AttachOnEnable(typeof(House))]
	[DetachOnDisable(true)]
	internal class HouseCore : HouseComponent, IPersistable, IDebugActionFactory, IIntegrityChecker
	{
		/// <summary>
		/// Initialised inline so the persisted field always holds a list, even before OnAttach
		/// runs.
		/// </summary>
		[PersistableField]
		private PersistableList<Character> _HostedCharacterList = new PersistableList<Character>();

		public MaskedLegalHeadOfHouse MaskedLegalHead { get; private set; }
		public MaskedActingHeadOfHouse MaskedActingHead { get; private set; }
		public MaskedHomeSystemOfHouse MaskedHomeSystem { get; private set; }
		public MaskedPhysicalList<Character> MaskedLivingMemberList { get; private set; }

		/// <summary>
		/// Stays null until OnAttach assigns the read-only view.
		/// </summary>
		public IList<Character> HostedCharacterList { get; private set; }
		/// <summary>
		/// Enumerates the backing list directly, so it works before attach as well.
		/// </summary>
		public IEnumerable<Character> HostedCharacters { get { return this._HostedCharacterList; } }

		#region AttachDetach
		public override void OnAttach()
		{
			base.OnAttach();

			this.HostedCharacterList = this._HostedCharacterList.AsReadOnly();
			this.MaskedLegalHead = new MaskedLegalHeadOfHouse(this.House);
			this.MaskedActingHead = new MaskedActingHeadOfHouse(this.House);
			this.MaskedHomeSystem = new MaskedHomeSystemOfHouse(this.House);
			this.MaskedLivingMemberList = new MaskedPhysicalList<Character>(this.Game, this.House.LivingMemberList);
		}

		public override void OnDisable()
		{
			// Hosted characters must be removed before the house is disabled, or disabling throws.
			if (this._HostedCharacterList.Count > 0)
				throw new Exception(this.House.ToString() + " is being disabled while there are characters hosted on it");
		}
		#endregion

		//Debug
		#region Debug
		public IEnumerable<DebugAction> GetDebugActions()
		{
			// Only houses that are not already ruling are offered this action.
			if (!this.House.IsRuling())
				yield return new DebugAction("Core: Set Ruling House", () => { this.Game.Domains.Get<CoreDom>().EdgeChanges.SetRulingHouse(this.House); });

			// Uses the game's shared Random, so each call gives a different flag.
			yield return new DebugAction("Core: Randomize flag", DebugVisibility.Internal, () => { this.House.SetFlag(new HouseFlag(this.Game.Random)); });
		}
		#endregion

		//Integrity Check
		#region IIntegrityChecker implementation
		void IIntegrityChecker.IntegrityCheck(IntegrityReport report)
		{
			// Every character tracked as a living member must be alive.
			foreach (Character livingMember in this.House.LivingMemberList)
				if (!livingMember.IsAlive())
					report.AddFailure(this.House.ToString() + " is tracking " + livingMember.ToString() + " as a living member, but they are dead");

			// Every alive member must be tracked as a living member. With the loop above, this
			// ties LivingMemberList to the alive members, although a live character tracked there
			// who is missing from MemberList is not reported.
			foreach (Character member in this.House.MemberList)
				if (member.IsAlive() && !this.House.LivingMemberList.Contains(member))
					report.AddFailure(this.House.ToString() + " is not tracking " + member.ToString() + " as a living member");

			// A non-null legal head must appear in HeadList. The acting head is checked the same
			// way below.
			if (this.House.LegalHead != null && !this.House.HeadList.Contains(this.House.LegalHead))
				report.AddFailure(this.House.ToString() + " is not tracking its legal head (" + this.House.LegalHead.ToString() + " in its list of heads");

			if (this.House.GetActingHead() != null && !this.House.HeadList.Contains(this.House.GetActingHead()))
				report.AddFailure(this.House.ToString() + " is not tracking its acting head (" + this.House.GetActingHead().ToString() + " in its list of heads");

			// HeadList may hold only the legal and acting heads, so it has at most two distinct
			// characters.
			foreach (Character head in this.House.HeadList)
				if (this.House.LegalHead != head && this.House.GetActingHead() != head)
					report.AddFailure(this.House.ToString() + " is tracking " + head.ToString() + " as one of its heads, but they are neither the legal or acting head");

			// The else-if means a dead hosted character is reported only once, and its back-link
			// is not checked.
			for (int index = 0; index < this._HostedCharacterList.Count; index++)
				if (!this._HostedCharacterList[index].IsAlive())
					report.AddFailure(this.House.ToString() + " is hosting a dead character (" + this._HostedCharacterList[index] + ")");
				else if (this._HostedCharacterList[index].Get<CharacterCore>().HostingHouse != this.House)
					report.AddFailure(this.House.ToString() + " is hosting a character (" + this._HostedCharacterList[index] + ") that does not register it as their hosting house");
		}
		#endregion

		#region HostedCharacters
		/// <summary>
		/// Nothing here checks for duplicates or sets the character's HostingHouse.
		/// </summary>
		public void AddHostedCharacter(Character character)
		{
			this._HostedCharacterList.Add(character);
		}

		public void RemoveHostedCharacter(Character character)
		{
			this._HostedCharacterList.Remove(character);
		}
		#endregion

		#region MaskedLegalHead
		public class MaskedLegalHeadOfHouse : MaskedEntityValue<House, Character>
		{
			public MaskedLegalHeadOfHouse(House house) : base(house)
			{

			}

			protected override Character GetRealValue()
			{
				return this.Source.LegalHead;
			}
		}
		#endregion

		#region MaskedActingHead
		/// <summary>
		/// Reads the acting head through GetActingHead rather than a stored field.
		/// </summary>
		public class MaskedActingHeadOfHouse : MaskedEntityValue<House, Character>
		{
			public MaskedActingHeadOfHouse(House house) : base(house)
			{
				
			}

			protected override Character GetRealValue()
			{
				return this.Source.GetActingHead();
			}
		}
		#endregion

		#region MaskedHomeSystem
		public class MaskedHomeSystemOfHouse : MaskedEntityValue<House, StarSystem>
		{
			public MaskedHomeSystemOfHouse(House house) : base(house)
			{

			}

			protected override StarSystem GetRealValue()
			{
				return this.Source.HomeSystem;
			}
		}
		#endregion
	}
}
