/*
 * Emotion felt by a character who loses star systems. Its intensity uses the same
 * FactionGainedEmotion.CalculateIntensityMultiplier as the gain emotion, but the system count
 * before the loss is passed first and the count after it second, then the result is scaled by an
 * optional extra multiplier. The lost systems are kept for persistence and are passed to the
 * emotion's text under "LostSystems".
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions
{
    /// <summary>
    /// An <see cref="EventEmotion"/> that represents losing land/systems by conquest.
    /// </summary>
    internal class SystemLostEmotion : EventEmotion
    {
        /// <summary>
        /// Before the loss the character held the lost systems plus the remaining ones: losing 2
        /// with 3 left passes 5 and then 3 to the intensity calculation.
        /// </summary>
        public SystemLostEmotion(Game game, EventUpdate update, Character effectedCharacter, List<ResponsibleParty> responsiblePartyList, string emotionRef,
            IEnumerable<StarSystem> lostSystems, float remainingSystemCount, float intensityMultiplier = 1)
            : base (game, "SystemLostEmotion", effectedCharacter, responsiblePartyList, update,
                FactionGainedEmotion.CalculateIntensityMultiplier(lostSystems.Count() + remainingSystemCount,
                    remainingSystemCount) * intensityMultiplier)
        {
            LostSystemList = lostSystems.ToList();
        }

        /// <summary>
        /// Convenience overload that passes null for emotionRef and otherwise forwards every
        /// argument unchanged.
        /// </summary>
        public SystemLostEmotion(Game game, EventUpdate update, Character effectedCharacter, List<ResponsibleParty> responsiblePartyList,
            IEnumerable<StarSystem> lostSystems, float remainingSystemCount, float intensityMultiplier = 1)
            : this(game, update, effectedCharacter, responsiblePartyList, null, lostSystems, remainingSystemCount,
                intensityMultiplier)
        {
        }
        
        #region Persistent Properties

        [PersistableProperty]
        public IEnumerable<StarSystem> LostSystems
        { 
            get { return LostSystemList; }
            // Loading copies the persisted sequence into a new list owned by this emotion.
            private set { LostSystemList = new List<StarSystem>(value); }
        }

        #endregion

        #region Private Fields

        private List<StarSystem> LostSystemList;

        #endregion
        #region Public/Base Overrides
        
        protected override Dictionary<string, object> GetTextDictionary()
        {
            // Adds the lost systems to the base text values, through the property that returns the
            // same list.
            return base.GetTextDictionary().ChainAdd("LostSystems", LostSystems);
        }

        #endregion
    }
}
