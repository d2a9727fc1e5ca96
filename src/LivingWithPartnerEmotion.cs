/*
 * Models a character's feeling about living with the spouse they had when the emotion was created.
 * That spouse is captured once and persisted, so a later remarriage does not rebind it. On each
 * update, if the character is at that spouse's location and still married to them, the target is
 * their approval clamped to [-0.5, 0.5] times their linear contact. Otherwise the intensity is
 * zero. AdaptedIntensity is public because ApartFromPartnerEmotion drives the same value while the
 * couple is apart.
 */
#region

using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;

#endregion

namespace Telmetra.StarDynasties.Engine
{
    internal class LivingWithPartnerEmotion : DynamicEmotion
    {
        /// <summary>
        /// Both rates are read once from parameters under the MarriagePartnerEmotion prefix when
        /// the type is initialised, and they are shared by every instance.
        /// </summary>
        internal static float AdaptationRate = Parameters.GetFloat("MarriagePartnerEmotion.AdaptationRate");
        internal static float MinAbsRatio = Parameters.GetFloat("MarriagePartnerEmotion.MinAbsRatio");

        [PersistableProperty]
        public AdaptedValue AdaptedIntensity { get; private set; }
        [PersistableProperty]
        public Character Spouse { get; private set; }

        /// <summary>
        /// The current spouse is looked up twice: once as the sole responsible party with weight
        /// 0.5, and again to set Spouse.
        /// </summary>
        public LivingWithPartnerEmotion(Game game, Character effectedCharacter)
            : base(game, "LivingWithPartnerEmotion", effectedCharacter, ResponsibleParty.Solely(game.Domains.Get<PersonalDom>().GetSpouse(effectedCharacter), 0.5f))
        {
            Spouse = Game.Domains.Get<PersonalDom>().GetSpouse(EffectedCharacter);
            AdaptedIntensity = new AdaptedValue();
        }

        protected override void UpdateState()
        {
            UpdateStateExceptional();
        }

        protected override Dictionary<string, object> GetTextDictionary()
        {
            return base.GetTextDictionary()
                .ChainAdd("Spouse", Spouse);
        }

        public void UpdateStateExceptional()
        {
            // Both checks are needed: the couple must share a location, and the marriage must
            // still be to the captured spouse.
            if (EffectedCharacter.Location == Spouse.Location
                && Game.Domains.Get<PersonalDom>().GetSpouse(EffectedCharacter) == Spouse)
            {
                // For example, an approval of 0.8 is clamped to 0.5; with a linear contact of 0.6
                // the target becomes 0.3. An approval of -2 gives -0.5 × 0.6 = -0.3.
                var approval = Math.Max(-0.5f, Math.Min(0.5f, RelationshipsDom.GetApprovalTowards(EffectedCharacter, Spouse)));
                var target = approval * RelationshipsDom.GetLinearContactTo(EffectedCharacter, Spouse);
                Intensity = AdaptedIntensity.AdaptAndSample(target, AdaptationRate, AdaptedValue.Mode.SameSign, MinAbsRatio);
                return;
            }

            Intensity = 0f;
        }
    }
}
