/*
 * Works out a character's social Rank from where the character's house stands: whether it is
 * ruling, leading or archon. Within that, the rank depends on the character's place in the house:
 * head, acting head, close kin of the legal head, council member or spouse of the head. Heir
 * status then raises the result to a floor. CalculateMasked reads the present through the masked
 * traversal, while Calculate answers for any WorldTime through time-indexed queries. The
 * constructor subscribes the calculator to edge-change, council and spouse events. Each handler
 * marks the cached CharacterSocialRank dirty, either for single characters or for every living
 * member of an affected house.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;

namespace Telmetra.StarDynasties.Engine.SocialRank
{
  class SocialRankCalculator : IEntityEventSubscriber<CharacterHouseChangedEventArgs>,
                               IEntityEventSubscriber<LegalHeadChangedEventArgs>,
                               IEntityEventSubscriber<ActingHeadChangedEventArgs>,
                               IEntityEventSubscriber<RulingHouseChangedEventArgs>,
                               IEntityEventSubscriber<SystemFactionChangedEventArgs>,
                               IEntityEventSubscriber<FactionCapitalChangedEventArgs>,
                               IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
                               IEntityEventSubscriber<MasterFactionChangedEventArgs>,
                               IEntityEventSubscriber<CouncilMemberChangedEventArgs>,
                               IEntityEventSubscriber<CharacterSpouseChangedEventArgs>,
                               IEntityEventSubscriber<CharacterHouseInheritanceChangedEventArgs>
  {
    private readonly Game Game;
    private readonly RolesDom Roles;
    private readonly PersonalDom Personal;
    private readonly CoreDom CoreDom;

    /// <summary>
    /// Always true, so this subscriber never turns itself off.
    /// </summary>
    public bool IsEnabled { get { return true; } }


    public SocialRankCalculator(Game game)
    {
      this.Game = game;
      this.Roles = this.Game.Domains.Get<RolesDom>();
      this.Personal = this.Game.Domains.Get<PersonalDom>();
      this.CoreDom = this.Game.Domains.Get<CoreDom>();
      // Subscribing here means any construction of this class starts receiving events at once,
      // before any rank has been computed.
      this.CoreDom.EdgeChanges.CharacterHouseChangedEvent.Subscribe(this);
      this.CoreDom.EdgeChanges.RulingHouseChangedEvent.Subscribe(this);
      this.CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
      this.CoreDom.EdgeChanges.FactionCapitalChangedEvent.Subscribe(this);
      this.CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
      this.CoreDom.EdgeChanges.MasterFactionChangedEvent.Subscribe(this);
      this.Roles.CouncilMemberChangedEvent.Subscribe(this);
      this.Personal.CharacterSpouseChangedEvent.Subscribe(this);
    }


    // ---


    public Rank CalculateMasked(Character character)
    {
      // A character with no house keeps Insignificant and skips the heir check below.
      var rank = Rank.Insignificant;
      var house = this.CoreDom.MaskedTraversal.GetHouse(character);
      if (house == null)
      {
	return rank;
      }

      var lHead = this.CoreDom.MaskedTraversal.GetLegalHead(house);
      var aHead = this.CoreDom.MaskedTraversal.GetActingHead(house);

      var star = this.CoreDom.MaskedTraversal.GetHomeSystem(house);
      var rlesHouse = this.CoreDom.MaskedTraversal.GetRulingHouse(star);
      // The house counts as ruling only if it is the ruling house of its own home system.
      if (ReferenceEquals(house, rlesHouse))
      {
	// current ruling house
	var faction = this.CoreDom.MaskedTraversal.GetFaction(star);
	// The next tier is reached only when the ruling house also leads the faction of that system.
	var lhShip = this.CoreDom.MaskedTraversal.GetLeadingHouse(faction);
	if (ReferenceEquals(house, lhShip))
	{
	  // leading house
	  var league = this.CoreDom.MaskedTraversal.GetLeague(faction);
	  var langHouse = this.CoreDom.MaskedTraversal.GetArchonHouse(league);
	  // Archon ranks apply only when the league holds more than one faction. With a single-faction
	  // league, an archon house falls through to the leading-house table, so its head gets High
	  // rather than Highest.
	  if (ReferenceEquals(house, langHouse) && this.CoreDom.MaskedTraversal.GetFactions(league).Count > 1)
	  {
	    // archon house
	    // highest is in case of a schism
	    if (ReferenceEquals(character, lHead))
	    {
	      // head of house
	      rank = Rank.Highest; // highest
	    }
	    else if (ReferenceEquals(character, aHead))
	    {
	      // The acting head ranks one step below the legal head, the same as close kin.
	      rank = Rank.High;
	    }
	    else if (lHead != null && (ReferenceEquals(character.Father, lHead) || ReferenceEquals(character.Mother, lHead) ||
                                       (character.Father != null && ReferenceEquals(character.Father, lHead.Father)) ||
                                       (character.Mother != null && ReferenceEquals(character.Mother, lHead.Mother)) ||
                                       ReferenceEquals(lHead.Mother, character) ||
                                       ReferenceEquals(lHead.Father, character)))
	    {
	      // parent or one of full sibling of the new head of house
	      // stipulating to be safe
	      rank = Rank.High;
	    }
	    else
	    {
	      // general house member, superior to members of the other House type
	      if (this.Roles.IsCouncilMember(character))
	      {
		// council members
		rank = Rank.High;
	      }
	      else if (ReferenceEquals(this.Personal.GetSpouse(character), lHead))
	      {
		// spouse of house head
		rank = Rank.High;
	      }
	      else
	      {
		// relative of house head
		rank = Rank.Medium;
	      }
	    }
	  }
	  else
	  {
	    // leading house non archon
	    if (ReferenceEquals(character, lHead))
	    {
	      // head of house
	      rank = Rank.High; // high
	    }
	    else if (ReferenceEquals(character, aHead))
	    {
	      // acting head
	      rank = Rank.Medium;
	    }
	    else if (lHead != null && (ReferenceEquals(character.Father, lHead) || ReferenceEquals(character.Mother, lHead) ||
                                       (character.Father != null && ReferenceEquals(character.Father, lHead.Father)) ||
                                       (character.Mother != null && ReferenceEquals(character.Mother, lHead.Mother)) ||
                                       ReferenceEquals(lHead.Mother, character) ||
                                       ReferenceEquals(lHead.Father, character)))
	    {
	      // parent or one of full sibling of the new head of house
	      // stipulating to be safe
	      rank = Rank.Medium;
	    }
	    else
	    {
	      // general house member, superior to members of the other House type
	      if (this.Roles.IsCouncilMember(character))
	      {
		// council members
		rank = Rank.Medium;
	      }
	      else if (ReferenceEquals(this.Personal.GetSpouse(character), lHead))
	      {
		// spouse of house head
		rank = Rank.Medium;
	      }
	      else
	      {
		// relative of house head
		rank = Rank.Low; // low
	      }
	    }
	  }
	}
	else if (ReferenceEquals(character, lHead))
	{
	  // head of ruling house
	  rank = Rank.Medium;
	}
	else
	{
	  // Members of a ruling house that is not leading get Low, unless they are its head. A house
	  // that is not ruling at all gives Low only to its legal head, and everyone else stays
	  // Insignificant.
	  rank = Rank.Low;
	}
      }
      else if (ReferenceEquals(character, lHead))
      {
	// head of house
	rank = Rank.Low;
      }

      // taking in consideration inheritance
      var het = character.Get<CharacterInheritance>().HighestRankingRulingHouseWhereHeir;
      // Heir status sets a floor by house type: archon gives High, leading gives Medium, ruling
      // gives Low. Any other type leaves the floor at Insignificant.
      if (het != null)
      {
	var heirRHType = this.CoreDom.MaskedTraversal.GetHouseType(het);
	var inheritanceRank = Rank.Insignificant;
				if (heirRHType == HouseType.Archon)
				{
					inheritanceRank = Rank.High;
				}
				else if (heirRHType == HouseType.Leading)
				{
					inheritanceRank = Rank.Medium; // Medium
				}
				else if (heirRHType == HouseType.Ruling)
				{
					inheritanceRank = Rank.Low; // Low
				}
				// Math.Max on the underlying ints keeps whichever rank has the larger enum value.
				// For example, a Low member who is heir to an archon house ends with High.
				rank = (Rank)Math.Max((int)inheritanceRank, (int)rank);
			}
			return rank;
		}


		/// <summary>
		/// This mirrors CalculateMasked, but every lookup is taken at atTime. The archon test here
		/// is WasArchonHouse alone, with no count of the league's factions.
		/// </summary>
		public Rank Calculate(Character character, WorldTime atTime = null)
		{
			if(atTime==null)
			{
				// Leaving atTime out or passing null evaluates the present.
				atTime = this.Game.Galaxy.CurrentTime;
			}

			var rank = Rank.Insignificant;
			var house = character.GetHouseAtTime(atTime);
			if (house == null)
			{
				return rank;
			}
			var lHead = house.GetLegalHeadAtTime(atTime);

			// Each tier test reads the house's status as it stood at atTime, so the same character
			// can get different ranks at different times.
			if (this.CoreDom.Traversal.WasRulingHouse(house,atTime))
			{
				// current ruling house
				if (this.CoreDom.Traversal.WasLeadingHouse(house, atTime))
				{
					// leading house
					if (this.CoreDom.Traversal.WasArchonHouse(house, atTime))
					{
						// archon house
						// highest is in case of a schism
						if (ReferenceEquals(character, lHead))
						{
							// head of house
							rank = Rank.Highest; // highest
						}
						else if (this.CoreDom.Traversal.WasActing(character, atTime))
						{
							rank = Rank.High;
						}
						else if (lHead != null && (ReferenceEquals(character.Father, lHead) || ReferenceEquals(character.Mother, lHead) ||
																			(character.Father != null && ReferenceEquals(character.Father, lHead.Father)) ||
																			(character.Mother != null && ReferenceEquals(character.Mother, lHead.Mother)) ||
																			ReferenceEquals(lHead.Mother, character) ||
																			ReferenceEquals(lHead.Father, character)))
						{
							// parent or one of full sibling of the new head of house
							// stipulating to be safe
							rank = Rank.High;
						}
						else
						{
							// general house member, superior to members of the other House type
							if (this.Roles.WasCouncilMember(character,atTime))
							{
								// council members
								rank = Rank.High;
							}
							else if (ReferenceEquals(this.Personal.GetSpouseAtTime(character, atTime), lHead))
							{
								// spouse of house head
								rank = Rank.High;
							}
							else
							{
								// relative of house head
								rank = Rank.Medium;
							}
						}
					}
					else
					{
						// leading house non archon
						if (ReferenceEquals(character, lHead))
						{
							// head of house
							rank = Rank.High; // high
						}
						else if (this.CoreDom.Traversal.WasActing(character, atTime))
						{
							// acting head
							rank = Rank.Medium;
						}
						else if (lHead != null && (ReferenceEquals(character.Father, lHead) || ReferenceEquals(character.Mother, lHead) ||
																			(character.Father != null && ReferenceEquals(character.Father, lHead.Father)) ||
																			(character.Mother != null && ReferenceEquals(character.Mother, lHead.Mother)) ||
																			ReferenceEquals(lHead.Mother, character) ||
																			ReferenceEquals(lHead.Father, character)))
						{
							// parent or one of full sibling of the new head of house
							// stipulating to be safe
							rank = Rank.Medium;
						}
						else
						{
							// general house member, superior to members of the other House type
							if (this.Roles.WasCouncilMember(character, atTime))
							{
								// council members
								rank = Rank.Medium;
							}
							else if (ReferenceEquals(this.Personal.GetSpouseAtTime(character, atTime), lHead))
							{
								// spouse of house head
								rank = Rank.Medium;
							}
							else
							{
								// relative of house head
								rank = Rank.Low; // low
							}
						}
					}
				}
				else if (ReferenceEquals(character, lHead))
				{
					// head of ruling house
					rank = Rank.Medium;
				}
				else
				{
					rank = Rank.Low;
				}
			}
			else if (ReferenceEquals(character, lHead))
			{
				// head of house
				rank = Rank.Low;
			}

			// taking in consideration inheritance
			var het = character.Get<CharacterInheritance>().GetHighestRankingRulingHouseWhereHeirAtTime(atTime);
			if (het != null)
			{
				// Here the house type comes from the heir house itself, not from the masked
				// traversal.
				var heirRHType = het.GetHouseType();
				var inheritanceRank = Rank.Insignificant;
				if (heirRHType == HouseType.Archon)
				{
					inheritanceRank = Rank.High;
				}
				else if (heirRHType == HouseType.Leading)
				{
					inheritanceRank = Rank.Medium; // Medium
				}
				else if (heirRHType == HouseType.Ruling)
				{
					inheritanceRank = Rank.Low; // Low
				}
				// The heir floor is applied the same way as in CalculateMasked.
				rank = (Rank)Math.Max((int)inheritanceRank, (int)rank);
			}

			return rank;
		}


		// ---


		public void HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs)
		{
			// Only the character who changed house is marked. The rank of others in the old or new
			// house is left as cached.
			eventArgs.Character.Get<CharacterSocialRank>().MarkAsDirty();
		}


		public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
		{
			// Both heads are marked because one loses the rank and the other gains it. Null heads
			// are skipped by MarkCacheDirty.
			this.MarkCacheDirty(eventArgs.PrevLegalHead);
			this.MarkCacheDirty(eventArgs.NewLegalHead);
		}


		public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
		{
			this.MarkCacheDirty(eventArgs.PrevActingHead);
			this.MarkCacheDirty(eventArgs.NewActingHead);
		}


		public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
		{
			// A change of ruling house moves every living member of both houses between tiers, so
			// all of them are marked.
			this.MarkCachesDirty(eventArgs.PrevRulingHouse);
			this.MarkCachesDirty(eventArgs.NewRulingHouse);
		}


		public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
		{
			// Changing a system's faction can change whether its ruling house leads. If the system
			// has no ruling house, nothing is marked.
			this.MarkCachesDirty(eventArgs.StarSystem.RulingHouse);
		}


		public void HandleEvent(Entity entity, FactionCapitalChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevCapitalSystem != null)
			{
				// Either capital system may be null, and each is checked before its ruling house
				// is read.
				this.MarkCachesDirty(eventArgs.PrevCapitalSystem.RulingHouse);
			}
			if (eventArgs.NewCapitalSystem != null)
			{
				this.MarkCachesDirty(eventArgs.NewCapitalSystem.RulingHouse);
			}
		}


		public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
		{
			// used to check for archon house
			this.MarkCachesDirty(eventArgs.Faction.GetLeadingHouse());
		}


		/// <summary>
		/// The leading houses of both master factions are marked, since their leading or archon
		/// standing may have moved.
		/// </summary>
		public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevMasterFaction != null)
			{
				this.MarkCachesDirty(eventArgs.PrevMasterFaction.GetLeadingHouse());
			}
			if (eventArgs.NewMasterFaction != null)
			{
				this.MarkCachesDirty(eventArgs.NewMasterFaction.GetLeadingHouse());
			}
		}


		public void HandleEvent(Entity entity, CouncilMemberChangedEventArgs eventArgs)
		{
			// The departing and arriving council members both change their council-based rank.
			this.MarkCacheDirty(eventArgs.OldCouncilMember);
			this.MarkCacheDirty(eventArgs.NewCouncilMember);
		}


		public void HandleEvent(Entity entity, CharacterSpouseChangedEventArgs eventArgs)
		{
			// Only the character named in the event is marked, so the spouse's own cache is left
			// alone.
			this.MarkCacheDirty(eventArgs.Character);
		}


		public void HandleEvent(Entity entity, CharacterHouseInheritanceChangedEventArgs eventArgs)
		{
			this.MarkCacheDirty(eventArgs.Character);
		}


		// ---


		private void MarkCacheDirty(Character character)
		{
			// A null character is ignored, so handlers can pass optional previous or new values
			// without checking them.
			if (character != null)
			{
				character.Get<CharacterSocialRank>().MarkAsDirty();
			}
		}


		private void MarkCachesDirty(House house)
		{
			if (house != null)
			{
				// Only living members are marked. Dead members keep whatever rank was last cached.
				foreach (var charact in house.LivingMemberList)
				{
					charact.Get<CharacterSocialRank>().MarkAsDirty();
				}
			}
		}
	}
}
