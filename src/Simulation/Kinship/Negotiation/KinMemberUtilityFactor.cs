/*
 * Negotiation utility factor for one relative. It compares what that relative is worth to a
 * character under the masked negotiation state with their prototypical worth. Both calculations
 * use the same formula. A living relative within distant-kin range starts at 1 and gains the
 * fertility years of their spouse pairing times 0.2. The result is then scaled by a multiplier for
 * their social rank and by the kinship factor for the distance. The masked path reads masked life,
 * distance, spouse and rank, and the prototypical path reads the live values.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;
using Telmetra.StarDynasties.Engine.Text;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.Negotiation
{
    class KinMemberUtilityFactor : UtilityFactor
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(KinMemberUtilityFactor));
        const float BaseValue = 1f;
        const float MarriageFertilityMultiplier = 0.2f;
        /// <summary>
        /// Indexed by a rank cast to int, so every rank value must fall inside this table.
        /// </summary>
        static readonly float[] KinMultiplierByRank = PrototypicalUtility.KinMultiplierByRank;

        readonly KinshipDom KinshipDom;
        readonly SocialRankDom SocialRankDom;
        readonly PersonalDom PersonalDom;
        readonly ChildrenDom ChildrenDom;

        public KinMemberUtilityFactor (Game game) : base(game, null)
        {
            KinshipDom = Game.Domains.Get<KinshipDom>();
            SocialRankDom = Game.Domains.Get<SocialRankDom>();
            PersonalDom = Game.Domains.Get<PersonalDom>();
            ChildrenDom = Game.Domains.Get<ChildrenDom>();
        }

        /// <summary>
        /// Set by AddTo and read by AppendName and GetValue, so a single instance reports whichever
        /// relative was added last.
        /// </summary>
        Character KinMember;

        #region Overrides of UtilityFactor

        public override void AppendName (Character character, LazyText text, TextContext context)
        {
            text.Append(KinMember, "'s Rank and Marriage");
        }

        public override float GetValue (Character character)
        {
            return GetUtilityFromMasked(character, KinMember) - GetPrototypicalUtility(character, KinMember);
        }

        #endregion

        #region Code after this point is for calculating utility

        public void AddTo (IList<IUtilityFactor> factorList, Character kinMember)
        {
            KinMember = kinMember;

            factorList.Add (this);
        }

        public float GetUtilityFromMasked (Character character, Character kinMember)
        {
            float kinUtilityMultiplier = 0f;

            if (kinMember.Get<CharacterCore>().MaskedIsAlive.Value) {
                int kinDistance = KinshipDom.GetKinDistanceBetweenMasked(character, kinMember);
                if (kinDistance <= KinshipDom.DistantKinAtDistanceLE) {
                    kinUtilityMultiplier = 1f;
                    // Only the last entry of the masked spouse list counts.
                    Character kinSpouse = kinMember.Get<CharacterCore>().MaskedSpouseList.LastOrDefault();

                    if (kinSpouse != null)
                        kinUtilityMultiplier += ChildrenDom.CalcPairwiseFertilityYears(kinMember, kinSpouse) * MarriageFertilityMultiplier;

                    float rankFactor = KinMultiplierByRank[(int)SocialRankDom.Calculator.CalculateMasked (kinMember)] *
                                    KinshipDom.CalculateKinshipFactor(kinDistance);
                    kinUtilityMultiplier *= rankFactor;
                }
            }

            // Returns 0 for a relative who is dead under the mask or farther away than the
            // distant-kin threshold.
            return kinUtilityMultiplier;
        }

        public float GetPrototypicalUtility (Character character, Character kinMember)
        {
            float kinUtilityMultiplier = 0f;

            if (kinMember.IsAlive()) {
                int kinDistance = KinshipDom.GetKinDistanceBetween(character, kinMember);
                if (kinDistance <= KinshipDom.DistantKinAtDistanceLE) {
                    kinUtilityMultiplier = 1f;
                    // Mirrors the masked calculation but uses the real alive state, distance,
                    // spouse and rank. GetValue is therefore 0 when the mask changes none of
                    // these.
                    Character kinSpouse = PersonalDom.GetSpouse(kinMember);

                    if (kinSpouse != null)
                        kinUtilityMultiplier += ChildrenDom.CalcPairwiseFertilityYears(kinMember, kinSpouse) * MarriageFertilityMultiplier;

                    float rankFactor = KinMultiplierByRank[(int)kinMember.Get<CharacterSocialRank>().Rank] *
                                       KinshipDom.CalculateKinshipFactor(kinDistance);
                    kinUtilityMultiplier *= rankFactor;
                }
            }

            return kinUtilityMultiplier;
        }

        #endregion
    }
}
