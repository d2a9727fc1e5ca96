/*
 * Turns a set of star systems that change hands into one negotiation utility factor for a
 * character, summing SystemOwnershipUtility's per-system values. GetValue subtracts the true-state
 * sum from the masked sum and applies no multiplier. AppendName labels the result Gained or Lost,
 * depending on whether the character is the stored gaining character. AddTo must run before either
 * of them, because it loads the systems and the gainer into this shared instance.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    internal class TerritoryChangeUtility : UtilityFactor
    {
        #region Fields

        private readonly PoliticsDom PoliticsDom;

        /// <summary>
        /// Owned by this instance; each AddTo clears it and refills it from the caller's list.
        /// </summary>
        private readonly List<StarSystem> TerritoryList = new List<StarSystem>();
        private Character GainingCharacter;

        #endregion

        #region Constructors

        public TerritoryChangeUtility(Game game) : base(game, null)
        {
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
        }

        #endregion

        #region Methods

        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            if (character == GainingCharacter)
                text.Append("Gained ").AppendCoordinateStructure(TerritoryList);
            else
                text.Append("Lost ").AppendCoordinateStructure(TerritoryList);
        }

        public override float GetValue(Character character)
        {
            // Systems where the character is the ruler, or neither leader nor archon, add 0 to
            // their side of the difference.
            return GetUtilityMasked(character) - GetUtilityUnmasked(character);
        }

        public void AddTo(IList<IUtilityFactor> factorList, IList<StarSystem> territoryList, Character gainingCharacter)
        {
            TerritoryList.Clear();
            TerritoryList.AddFromList(territoryList);
            GainingCharacter = gainingCharacter;

            factorList.Add(this);
        }

        private float GetUtilityMasked(Character character)
        {
            float utility = 0;

            for (int i = 0; i < TerritoryList.Count; i++)
            {
                utility += PoliticsDom.SystemOwnershipUtility.GetUtilityFromMasked(character, TerritoryList[i]);
            }

            return utility;
        }

        public float GetUtilityUnmasked(Character character)
        {
            float utility = 0;

            for (int i = 0; i < TerritoryList.Count; i++)
            {
                utility += PoliticsDom.SystemOwnershipUtility.GetPrototypicalUtility(character, TerritoryList[i]);
            }

            return utility;
        }

        #endregion
    }

}
