/*
 * Emotion felt by a character who receives star systems. Its intensity comes from
 * FactionGainedEmotion.CalculateIntensityMultiplier applied to the system count before and after
 * the gain, times an optional extra multiplier. The gained systems are kept for persistence and
 * are passed to the emotion's text under "GainedSystems".
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions
{
	/// <summary>
	/// An <see cref="EventEmotion"/> that represents receiving land/systems.
	/// </summary>
	internal class SystemGainedEmotion : EventEmotion
	{
		/// <summary>
		/// The base intensity is calculated from the counts before and after the gain: with 4
		/// systems held and 2 gained, the calculation receives 4 and 6, and the result is
		/// multiplied by intensityMultiplier.
		/// </summary>
		public SystemGainedEmotion(Game game, EventUpdate update, Character effectedCharacter,
			List<ResponsibleParty> responsiblePartyList, string emotionRef, float initialSystemCount,
			IEnumerable<StarSystem> gainedSystems, float intensityMultiplier = 1)
			: base(game, "SystemGainedEmotion", effectedCharacter, responsiblePartyList, update,
				FactionGainedEmotion.CalculateIntensityMultiplier(initialSystemCount,
					initialSystemCount + gainedSystems.Count()) * intensityMultiplier)
		{
			GainedSystemList = gainedSystems.ToList();
		}

		/// <summary>
		/// Convenience overload that passes null for emotionRef and otherwise forwards every
		/// argument unchanged.
		/// </summary>
		public SystemGainedEmotion(Game game, EventUpdate update, Character effectedCharacter,
			List<ResponsibleParty> responsiblePartyList, float initialSystemCount, IEnumerable<StarSystem> gainedSystems,
			float intensityMultiplier = 1)
			: this(
				game, update, effectedCharacter, responsiblePartyList, null, initialSystemCount, gainedSystems,
				intensityMultiplier)
		{
		}

		#region Persistent Properties

		[PersistableProperty]
		public IEnumerable<StarSystem> GainedSystems
		{
			get { return GainedSystemList; }
			// Loading copies the persisted sequence into a new list owned by this emotion.
			private set { GainedSystemList = new List<StarSystem>(value); }
		}

		#endregion

		#region Private Fields

		private List<StarSystem> GainedSystemList;

		#endregion

		#region Public/Base Overrides

		protected override Dictionary<string, object> GetTextDictionary()
		{
			// Adds the gained systems to the base text values so emotion text can refer to them.
			return base.GetTextDictionary().ChainAdd("GainedSystems", GainedSystemList);
		}

		#endregion
	}
}
