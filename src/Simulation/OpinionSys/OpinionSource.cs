/*
 * Pooled opinion source built from a named event. Get takes an instance from the pool, stores the
 * name and event update, wires it to the game, and then computes its starting intensity from the
 * name's parameters. The same name keys the lazily parsed modifier impacts and the optional
 * description script; without a script, the update's own summary is used instead. Category is
 * always Respect. Name, Update and InitialIntensity are persisted, while the game references are
 * not and are set by Initialize.
 */
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys
{
	internal class OpinionSource : DisposablePooledObject, IOpinionSource, IPersistable, IInitializable
	{
		/// <summary>
		/// These are the magnitudes for word-coded initial intensities, and each one doubles the
		/// one before.
		/// </summary>
		private const float SmallOpinionIntensity = 0.03f;
		private const float MediumOpinionIntensity = 0.06f;
		private const float LargeOpinionIntensity = 0.12f;
		private const float MajorOpinionIntensity = 0.24f;
		private Game Game;
		private EmotionDom EmotionDom;
		private XList<ModifierImpact> _ModifierImpactList;

		private static readonly ILog Log = LogManager.GetLogger(typeof(OpinionSource));
		private static CachedStringOperation GetDescriptionScriptKey = new CachedStringOperation(s => s + ".Description");
		private static CachedStringOperation GetInitialIntensityParam = new CachedStringOperation(s => Parameters.GetString(s + ".InitialIntensity"));
		private static CachedStringOperation GetInitialIntensitySubstring = new CachedStringOperation(s => s.Substring(0, s.Length - 1));
		private static CachedStringOperation GetModifierImpactsParam = new CachedStringOperation(s => Parameters.GetString(s + ".ModifierImpact"));

		[PersistableField]
		private string Name;
		[PersistableField]
		private EventUpdate Update;

		public static OpinionSource Get(Game game, string name, EventUpdate update, float intensityMultiplier = 1f)
		{
			// The pool may hand back a released instance, so every persisted field is assigned
			// again here. Initialize has to run before InitialIntensity, the description or the
			// modifier list touch Game or EmotionDom.
			var opinionSource = DisposablePooledObject.Get (() => { return new OpinionSource(); });
			opinionSource.Name = name;
			opinionSource.Update = update;
			opinionSource.Initialize(game);
			opinionSource.InitialIntensity = GetInitialIntensity(name, intensityMultiplier);
			return opinionSource;
		}

		/// <summary>
		/// The parameter is either a size word with a trailing sign or a plain number. For example,
		/// "Large-" gives 0.12 × -1.25 = -0.15, and "0.5" is parsed with the invariant culture. An
		/// unrecognised size word leaves 0. The result is then scaled by the multiplier.
		/// </summary>
		private static float GetInitialIntensity(string name, float intensityMultiplier)
		{
			float intensity = 0;
			var param = GetInitialIntensityParam.Map(name);
			char identifier = param.Last();
			if (identifier == '+' || identifier == '-')
			{
				switch (GetInitialIntensitySubstring.Map(param))
				{
					case "Major":
						intensity = MajorOpinionIntensity;
						break;
					case "Large":
						intensity = LargeOpinionIntensity;
						break;
					case "Medium":
						intensity = MediumOpinionIntensity;
						break;
					case "Small":
						intensity = SmallOpinionIntensity;
						break;
				}
				if (identifier == '-')
				{
					intensity *= -1.25f; // Negative events have a greater impact...See Prospect_Theory
				}
			}
			else
			{
				intensity = float.Parse(param, CultureInfo.InvariantCulture);
			}
			return intensity * intensityMultiplier;
		}

		[PersistableProperty]
		public float InitialIntensity { get; private set; }
		public OpinionCategory Category { get { return OpinionCategory.Respect; } }
		public IList<ModifierImpact> ModifierImpactList
		{
			get
			{
				// The list is parsed only on first access, which needs the EmotionDom set by
				// Initialize.
				if (_ModifierImpactList == null)
				{
					_ModifierImpactList = EmotionDom.ModifierManager.Parse(GetModifierImpactsParam.Map(Name));
				}
				return _ModifierImpactList.AsReadOnlyReuse();
			}
		}

		private OpinionSource()
		{
		}

		protected override void OnRelease()
		{
			Game = null;
			EmotionDom = null;
			Update = null;
			// The list is the ModifierManager's cached one, so it is dropped, not cleared; a
			// reused instance parses its modifiers again on first access.
			_ModifierImpactList = null;
		}

		public void Initialize(Game game)
		{
			Game = game;
			EmotionDom = Game.Domains.Get<EmotionDom>();
		}

		public virtual LazyText GetDescription(bool forceVisibility)
		{
			var descriptionScriptKey = GetDescriptionScriptKey.Map(Name);
			string scriptKey = Parameters.GetString(descriptionScriptKey);
			// A missing or empty description script falls back to the update's summary text.
			if (string.IsNullOrEmpty(scriptKey))
			{
				return Update.GetSummary();
			}
			else
			{
				return Game.ParsingManager.AppendParsedText (scriptKey, GetTextDictionary(), new TextContext (atTime: Update.TimeOccurred));
			}
		}

		protected virtual Dictionary<string, object> GetTextDictionary()
		{
			if (Update.GetParameterDictionary() != null)
			{
				// The update's parameters are copied, so the parser and any overriding subclass
				// can add entries without changing the update's own dictionary.
				return new Dictionary<string, object>(Update.GetParameterDictionary());
			}
			else
			{
				return new Dictionary<string, object>();
			}
		}
	}
}
