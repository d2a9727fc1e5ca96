/*
 * Negotiation utility factor that compares how a character's kin are valued under the
 * negotiation's masked view with how they are valued prototypically. The value for each relative
 * comes from the kinship domain's member factor. This class sums those values either over a chosen
 * subset, set through the two-argument AddTo, or over every character the evaluated character
 * knows. The subset is instance state shared by AppendName, GetValue and both sums, so it always
 * reflects the most recent AddTo call.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;
using log4net;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.Negotiation
{
    class AllKinUtilityFactor : UtilityFactor
    {
        readonly KinshipDom KinshipDom;

        public AllKinUtilityFactor(Game game) : base(game, "Kin Rank and Marriages") {
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

        /// <summary>
        /// Empty means "all known characters". AddTo resets it on every call, so a factor added
        /// without a subset does not keep an earlier one.
        /// </summary>
        readonly List<Character> SubKinList = new List<Character>();

        #region Overrides of UtilityFactor

        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            // When a subset is set, the label lists those relatives joined with "and".
            if (SubKinList.Count == 0)
                base.AppendName(character, text, context);
            else
                text.Append("Political Value of ").AppendCoordinateStructure(SubKinList, "and");
        }

        public override float GetValue(Character character)
        {
            // Both the masked and the unmasked sums honour SubKinList, so the two totals are
            // taken over the same set.
            return GetUtilityMasked(character) - GetUtilityUnmasked(character);
        }

        #endregion

        #region Code after this point is for calculating utility

        public void AddTo(IList<IUtilityFactor> factorList)
        {
            SubKinList.Clear();
            factorList.Add(this);
        }

        public void AddTo(IList<IUtilityFactor> factorList, IList<Character> subList)
        {
            SubKinList.Clear();
            SubKinList.AddFromList(subList);
            factorList.Add(this);
        }

        /// <summary>
        /// Sums over every known character whatever SubKinList holds, unlike GetUtilityUnmasked.
        /// </summary>
        public float GetPrototypicalUtility(Character character)
        {
            float returnValue = 0f;

            for (int i = 0; i < character.KnownCharacterList.Count; i++)
                returnValue += KinshipDom.KinMemberUtilityFactor.GetPrototypicalUtility(character, character.KnownCharacterList[i]);

            return returnValue;
        }

        /// <summary>
        /// Takes the masked value for each relative from the member factor. A relative who is not
        /// alive under the mask, or who lies beyond distant kin, adds 0.
        /// </summary>
        float GetUtilityMasked(Character character)
        {
            float returnValue = 0f;

            if (SubKinList.Count > 0) {
                for (int i = 0; i < SubKinList.Count; i ++)
                    returnValue += KinshipDom.KinMemberUtilityFactor.GetUtilityFromMasked(character, SubKinList[i]);
            } else {
                for (int i = 0; i < character.KnownCharacterList.Count; i++)
                    returnValue += KinshipDom.KinMemberUtilityFactor.GetUtilityFromMasked(character, character.KnownCharacterList[i]);
            }

            return returnValue;
        }

        float GetUtilityUnmasked(Character character)
        {
            float returnValue = 0f;

            if (SubKinList.Count > 0) {
                for (int i = 0; i < SubKinList.Count; i ++)
                    returnValue += KinshipDom.KinMemberUtilityFactor.GetPrototypicalUtility(character, SubKinList[i]);
            } else {
                for (int i = 0; i < character.KnownCharacterList.Count; i++)
                    returnValue += KinshipDom.KinMemberUtilityFactor.GetPrototypicalUtility(character, character.KnownCharacterList[i]);
            }

            return returnValue;
        }

        static ILog Log = LogManager.GetLogger(typeof(AllKinUtilityFactor));

        #endregion
    }
}
