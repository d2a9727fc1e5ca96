/*
 * Social-rank domain. It builds the rank calculator and the rank utility factor, and answers
 * whether a character is an important member of their house, either now or at a past time. The
 * same test feeds RankInHouse, which ranks a character as head, important member or plain member.
 * Dead characters are judged just before they died. Awake must run before any query, since it
 * fills every domain reference used below.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Negotiation;
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Simulation.Roles;

namespace Telmetra.StarDynasties.Engine.SocialRank
{
  /// <summary>
  /// The After attribute names CoreDom as a domain this one follows, and the calculator reads
  /// CoreDom's traversals.
  /// </summary>
  [After(typeof(CoreDom))]
  class SocialRankDom : Domain
  {
    public SocialRankCalculator Calculator { get; private set; }
    public RankUtilityFactor RankUtilityFactor { get; private set; }


		private RolesDom Roles;
		private KinshipDom Kinship;
		private PersonalDom PersonalDom;
		private CoreDom CoreDom;

		public override void Awake()
		{
			this.Roles = this.Game.Domains.Get<RolesDom>();
			this.Kinship = this.Game.Domains.Get<KinshipDom>();
			this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
			this.CoreDom = this.Game.Domains.Get<CoreDom>();
			// Creating the calculator here is what subscribes it to the rank-change events.
			this.Calculator = new SocialRankCalculator(this.Game);
			this.RankUtilityFactor = new RankUtilityFactor(this.Game);
		}


		/// <summary>
		/// The legal head and members of houses with no legal head always get false. The checks
		/// are, in order: acting head, then parent or full sibling of the head, then council
		/// member, then spouse of the head, then heir to any ruling house.
		/// </summary>
		public bool IsImportantMemberOfHouse(Character character)
		{
			var house = character.House;
			if (house != null)
			{
				var legalHead = house.LegalHead;
				if (legalHead != null && !ReferenceEquals(legalHead, character))
				{
					if (ReferenceEquals(house.GetActingHead(), character))
					{
						// acting head
						return true;
					}
					else if (ReferenceEquals(character.Father, legalHead) || ReferenceEquals(character.Mother, legalHead) ||
									 (character.Father != null && ReferenceEquals(character.Father, legalHead.Father)) ||
									 (character.Mother != null && ReferenceEquals(character.Mother, legalHead.Mother)) ||
									 ReferenceEquals(legalHead.Mother, character) ||
									 ReferenceEquals(legalHead.Father, character))
					{
						// parent or one of full sibling of the new head of house
						// stipulating to be safe
						return true;
					}

										// member of important institution
										if (this.Roles.IsCouncilMember(character))
					{
						// council members
						return true;
					}
					else if (ReferenceEquals(this.PersonalDom.GetSpouse(character), legalHead))
					{
						// spouse of house head
						return true;
					}

					// Any entry in the heir list counts, whatever the type of the ruling house.
					if (character.Get<CharacterInheritance>().RulingHouseWhereHeirList.Any())
					{
						// heir of a ruling house
						return true;
					}
				}
			}
			return false;
		}

		public bool WasImportantMemberOfHouse(Character character, WorldTime atTime)
		{
			// A null time, or one equal to the current time, takes the live path. This avoids the
			// time-indexed lookups when they would give the same answer.
			if (atTime == null || atTime.IsTheSameAs(this.Game.Galaxy.CurrentTime))
			{
				return IsImportantMemberOfHouse(character);
			}

			var house = character.GetHouseAtTime(atTime);
			if (house != null)
			{
				var legalHead = house.GetLegalHeadAtTime(atTime);
				if (legalHead != null && !ReferenceEquals(legalHead, character))
				{
					if (ReferenceEquals(house.GetActingHeadAtTime(atTime), character))
					{
						// acting head
						return true;
					}
					else if (ReferenceEquals(character.Father, legalHead) || ReferenceEquals(character.Mother, legalHead) ||
									 (character.Father != null && ReferenceEquals(character.Father, legalHead.Father)) ||
									 (character.Mother != null && ReferenceEquals(character.Mother, legalHead.Mother)) ||
									 ReferenceEquals(legalHead.Mother, character) ||
									 ReferenceEquals(legalHead.Father, character))
					{
						// parent or one of full sibling of the new head of house
						// stipulating to be safe
						return true;
					}

										// member of important institution
										if (this.Roles.WasCouncilMember(character,atTime))
					{
						// council members
						return true;
					}
					else if (ReferenceEquals(this.PersonalDom.GetSpouseAtTime(character, atTime), legalHead))
					{
						// spouse of house head
						return true;
					}



					// The time-indexed heir list stands in for RulingHouseWhereHeirList, which
					// only reflects the present.
					if (character.Get<CharacterInheritance>().GetInheritingRulingHousesWhereHeirAtTime(atTime).Any())
					{
						// heir of a ruling house
						return true;
					}
				}
			}
			return false;
		}


		internal RankInHouse GetRankInHouse(Character character)
		{
			// Living characters are judged on current state: the head first, then the
			// important-member test.
			if (character.IsAlive())
			{
				if (character.IsHead())
				{
					return RankInHouse.Head;
				}
				else if (this.IsImportantMemberOfHouse(character))
				{
					return RankInHouse.Important;
				}
				else
				{
					return RankInHouse.Member;
				}
			}
			else
			{
				// A dead character is judged at the death tick with the subtick moved 50 earlier,
				// clamped at zero. For example, subtick 30 becomes 0, so the state just before
				// death is read rather than the state after.
				return GetRankInHouseAtTime(character, new WorldTime( character.DeathDate.Tick, Math.Max(0, character.DeathDate.SubTick - 50)));
			}
		}

		internal RankInHouse GetRankInHouseAtTime(Character character, WorldTime atTime)
		{
			if (atTime == null)
			{
				// A null time falls back to the current-state version. That version never passes
				// null back here, so the two methods do not loop.
				return GetRankInHouse(character);
			}
			if (this.CoreDom.Traversal.WasHead(character, atTime))
			{
				return RankInHouse.Head;
			}
			else if (this.WasImportantMemberOfHouse(character, atTime))
			{
				return RankInHouse.Important;
			}
			else
			{
				return RankInHouse.Member;
			}
		}
	}
}
