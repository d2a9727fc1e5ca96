/*
 * Base for a single tactic effect, holding its owning tactic, its name and its effect type. In
 * context it renders as an optional element label followed by parsed text from "<Name>.Text". Out
 * of context, as used by ToString, it renders from "<Name>.OOC.Text". Subclasses add text
 * parameters by overriding PopulateForText and give the tactic AI a score by overriding
 * GetUtility.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
	internal class TacticEffect : ITacticEffect, ITextAppendable, ITacticEffectUtility
	{
		private static CachedStringOperation NameToTextKey = new CachedStringOperation(s => s + ".Text");
		private static CachedStringOperation NameToOutOfContextTextKey = new CachedStringOperation(s => s + ".OOC.Text");
		public static readonly SimpleImageRef OffenseIcon = new SimpleImageRef("icon_tacticoffense", ColorLibrary.Red);
		public static readonly SimpleImageRef DefenseIcon = new SimpleImageRef("icon_tacticdefense", ColorLibrary.Cyan);
		public static readonly SimpleImageRef TacticalIcon = new SimpleImageRef("icon_tactictactical", ColorLibrary.Purple);
		public static readonly SimpleTextElement OffenseElement = new SimpleTextElement("Offense", OffenseIcon);
		public static readonly SimpleTextElement DefenseElement = new SimpleTextElement("Defense", DefenseIcon);
		public static readonly SimpleTextElement TacticalElement = new SimpleTextElement("Tactical", TacticalIcon);
		/// <summary>
		/// Uncounterable maps to null and is skipped by AppendTo; a type missing from this map
		/// throws KeyNotFoundException on lookup.
		/// </summary>
		public static readonly Dictionary<TacticEffectType, SimpleTextElement> ElementTextMap = new Dictionary<TacticEffectType, SimpleTextElement>
		{
			{ TacticEffectType.Uncounterable, null },
			{ TacticEffectType.Offense, OffenseElement },
			{ TacticEffectType.Defense, DefenseElement },
			{ TacticEffectType.Tactical, TacticalElement }
		};

		public TacticEffectType EffectType { get; private set; }

		protected readonly Game Game;
		protected readonly string Name;
		protected readonly Tactic Tactic;

		public TacticEffect(Game game, string name, Tactic tactic, TacticEffectType effectType)
		{
			Game = game;
			Name = name;
			Tactic = tactic;
			EffectType = effectType;
		}

		public override string ToString()
		{
			using (LazyText text = LazyText.Get())
			{
				AppendOutOfContextTo(text, TextContext.Default);
				return text.ToString();
			}
		}

		public void AppendTo(LazyText text, TextContext context)
		{
			// For example, an Offense effect starts with the Offense element and its icon,
			// followed by a space.
			if (EffectType != TacticEffectType.Uncounterable)
				text.Append(ElementTextMap[EffectType]).Append(" ");
			// The pooled dictionary is disposed at the end of the block, so it must not be kept by
			// the parser.
			using (PooledDictionary<string, object> textDictionary = PooledDictionary<string, object>.Get())
			{
				PopulateForText(textDictionary);
				Game.ParsingManager.AppendParsedTextByKey(GetTextKey(), textDictionary, text);
			}
		}

		public void AppendOutOfContextTo(LazyText text, TextContext context)
		{
			using (PooledDictionary<string, object> textDictionary = PooledDictionary<string, object>.Get())
			{
				PopulateForText(textDictionary);
				Game.ParsingManager.AppendParsedTextByKey(GetOutOfContextTextKey(), textDictionary, text);
			}
		}

		/// <summary>
		/// Effects with no AI value score 0.
		/// </summary>
		public virtual float GetUtility(bool isAlly, TacticUtilityForSide utility)
		{
			return 0f;
		}

		protected virtual string GetTextKey()
		{
			return NameToTextKey.Map(Name);
		}

		protected virtual string GetOutOfContextTextKey()
		{
			return NameToOutOfContextTextKey.Map(Name);
		}

		protected virtual void PopulateForText(Dictionary<string, object> textDictionary)
		{
			// Every effect exposes its tactic as "Context". Because this uses Add, an override
			// that calls base must not add "Context" again, or it throws.
			textDictionary.Add("Context", Tactic);
		}
	}
}
