/*
 * Exposes a House model as a read-only view: most properties first call ConfirmState(), then read
 * a domain system from Game.Domains or a component on the House, and wrap any entity they return
 * through GetView<T>. Properties answer for the present, while the methods that take a WorldTime
 * ask the CoreDom traversal or the House for past state. The debug members build on the base
 * class's results and add the faction's entries when the house is leading, plus the league's when
 * it is also archon. GetDomain climbs from house to faction to league to find the highest level
 * this house stands for.
 */
namespace Telmetra.StarDynasties.Engine.Views {
	using System.Collections.Generic;
	using System.Linq;

	using DomainComponentModel;
	using EconomySys;
	using Telmetra.StarDynasties.Engine;
	using Telmetra.StarDynasties.Engine.ChildrenSys;
	using Telmetra.StarDynasties.Engine.Data;
	using Telmetra.StarDynasties.Engine.Data.Entities;
	using Telmetra.StarDynasties.Engine.Diagnostics;
	using Telmetra.StarDynasties.Engine.Inheritance;
	using Telmetra.StarDynasties.Engine.Simulation;
	using Telmetra.StarDynasties.Engine.Simulation.Core;
	using Telmetra.StarDynasties.Engine.Simulation.Military;
	using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
	using Telmetra.StarDynasties.Engine.Simulation.Roles;
	using Telmetra.StarDynasties.Engine.Simulation.States;
	using Telmetra.StarDynasties.Engine.Text;
	using Telmetra.StarDynasties.Engine.Views.Views;

	public class HouseView : EntityView, IDomainView {

		#region Properties

		/// <summary>
		/// Casts the underlying Model, so the view must have been built over a House; any other
		/// model makes this throw InvalidCastException.
		/// </summary>
		internal House House
		{
			get { return (House)Model; }
		}

		public int ID
		{
			get { return House.ID; }
		}

		#region Military

		public FleetStrength MilitaryStrength
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<MilitaryDom>().GetStrength(House);
			}
		}

		public FleetStrength MaxMilitaryStrength
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<MilitaryDom>().GetMaxStrength(House);
			}
		}

		/// <summary>
		/// Unlike the other strength figures, this comes from the house's HouseMilitary component
		/// rather than from MilitaryDom.
		/// </summary>
		public FleetStrength MilitaryIncreaseNextTick
		{
			get
			{
				ConfirmState();
				return House.Get<HouseMilitary>().GetIncreaseNextTick();
			}
		}

		public float MilitarySkillBonus
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<MilitaryDom>().GetStrengthBonusFromMilAbility(House);
			}
		}

		public float MilitaryLeadingBonus
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<MilitaryDom>().GetStrengthBonusFromFleetLeadingHouseMilAbility(House);
			}
		}

		#endregion

		public override bool IsVisible
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<VisibilityDom>().IsVisible(House);
			}
		}

		#region Current

		/// <summary>
		/// The legal, acting and current heads each come from a separate House call, so a
		/// maintainer must not assume they are the same character.
		/// </summary>
		public CharacterView LegalHead
		{
			get
			{
				ConfirmState();
				return GetView<CharacterView>(House.LegalHead);
			}
		}

		public CharacterView ActingHead
		{
			get
			{
				ConfirmState();
				return GetView<CharacterView>(House.GetActingHead());
			}
		}

		public CharacterView CurrentHead
		{
			get
			{
				ConfirmState();
				return GetView<CharacterView>(House.GetCurrentHead());
			}
		}

		public CharacterView Heir
		{
			get
			{
				ConfirmState();
				// The heir is worked out from the legal head, not from the acting or current head.
				return GetView<CharacterView>(Game.Domains.Get<InheritanceDom>().IdentifyHeir(House.LegalHead));
			}
		}

		public StarSystemView HomeSystem
		{
			get
			{
				ConfirmState();
				return GetView<StarSystemView>(House.HomeSystem);
			}
		}

		public FactionView Faction
		{
			get
			{
				ConfirmState();
				return GetView<FactionView>(House.GetFaction());
			}
		}

		public LeagueView League
		{
			get
			{
				ConfirmState();
				return GetView<LeagueView>(House.GetLeague());
			}
		}

		public IEnumerable<CharacterView> Members
		{
			get
			{
				ConfirmState();
				// Select is lazy: ConfirmState runs when the property is read, but each
				// CharacterView is only made when the caller enumerates, against the membership at
				// that moment.
				return House.LivingMemberList.Select(c => GetView<CharacterView>(c));
			}
		}

		public IEnumerable<CharacterView> HostedMembers
		{
			get
			{
				ConfirmState();
				return House.Get<HouseCore>().HostedCharacters.Select(c => GetView<CharacterView>(c));
			}
		}

		public HouseFlag Flag
		{
			get
			{
				ConfirmState();
				return House.Flag;
			}
		}

		public IEnumerable<HouseArea> HouseAreas
		{
			get
			{
				ConfirmState();
				// Yields one HouseArea per role from RolesDom.GetRoles(), pairing that role's area
				// name, the house's score for it and a view of the council member holding it. Like
				// Members, it is evaluated lazily.
				return RolesDom.GetRoles()
					.Select(r => new HouseArea(RolesDom.GetRoleAreaName(r),
						House.Get<HouseAreaScores>().GetRoleScore(r),
						GetView<CharacterView>(this.Game.Domains.Get<RolesDom>().GetCouncilMember(House, r))));
			}
		}

		public int FairPopulationLimit
		{
			get
			{
				ConfirmState();
				// A house may lack the children component; in that case the limit reads as 0
				// instead of throwing.
				if (House.Get<HouseChildrenComponent>() != null)
				{
					return House.Get<HouseChildrenComponent>().GetFairPopulationLimit();
				}
				else
				{
					return 0;
				}
			}
		}

		public LazyText FairPopulationLimitTooltip
		{
			get
			{
				ConfirmState();
				return HouseChildrenComponent.GetFairPopulationLimitTooltip(this.Game, this.House);
			}
		}

		public bool IsPlayerHouse
		{
			get {
				ConfirmState();
				return House.IsPlayerHouse();
			}
		}

		public bool IsRulingHouse
		{
			get {
				ConfirmState();
				return House.IsRuling();
			}
		}

		public bool IsLeadingHouse
		{
			get {
				ConfirmState();
				return House.IsLeading();
			}
		}

		public bool IsArchonHouse
		{
			get {
				ConfirmState();
				return House.IsArchon();
			}
		}

		public IEnumerable<ITextElement> States
		{
			get {
				ConfirmState();
				return Game.Domains.Get<StateDom>().GetStates(House).Cast<ITextElement>();
			}
		}

		public float FinalIncomeThisTick
		{
			get {
				ConfirmState();
				var economy = House.Get<HouseEconomy>();
				// Houses without an economy component report zero income.
				return economy == null ? 0 : economy.NetIncomeThisTick;
			}
		}

		public HouseType HouseType
		{
			get {
				ConfirmState();
				return House.GetHouseType();
			}
		}

		#endregion Current

		#endregion Properties

		#region ToString()

		/// <summary>
		/// Forces visibility so that a house hidden from the player still shows its real name in
		/// debug output and logs.
		/// </summary>
		public override string ToString()
		{
			return GetName(true);
		}

		public override string GetName(bool forceVisibility = false)
		{
			return House.GetName(forceVisibility);
		}

		#endregion ToString()


		#region Debug

		#region GetDebug

		/// <summary>
		/// As an iterator, nothing runs until enumeration, so IsLeading and IsArchon are checked
		/// against the house's state at that time. Base events come first, then the faction's
		/// events only if the house leads its faction, then the league's only if it is also archon.
		/// </summary>
		public override IEnumerable<DebugAction> DebugStoryEvents
		{
			get
			{
				foreach (var action in base.DebugStoryEvents)
				{
					yield return action;
				}
				if (this.House.IsLeading())
				{
					Faction faction = this.House.GetFaction();
					foreach (var action in Game.Debug.GetStoryEvents(faction))
					{
						yield return action;
					}
					if (this.House.IsArchon())
					{
						foreach (var action in Game.Debug.GetStoryEvents(faction.League))
						{
							yield return action;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the same layered order as DebugStoryEvents: base actions, then faction actions
		/// for a leading house, then league actions for an archon house.
		/// </summary>
		public override IEnumerable<DebugAction> GetDebugActions(DebugVisibility maxVis = DebugVisibility.Internal)
		{
			foreach (var action in base.GetDebugActions(maxVis))
			{
				yield return action;
			}

			if (this.House.IsLeading())
			{
				Faction faction = this.House.GetFaction();
				foreach (var action in Game.Debug.GetDebugActions(faction, maxVis))
				{
					yield return action;
				}
				if (this.House.IsArchon())
				{
					foreach (var action in Game.Debug.GetDebugActions(faction.League, maxVis))
					{
						yield return action;
					}
				}
			}
		}

		public override IEnumerable<DebugAction> GetDebugActions(ViewBase target, DebugVisibility maxVis = DebugVisibility.Internal)
		{
			// If the target's model is not an Entity, the sequence is empty; even the base actions
			// are skipped.
			var thisAsTarget = target.Model as Entity;
			if (thisAsTarget != null)
			{
				foreach (var action in base.GetDebugActions(target, maxVis))
				{
					yield return action;
				}
				if (this.House.IsLeading())
				{
					Faction faction = this.House.GetFaction();
					foreach (var action in Game.Debug.GetDebugActions(faction, thisAsTarget, maxVis))
					{
						yield return action;
					}
					if (this.House.IsArchon())
					{
						foreach (var action in Game.Debug.GetDebugActions(faction.League, thisAsTarget, maxVis))
						{
							yield return action;
						}
					}
				}
			}
		}

		/// <summary>
		/// Layers base entries, then faction entries if leading, then league entries if archon,
		/// just as the action lists do.
		/// </summary>
		public override IEnumerable<DebugGetData> GetDebugGetDatas(DebugVisibility maxVis = DebugVisibility.Internal)
		{
			foreach (DebugGetData get in base.GetDebugGetDatas(maxVis))
			{
				yield return get;
			}

			if (this.House.IsLeading())
			{
				Faction faction = this.House.GetFaction();
				foreach (DebugGetData get in Game.Debug.GetDebugGetDatas(faction, maxVis))
				{
					yield return get;
				}
				if (this.House.IsArchon())
				{
					foreach (DebugGetData get in Game.Debug.GetDebugGetDatas(faction.League, maxVis))
					{
						yield return get;
					}
				}
			}
		}

		public override IEnumerable<DebugGetData> GetDebugGetDatas(ViewBase target, DebugVisibility maxVis = DebugVisibility.Internal)
		{
			// A target whose model is not an Entity yields nothing at all.
			var thisAsTarget = target.Model as Entity;
			if (thisAsTarget != null)
			{
				foreach (DebugGetData get in base.GetDebugGetDatas(target, maxVis))
				{
					yield return get;
				}
				if (this.House.IsLeading())
				{
					Faction faction = this.House.GetFaction();

					foreach (DebugGetData get in Game.Debug.GetDebugGetDatas(faction, thisAsTarget, maxVis))
					{
						yield return get;
					}
					if (this.House.IsArchon())
					{
						foreach (DebugGetData get in Game.Debug.GetDebugGetDatas(faction.League, thisAsTarget, maxVis))
						{
							yield return get;
						}
					}
				}
			}
		}
		#endregion GetDebug

		#endregion Debug

		#region Methods

		/// <summary>
		/// Appends to the caller's list without clearing it, so subjects add up over repeated
		/// calls.
		/// </summary>
		public void GetSubjects(IList<HouseView> subjectList)
		{
			foreach (House house in Game.Domains.Get<CoreDom>().Traversal.GetSubjects(this.House))
			{
				subjectList.Add(GetView<HouseView>(house));
			}
		}

		/// <summary>
		/// Climbs only while each link holds: the house rules its home system, that system is its
		/// faction's capital, and that faction is its league's master. If all three hold it returns
		/// the LeagueView; if only the first two hold, the FactionView; otherwise the house itself.
		/// For example, a house ruling the capital of a faction that is not the league master gets
		/// the FactionView. A null atTime uses current state, and any other value uses the
		/// time-based lookups.
		/// </summary>
		public EntityView GetDomain(WorldTime atTime = null)
		{
			if (atTime == null)
			{
				StarSystem homeSystem = House.HomeSystem;
				if (homeSystem != null && homeSystem.RulingHouse == House)
				{
					Faction faction = homeSystem.Faction;
					if (faction != null && faction.CapitalSystem == homeSystem)
					{
						var league = faction.League;
						if (league != null && league.MasterFaction == faction)
						{
							return GetView<LeagueView>(league);
						}
						else
						{
							return GetView<FactionView>(faction);
						}
					}
				}
			}
			else
			{
				StarSystem homeSystem = House.GetHomeSystemAtTime(atTime);
				if (homeSystem != null && homeSystem.GetRulingHouseAtTime(atTime) == House)
				{
					Faction faction = homeSystem.GetFactionAtTime(atTime);
					if (faction != null && faction.GetCapitalSystemAtTime(atTime) == homeSystem)
					{
						var league = faction.GetLeagueAtTime(atTime);
						if (league != null && league.GetMasterFactionAtTime(atTime) == faction)
						{
							return GetView<LeagueView>(league);
						}
						else
						{
							return GetView<FactionView>(faction);
						}
					}
				}
			}
			return this;
		}

		public StarSystemView GetHomeSystemAtTime(WorldTime atTime)
		{
			return GetView<StarSystemView>(this.House.GetHomeSystemAtTime(atTime));
		}

		public bool WasLeadingHouseAtTime(WorldTime atTime)
		{
			return Game.Domains.Get<CoreDom>().Traversal.WasLeadingHouse(this.House, atTime);
		}

		public HouseType GetHouseTypeAtTime(WorldTime atTime)
		{
			// Asserts a static game even when atTime is null and the current house type is
			// returned.
			Error.Assert(Game.IsStatic);
			return atTime == null
				? House.GetHouseType()
				: Game.Domains.Get<CoreDom>().Traversal.GetHouseTypeAtTime(House, atTime);
		}

		#region Static

		/// <summary>
		/// A house's character at a given time is whoever was its current head then, as the
		/// traversal reports.
		/// </summary>
		public override CharacterView GetCharacterAtTime(WorldTime atTime)
		{
			ConfirmState();
			return GetView<CharacterView>(Game.Domains.Get<CoreDom>().Traversal.GetCurrentHeadAtTime(House, atTime));
		}

		/// <summary>
		/// A house is its own house at every time, so atTime is ignored.
		/// </summary>
		public override HouseView GetHouseAtTime(WorldTime atTime)
		{
			return this;
		}

		public override StarSystemView GetStarSystemAtTime(WorldTime atTime)
		{
			ConfirmState();
			return GetView<StarSystemView>(House.GetHomeSystemAtTime(atTime));
		}

		public override FactionView GetFactionAtTime(WorldTime atTime)
		{
			ConfirmState();
			return GetView<FactionView>(Game.Domains.Get<CoreDom>().Traversal.GetFactionAtTime(House, atTime));
		}

		public override LeagueView GetLeagueAtTime(WorldTime atTime)
		{
			ConfirmState();
			return GetView<LeagueView>(Game.Domains.Get<CoreDom>().Traversal.GetLeagueAtTime(House, atTime));
		}

		#endregion Static

		/// <summary>
		/// Read-only per-role summary that HouseAreas builds; the fields are readonly and set only
		/// in the constructor.
		/// </summary>
		public class HouseArea
		{
			public readonly string Name;
			public readonly float Score;
			public readonly CharacterView CouncilMember;

			public HouseArea(string name, float score, CharacterView councilMember)
			{
				this.Name = name;
				this.Score = score;
				this.CouncilMember = councilMember;
			}
		}

		#endregion Methods

	}
}
