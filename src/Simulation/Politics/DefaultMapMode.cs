/*
 * Works out how each star system looks on the galaxy map from who owns it, which league that owner
 * belongs to, and its wars as seen from a focus faction. The color and tooltip methods pick the
 * focus the same way: a Faction focus is used as is, a leading House stands for its faction, and
 * otherwise the player's faction is used. GetColors gives a faint fill plus a contrast stripe, and
 * GetTooltip explains that stripe only in vassal-wars mode. Anything the viewer cannot see, per
 * VisibilityDom, comes out transparent. The three constructors differ only in how Icon is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Map;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics
{
	internal class DefaultMapMode : IMapMode
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (DefaultMapMode));
		/// <summary>
		/// Base fill opacity. Master factions multiply it by LeagueAlphaMultiplier, so 0.1 becomes
		/// 0.135 and league leaders stand out slightly.
		/// </summary>
		protected const float RegionFillAlpha = 0.1f;
		protected const float LeagueAlphaMultiplier = 1.35f;

		/// <summary>
		/// Stripe colors are drawn at half opacity. The tooltip legends rebuild them at alpha 1 so
		/// the legend words match the stripes.
		/// </summary>
		protected static readonly RGBColor WarColor = new RGBColor(ColorLibrary.Negative, 0.5f);
		protected static readonly RGBColor VassalAtWarColor = new RGBColor(ColorLibrary.NeutralValue, 0.5f);
		protected static readonly RGBColor ExternalAtWarWithVassalColor = new RGBColor(RGBColor.Lerp(ColorLibrary.Negative, ColorLibrary.NeutralValue, 0.5f), 0.5f);
		protected static readonly RGBColor CapitalLeaderColor = ColorLibrary.RankLeader;
		protected static readonly RGBColor CapitalArchonColor = ColorLibrary.RankArchon;

		protected readonly Game Game;
		protected readonly PoliticsDom PoliticsDom;
		protected readonly VisibilityDom VisibilityDom;
		protected readonly StateDom StateDom;

		/// <summary>
		/// Protected so subclasses can change them. ShowDirectWars is always set to true by the
		/// constructor and is read only when ShowVassalWars is false.
		/// </summary>
		protected bool ShowStates;
		protected bool ShowCapital;
		protected bool ShowDirectWars;
		protected bool ShowVassalWars;

		public virtual ITextElement Icon { get; protected set; }

		/// <summary>
		/// Primary constructor, which every other overload chains to. It fetches the three domains
		/// once, so Game.Domains must already hold them. Icon is left null when overrideIcon is
		/// null.
		/// </summary>
		public DefaultMapMode(Game game, ITextElement overrideIcon, bool showStates = true, bool showCapital = true, bool showVassalWars = false)
		{
			Game = game;
			Icon = overrideIcon;
			ShowStates = showStates;
			ShowCapital = showCapital;
			ShowVassalWars = showVassalWars;
			ShowDirectWars = true;

			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			StateDom = Game.Domains.Get<StateDom>();
			VisibilityDom = Game.Domains.Get<VisibilityDom>();
		}

		/// <summary>
		/// Replaces the null Icon left by the chained constructor. The element id includes the
		/// runtime type name, so each subclass gets its own id.
		/// </summary>
		public DefaultMapMode(Game game, IImage overrideImage, LazyText overrideTooltip, bool showStates = true, bool showCapital = true, bool showVassalWars = false)
			: this(game, overrideIcon: null, showStates: showStates, showCapital: showCapital, showVassalWars: showVassalWars)
		{
			Icon = new SimpleTextElement("MapMode: " + GetType().Name, overrideImage, null, overrideTooltip);
		}

		/// <summary>
		/// Builds one of two built-in icons depending on ShowVassalWars. The legend text embeds the
		/// stripe colors themselves.
		/// </summary>
		public DefaultMapMode(Game game, bool showStates = true, bool showCapital = true, bool showVassalWars = false)
			: this(game, overrideIcon: null, showStates: showStates, showCapital: showCapital, showVassalWars: showVassalWars)
		{
			if (ShowVassalWars)
			{
				var icons = LazyText.Get("Show Vassals' Wars" + Environment.NewLine + Environment.NewLine +
					"Factions are shown in that faction's color.  Vassal factions are striped with their league's color." + Environment.NewLine +
					"- Factions the focused faction is at war with are striped in <" + new RGBColor(WarColor, 1f) + ">red</color>." + Environment.NewLine +
					"- Factions that one or more of the focused faction's vassals are at war with are striped in <" + new RGBColor(ExternalAtWarWithVassalColor, 1f) + ">orange</color>." + Environment.NewLine +
					"- Vassal factions that are participating in a war the focused faction is not yet involved in are striped in <" + new RGBColor(VassalAtWarColor, 1f) + ">yellow</color>." + Environment.NewLine + Environment.NewLine +
					"If there is no focused faction, wars in relation to the player's faction are shown instead", null);
				Icon = new SimpleTextElement("Vassal Wars", new SimpleImageRef("confrontation"), null, icons);
			}
			else
			{
				Icon = new SimpleTextElement("Default", new SimpleImageRef("defaultmapmode"), null, LazyText.Get("Default" + Environment.NewLine + Environment.NewLine +
					"Factions are shown in that faction's color.  Vassal factions are striped with their league's color." + Environment.NewLine + Environment.NewLine +
					"Factions that the focused faction is at war with are striped in <" + RGBColors.Red + ">red</color>.  If there is no focused faction, factions at war with you are highlighted instead.", null));
			}
		}

		/// <summary>
		/// Fill and stripe are both transparent when the system has no enabled owner, the owner has
		/// no leading house, or nothing about it is visible.
		/// </summary>
		public virtual void GetColors(StarSystem starSystem, out RGBColor color, out RGBColor contrastColor, Entity focus)
		{
			Faction focusFaction = focus as Faction;
			var house = focus as House;
			// A House focus counts only if it leads its faction. Otherwise the code falls back to
			// the player's faction.
			if (house != null && house.IsLeading())
				focusFaction = house.GetFaction();
			if (focusFaction == null)
				focusFaction = Game.PlayerCharacter.GetFaction();

			Faction faction = starSystem.Get<StarSystemPolitics>().ContainingFaction;
			if (faction == null || !faction.IsEnabled)
			{
				color = contrastColor = RGBColors.Transparent;
				return;
			}

			House leadingHouse = faction.GetLeadingHouse();
			if (leadingHouse == null)
			{
				color = contrastColor = RGBColors.Transparent;
				return;
			}
			// The system is shown if any one of the leading house, the faction or its league is
			// visible.
			if (!VisibilityDom.IsVisible(leadingHouse) && !VisibilityDom.IsVisible(faction) && (faction.League == null || !VisibilityDom.IsVisible(faction.League)))
			{
				color = contrastColor = RGBColors.Transparent;
				return;
			}

			color = new RGBColor(leadingHouse.Flag.PrimaryColor, RegionFillAlpha * (faction.IsMasterFaction() ? LeagueAlphaMultiplier : 1));
			contrastColor = RGBColors.Transparent;
			// In vassal-wars mode the checks run in priority order and the first match wins: a
			// direct war with the focus (WarColor), then the focus's own vassal being in any
			// explicit war (VassalAtWarColor), then a war against one of the focus's vassals
			// (ExternalAtWarWithVassalColor).
			if (ShowVassalWars)
			{
				if (faction != focusFaction)
				{
					FactionWars factionWars = faction.Get<FactionWars>();

					if (factionWars.IsConsideredAtWarWith(focusFaction))
					{
						contrastColor = WarColor;
					}
					else if (faction.GetMasterFaction() == focusFaction)
					{
						// This is reached only when the vassal is not at war with the focus, so
						// any explicit war here is one the focus is not part of.
						if (factionWars.ExplicitWars.Any())
						{
							contrastColor = VassalAtWarColor;
						}
					}
					else if (focusFaction.IsMasterFaction() && focusFaction.League.FactionList.Any(f => f != focusFaction && factionWars.IsExplicitlyAtWarWith(f)))
					{
						// The focus itself is excluded from its league list, so only wars against
						// its vassals trigger this color.
						contrastColor = ExternalAtWarWithVassalColor;
					}
				}
			}
			else
			{
				// Default mode stripes only factions considered at war with the focus itself.
				if (faction != focusFaction && ShowDirectWars && faction.Get<FactionWars>().IsConsideredAtWarWith(focusFaction))
				{
					contrastColor = WarColor;
				}
			}

			// if no war color, determine color of league preview in league border.
			if (contrastColor == RGBColors.Transparent)
			{
				// Without a war stripe, the stripe shows the league master's house color at 0.1 ×
				// 1.35 = 0.135 alpha. If there is no league, no master or no leading house, it
				// shows the faction's own house color at 0.1.
				House masterHouse = null;
				if (faction.League != null && faction.League.MasterFaction != null)
				{
					masterHouse = faction.League.MasterFaction.GetLeadingHouse();
				}

				if (masterHouse == null)
				{
					contrastColor = new RGBColor(leadingHouse.Flag.PrimaryColor, RegionFillAlpha);
					return;
				}

				contrastColor = new RGBColor(masterHouse.Flag.PrimaryColor, RegionFillAlpha*LeagueAlphaMultiplier);
			}
		}

		/// <summary>
		/// Returns null outside vassal-wars mode. It tests cases in the same order as GetColors so
		/// the text matches the stripe, and it makes no visibility or leading-house checks.
		/// </summary>
		public virtual LazyText GetTooltip(StarSystem starSystem, Entity focus)
		{
			Faction focusFaction = focus as Faction;

			var house = focus as House;
			if (house != null && house.IsLeading())
				focusFaction = house.GetFaction();
			if (focusFaction == null)
				focusFaction = Game.PlayerCharacter.GetFaction();

			if (ShowVassalWars)
			{
				Faction faction = starSystem.Get<StarSystemPolitics>().ContainingFaction;
				if (faction == null || !faction.IsEnabled)
				{
					return null;
				}

				if (faction != focusFaction)
				{
					FactionWars factionWars = faction.Get<FactionWars>();

					// faction is at war with the focus
					if (factionWars.IsConsideredAtWarWith(focusFaction))
					{
						if (focusFaction.IsPlayerFaction())
							return LazyText.Get("You are at war with ", faction, null);
						return LazyText.Get(focusFaction, " is at war with ", faction, null).UpperFirst();
					}
					// faction isn't at war with the focus, but is a vassal of the focus and is at war
					if (faction.GetMasterFaction() == focusFaction)
					{
						if (factionWars.ExplicitWars.Any())
						{
							// Lists the opposing faction of each of the vassal's explicit wars.
							return LazyText.Get("This vassal, ", faction, " is at war with ").AppendCoordinateStructure(factionWars.ExplicitWars.Select(w => w.GetOpposingFaction(faction)).ToList());
						}
					}
					// faction isn't at war with the focus, the focus is a master faction, but one of the focus's vassals is at war with this faction
					else if (focusFaction.IsMasterFaction())
					{
						// The count picks singular or plural wording. A count of zero falls
						// through to null.
						int vassalCount = focusFaction.League.FactionList.Count(f => f != focusFaction && factionWars.IsExplicitlyAtWarWith(f));

						if (vassalCount == 1)
						{
							// Player wording says "your vassal"; otherwise the focus faction is
							// named as the owner.
							return focusFaction.IsPlayerFaction()
								? LazyText.Get(new ParamedScript(Game, "{Up(0)} is at war with your vassal, {1}", new object[] { faction, focusFaction.League.FactionList.First(f => f != focusFaction && factionWars.IsExplicitlyAtWarWith(f)) }))
								: LazyText.Get(new ParamedScript(Game, "{Up(0)} is at war with {1}'s vassal, {2}", new object[] { faction, focusFaction, focusFaction.League.FactionList.First(f => f != focusFaction && factionWars.IsExplicitlyAtWarWith(f)) }));
						}
						else if (vassalCount > 1)
						{
							return focusFaction.IsPlayerFaction() 
								? LazyText.Get(new ParamedScript(Game, "{Up(0)} is at war with your vassals, ", new object[] { faction })).AppendCoordinateStructure(focusFaction.League.FactionList.Where(f => f != focusFaction && factionWars.IsExplicitlyAtWarWith(f)).ToList())
								: LazyText.Get(new ParamedScript(Game, "{Up(0)} is at war with {1}'s vassals, ", new object[] { faction, focusFaction })).AppendCoordinateStructure(focusFaction.League.FactionList.Where(f => f != focusFaction && factionWars.IsExplicitlyAtWarWith(f)).ToList());
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Icons are added in a fixed order: capital marker, flag, then important states.
		/// </summary>
		public virtual IEnumerable<ITextElement> GetIcons(StarSystem starSystem, Entity focus)
		{
			var icons = new List<ITextElement>();

			if (starSystem.Faction != null && VisibilityDom.IsVisible(starSystem.Faction))
			{
				if (ShowCapital && starSystem.IsCapitalSystem())
				{
					// Capitals of master factions use the archon rank color, and other capitals
					// use the leader color.
					RGBColor color = starSystem.Faction.IsMasterFaction()
						? CapitalArchonColor
						: CapitalLeaderColor;
					icons.Add(new SimpleTextElement("Capital", new SimpleImageRef("capital", color), null, LazyText.Get("This is the capital system of ", starSystem.Faction, null)));
				}

				// The leading house's flag is added to every system of a faction that still holds
				// its own capital system.
				if (starSystem.Faction.CapitalSystem != null && starSystem.Faction.CapitalSystem.Faction == starSystem.Faction)
				{
					House house = starSystem.Faction.GetLeadingHouse();
					if (house != null && VisibilityDom.IsVisible(house))
					{
						HouseFlag flag = house.Flag;
						icons.Add(new SimpleTextElement("Flag", new SimpleImageRef(flag.EmblemID, flag.PrimaryColorHighlight), null, null));
					}
				}
			}

			if (ShowStates)
			{
				foreach (IEntityState state in StateDom.GetStates(starSystem))
				{
					// Only states marked important are shown, so the map is not cluttered.
					if (state.IsImportant)
					{
						icons.Add(new SimpleTextElement(state.Text, state.Image, state.ContextObject, state.SubText));
					}
				}
			}

			return icons;
		}

		/// <summary>
		/// A faction without a league gets its own leading house color. A league member gets its
		/// master's house color, so the whole league shares one border. With forceVisibility set,
		/// the visibility checks are skipped.
		/// </summary>
		public virtual RGBColor GetBorderColor(Faction faction, bool forceVisibility, Entity focus)
		{
			if (faction.League == null)
			{
				House house = faction.GetLeadingHouse();
				if (house == null)
					return RGBColors.Transparent;

				if (!forceVisibility && !VisibilityDom.IsVisible(house) && !VisibilityDom.IsVisible(faction))
					return RGBColors.Transparent;

				return house.Flag.PrimaryColor;
			}

			House leadingHouse = faction.League.MasterFaction.GetLeadingHouse();
			if (leadingHouse == null)
				return RGBColors.Transparent;

			// The border is hidden only when the master's leading house, the faction and the
			// league are all invisible.
			if (!forceVisibility && !VisibilityDom.IsVisible(leadingHouse) && !VisibilityDom.IsVisible(faction) && !VisibilityDom.IsVisible(faction.League))
				return RGBColors.Transparent;

			return leadingHouse.Flag.PrimaryColor;
		}

		/// <summary>
		/// The base mode shows no per-system text. It is virtual so subclasses can supply some.
		/// </summary>
		public virtual LazyText GetText(StarSystem starSystem, Entity focus)
		{
			return LazyText.Empty;
		}
	}
}
