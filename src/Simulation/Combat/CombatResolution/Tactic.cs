/*
 * A named combat tactic built from game parameters, whose level is read at construction and whose
 * effects are added one by one through Add. It renders as a level-colored title carrying a tooltip
 * with a level label and one indented line per effect. A nested persistable form stores only the
 * tactic's name. The first time it is rendered, it looks up the live tactic by that name in
 * CombatDom's combat resolution.
 */
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
	public class Tactic : ITextAppendable
	{
		/// <summary>
		/// Cached key builders, so a tactic named X reads its title from "X.Title" and its
		/// description key is "X.Description".
		/// </summary>
		private static CachedStringOperation GetTitleKey = new CachedStringOperation(s => s + ".Title");
		private static CachedStringOperation GetDescriptionKey = new CachedStringOperation(s => s + ".Description");

		public readonly string Name;
		public IList<ITacticEffect> EffectList { get; private set; }

		protected readonly Game Game;
		private readonly List<ITacticEffect> _EffectList = new List<ITacticEffect>();
		/// <summary>
		/// Read from "&lt;Name&gt;.Level"; values 0 to 3 select the title color and tooltip label.
		/// </summary>
		internal int Level;
		private PersistableTactic Persistable;

		internal Tactic(Game game, string name)
		{
			Game = game;
			Name = name;
			Level = Parameters.GetInt(Name + ".Level");
			EffectList = _EffectList.AsReadOnly();
		}

		void ITextAppendable.AppendTo(LazyText text, TextContext context)
		{
			LazyText tooltip = LazyText.Get();
			AppendTooltip(tooltip, context);
			text.Append(PooledTextElement.Get(GetTitle(), tooltip));
		}

		internal IPersistableTextAppendable GetPersistable()
		{
			// Created lazily on the first request and reused after that.
			if (Persistable == null)
				Persistable = new PersistableTactic(Game, Name);
			return Persistable;
		}

		public string GetTitle()
		{
			RGBColor color;
			// Levels 0, 1 and 2 get their own colors; any other value, including negative ones or
			// values above 3, gets the Archon color.
			if (Level == 0)
				color = ColorLibrary.RankNoble;
			else if (Level == 1)
				color = ColorLibrary.RankRuler;
			else if (Level == 2)
				color = ColorLibrary.RankLeader;
			else
				color = ColorLibrary.RankArchon;
			return "<color=" + color + ">" + Parameters.GetString(GetTitleKey.Map(Name)) + "</color>";
		}

		public void AppendTooltip(LazyText tooltip, TextContext context)
		{
			tooltip.Append(GetTitle());
			// Unlike the color, a level outside 0..3 gets no label line at all.
			if (Level == 0)
				tooltip.Append(Environment.NewLine).Append("<color=" + ColorLibrary.TextDarker + ">Standard Tactic</color>");
			else if (Level == 1)
				tooltip.Append(Environment.NewLine).Append("<color=" + ColorLibrary.TextDarker + ">Apprentice Tactic</color>");
			else if (Level == 2)
				tooltip.Append(Environment.NewLine).Append("<color=" + ColorLibrary.TextDarker + ">Veteran Tactic</color>");
			else if (Level == 3)
				tooltip.Append(Environment.NewLine).Append("<color=" + ColorLibrary.TextDarker + ">Master Tactic</color>");
			// A tactic with no effects says that it attacks normally, instead of showing an empty
			// list.
			if (_EffectList.Count > 0)
			{
				AppendEffectList(tooltip, context);
			}
			else
			{
				tooltip.Append(Environment.NewLine + "The fleet will attack normally. This tactic provides no bonuses or penalties.");
			}
		}

		public void AppendEffectList(LazyText text, TextContext context)
		{
			// Each effect goes on its own indented line and is appended as a text element, so it
			// renders through its own AppendTo.
			for (int i = 0; i < _EffectList.Count; i++)
				text.Append(Environment.NewLine + "<indent=2em>",
					_EffectList[i],
					"</indent>");
		}

		internal void Add(ITacticEffect effect)
		{
			// Null and already-present effects are ignored, so the list holds no effect twice as
			// judged by Contains.
			if (effect == null)
				return;
			if (!_EffectList.Contains(effect))
				_EffectList.Add(effect);
		}

		private class PersistableTactic : IPersistableTextAppendable, IInitializable
		{
			/// <summary>
			/// Only the name is persisted; the Tactic reference is found again after loading.
			/// </summary>
			[PersistableField]
			private string Name;

			private Game Game;
			private Tactic Tactic;

			public PersistableTactic(Game game, string name)
			{
				Game = game;
				Name = name;
			}

			/// <summary>
			/// Restores the Game reference after loading; the Tactic stays null until AppendTo
			/// resolves it.
			/// </summary>
			public void Initialize(Game game)
			{
				Game = game;
			}

			public void AppendTo(LazyText text, TextContext context)
			{
				// A linear search by name that caches the match; if no tactic matches, nothing is
				// appended and the search runs again on the next call.
				if (Tactic == null)
				{
					CombatDom dom = Game.Domains.Get<CombatDom>();
					for (int i = 0; i < dom.RevisedCombatResolution.AllTacticList.Count; i++)
						if (dom.RevisedCombatResolution.AllTacticList[i].Name == Name)
						{
							Tactic = dom.RevisedCombatResolution.AllTacticList[i];
							break;
						}
				}
				if (Tactic != null)
					((ITextAppendable)Tactic).AppendTo(text, context);
			}
		}
	}
}
