/*
 * Keeps a registry of IModifier definitions and turns semicolon-separated impact strings such as
 * "IsHead++;SameKin-" into lists of ModifierImpact. The constructor registers nine built-in
 * modifiers that test a character and an optional related character, and AddModifier appends more.
 * Parse resolves tokens against whatever is registered when a string is first parsed, then caches
 * the result per string for this instance.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion.Modifiers
{
	class ModifierManager
	{
		static readonly ILog Log = LogManager.GetLogger(typeof(ModifierManager));
		/// <summary>
		/// The cache belongs to this ModifierManager, so a string parsed by another instance is
		/// parsed again here against this instance's modifiers.
		/// </summary>
		Dictionary<string, XList<ModifierImpact>> MappedModifierImpactStrings = new Dictionary<string, XList<ModifierImpact>>();

		/// <summary>
		/// Searched in insertion order by TokenName, so if two modifiers share a name the earliest
		/// one registered wins.
		/// </summary>
		List<IModifier> ModifierList = new List<IModifier>();
		Game Game;
		KinshipDom KinshipDom;

		public ModifierManager(Game game)
		{
			this.Game = game;
			this.KinshipDom = Game.Domains.Get<KinshipDom>();
			ModifierList.Add(new Modifier(
						"IsArchon",
						"Is Archon",
						CoreStateChecker.ArchonIcon,
						null, null, hasSimpleAttributeCheck: c => { return c.IsArchon(); }));
			// IsLeader is false for archons and IsRuler is false for leaders, so neither pair of
			// these rank checks fires together.
			ModifierList.Add(new Modifier(
						"IsLeader",
						"Is Leader",
						CoreStateChecker.LeaderIcon,
							null, null, hasSimpleAttributeCheck: c => { return c.IsLeader() && !c.IsArchon(); }));
			ModifierList.Add(new Modifier(
						"IsRuler",
						"Is Ruler",
						CoreStateChecker.RulerIcon,
							null, null, hasSimpleAttributeCheck: c => { return c.IsRuler() && !c.IsLeader(); }));
			ModifierList.Add(new Modifier(
						"IsHead",
						"Is Head",
						CoreStateChecker.NobleIcon,
						null, null, hasSimpleAttributeCheck: c => { return c.IsHead(); }));
			// Every relation check is false when there is no related character. SameSystem,
			// SameFaction and SameLeague each require that the grouping one step narrower differs,
			// so two members of one house never count as SameSystem.
			ModifierList.Add(new Modifier(
						"SameHouse",
						"Member of Same House",
						new SimpleImageRef("icon_noblelegal", ColorLibrary.RankNoble),
						null, null, hasAttributeCheck: (c, r) => { return r != null && c.House == r.House; }));
			ModifierList.Add(new Modifier(
						"SameSystem",
						"Same Home System",
						new SimpleImageRef(@"notcolonized", RGBColors.White),
						null, null, hasAttributeCheck: (c, r) => { return r != null && c.House != r.House && c.GetHomeSystem() == r.GetHomeSystem(); }));
			ModifierList.Add(new Modifier(
						"SameFaction",
						"Same Faction",
						new SimpleImageRef(@"icon_leaderlegal", ColorLibrary.RankLeader),
						null, null, hasAttributeCheck: (c, r) => { return r != null && c.GetHomeSystem() != r.GetHomeSystem() && c.GetFaction() == r.GetFaction(); }));
			ModifierList.Add(new Modifier(
						"SameLeague",
						"Same League",
						new SimpleImageRef(@"icon_archonlegal", ColorLibrary.RankArchon),
						null, null, hasAttributeCheck: (c, r) => { return r != null && c.GetFaction() != r.GetFaction() && c.GetLeague() == r.GetLeague(); }));
			ModifierList.Add(new Modifier(
						"SameKin",
						"Kin Related",
						new SimpleImageRef(@"icon_kinnormal", KinshipStateChecker.NormalKinColor),
						null, null, hasAttributeCheck: (c, r) => { return r != null && KinshipDom.AreKinRelated(c, r); }));
		}

		public void AddModifier(IModifier modifier)
		{
			ModifierList.Add(modifier);
		}

		/// <summary>
		/// A string seen before returns its cached list, so callers share one XList instance, and
		/// entries are not refreshed if AddModifier registers more modifiers later.
		/// </summary>
		public XList<ModifierImpact> Parse(string modifierImpactString)
		{
			XList<ModifierImpact> results;
			if (!MappedModifierImpactStrings.TryGetValue(modifierImpactString, out results))
			{
				results = ParseOnce(modifierImpactString);
				MappedModifierImpactStrings[modifierImpactString] = results;
			}
			return results;
		}

		/// <summary>
		/// Failures are swallowed per entry, so a bad entry is dropped while the rest still parse;
		/// null or empty input yields an empty list.
		/// </summary>
		XList<ModifierImpact> ParseOnce(string modifierImpactString)
		{
			var impacts = new XList<ModifierImpact>();
			try
			{
				if (!String.IsNullOrEmpty(modifierImpactString))
				{
					string[] rawTraitImpactList = modifierImpactString
						.Split(';')
						.Where(s => { return !String.IsNullOrEmpty(s); })
						.ToArray();

					for (int i = 0; i < rawTraitImpactList.Length; i++)
					{
						try
						{
							// The split point is the larger of the first '-' and first '+'
							// positions: for "IsHead++" it is 6, giving token "IsHead" and suffix
							// "++". An entry with neither sign gives -1, so Substring throws and
							// the entry is skipped.
							int plusMinusChar = Math.Max(rawTraitImpactList[i].IndexOf('-'), rawTraitImpactList[i].IndexOf('+'));
							var primaryMod = ModifierList.FirstOrDefault(f => { return f.TokenName == rawTraitImpactList[i].Substring(0, plusMinusChar); });
							if (primaryMod != null)
							{
								// If an opposed token is named but not registered, First throws
								// before anything is added, so the whole entry is dropped.
								var oppMod = (primaryMod.OpposedTokenName != null) ? ModifierList.First(f => f.TokenName == primaryMod.OpposedTokenName) : null;
								// Each suffix adds the primary impact and, when there is an
								// opposed modifier, a mirrored impact of equal size; any other
								// suffix, such as "+-", adds nothing.
								switch (rawTraitImpactList[i].Substring(plusMinusChar, rawTraitImpactList[i].Length - plusMinusChar))
								{
									case "++":
										impacts.Add(new ModifierImpact(primaryMod, ModifierImpact.ImpactType.MajorPositive));
										if (oppMod != null)
											impacts.Add(new ModifierImpact(oppMod, ModifierImpact.ImpactType.MajorNegative));
										break;
									case "+":
										impacts.Add(new ModifierImpact(primaryMod, ModifierImpact.ImpactType.MinorPositive));
										if (oppMod != null)
											impacts.Add(new ModifierImpact(oppMod, ModifierImpact.ImpactType.MinorNegative));
										break;
									case "--":
										impacts.Add(new ModifierImpact(primaryMod, ModifierImpact.ImpactType.MajorNegative));
										if (oppMod != null)
											impacts.Add(new ModifierImpact(oppMod, ModifierImpact.ImpactType.MajorPositive));
										break;
									case "-":
										{
											impacts.Add(new ModifierImpact(primaryMod, ModifierImpact.ImpactType.MinorNegative));
											if (oppMod != null)
												impacts.Add(new ModifierImpact(oppMod, ModifierImpact.ImpactType.MinorPositive));
										}
										break;
								}
							}
						}
						catch
						{ }
					}
				}
			}
			catch
			{ }
			return impacts;
		}
	}
}
