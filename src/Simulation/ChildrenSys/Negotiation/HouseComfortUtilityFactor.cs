/*
 * Scores how a change in house population would move a character's comfort utility. Population
 * counts living members plus half the permitted potential children; it is divided by the house's
 * fair limit, and the ratio is looked up in the paired tables. AddTo stores a population delta
 * before the factor is listed. GetValue returns the utility change that delta causes, and
 * GetPrototypicalUtility returns the utility at the current size.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Negotiation
{
    class HouseComfortUtilityFactor : UtilityFactor
    {
        #region Static Data

        /// <summary>
        /// Paired by index with RatioMapTo: ratios 0.75 and 0.85 both give 0, 1 gives -10, 1.5
        /// gives -50, and a ratio of 0 gives -20.
        /// </summary>
        public static readonly float[] RatioMapFrom = {
            0, 0.25f, 0.75f, 0.85f, 1f, 1.25f, 1.5f
        };

        public static readonly float[] RatioMapTo = {
            -20, -10, 0, 0, -10, -30, -50
        };

        #endregion

        #region Fields

        private readonly ChildrenDom ChildrenDom;
        /// <summary>
        /// Held on the instance, so the last AddTo call sets it for every list that holds this
        /// factor.
        /// </summary>
        private int PopDelta;

        #endregion

        #region Constructors

        public HouseComfortUtilityFactor ( Game game ) : base(game, "Size of House")
        {
            this.ChildrenDom = this.Game.Domains.Get<ChildrenDom>();
        }

        #endregion

        #region UtilityFactor Implementation

        public override float GetValue ( Character character )
        {
            HouseChildrenComponent houseComfortResource = character.House.Get<HouseChildrenComponent>();
            if (houseComfortResource == null)
                return 0;

            float currentPop = character.House.LivingMemberList.Count;
            float possiblePop = this.ChildrenDom.GetNumPermittedPotentialChildren(character.House);

            // Potential children count half. For example, 8 living members, 4 potential children
            // and a limit of 10 give a current ratio of 1.0, and a delta of 2 raises it to 1.2.
            float currentRelativePop = currentPop + possiblePop * 0.5f;
            float relativePop = currentPop + this.PopDelta + possiblePop * 0.5f;

            float housePop = houseComfortResource.GetFairPopulationLimit();

            float currentRatio = currentRelativePop / housePop;
            float ratio = relativePop / housePop;
            return ExtraMath.LinearMapClamp(ratio, RatioMapFrom, RatioMapTo) - ExtraMath.LinearMapClamp(currentRatio, RatioMapFrom, RatioMapTo);
        }

        #endregion

        #region Helper Methods

        public void AddTo ( IList<IUtilityFactor> factorList, int popDelta )
        {
            this.PopDelta = popDelta;
            factorList.Add(this);
        }

        public float GetPrototypicalUtility ( Character character )
        {
            HouseChildrenComponent houseComfortResource = character.House.Get<HouseChildrenComponent>();
            if (houseComfortResource == null)
                return 0;

            float currentPop = character.House.LivingMemberList.Count;
            float possiblePop = this.ChildrenDom.GetNumPermittedPotentialChildren(character.House);

            float currentRelativePop = currentPop + possiblePop * 0.5f;

            float housePop = houseComfortResource.GetFairPopulationLimit();

            float currentRatio = currentRelativePop / housePop;
            return ExtraMath.LinearMapClamp(currentRatio, RatioMapFrom, RatioMapTo);
        }

        #endregion
    }
}
