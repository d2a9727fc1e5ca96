/*
 * Models a character's feeling of being away from the spouse held by a linked
 * LivingWithPartnerEmotion. Both emotions drive the same AdaptedValue: this one pushes it toward 0
 * while the couple is apart, and the linked emotion updates it while they are together.
 */
#region

using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;

#endregion

namespace Telmetra.StarDynasties.Engine
{
    internal class ApartFromPartnerEmotion : DynamicEmotion
    {
        [PersistableField]
        private LivingWithPartnerEmotion LivingWithPartnerEmotion;

        /// <summary>
        /// Returns null when there is no linked emotion, rather than dereferencing it.
        /// </summary>
        public Character Spouse { get { return LivingWithPartnerEmotion == null ? null : LivingWithPartnerEmotion.Spouse; } }

        /// <summary>
        /// The affected character comes from the linked emotion, and the responsible-party list is
        /// empty, so no one is named for this emotion.
        /// </summary>
        public ApartFromPartnerEmotion(Game game, LivingWithPartnerEmotion livingWithPartnerEmotion)
            : base(game, "ApartFromPartnerEmotion", livingWithPartnerEmotion.EffectedCharacter, new List<ResponsibleParty>())
        {
            LivingWithPartnerEmotion = livingWithPartnerEmotion;
        }

        protected override void UpdateState()
        {
            UpdateStateExceptional();
        }

        protected override Dictionary<string, object> GetTextDictionary()
        {
            return base.GetTextDictionary()
                .ChainAdd("Spouse", LivingWithPartnerEmotion.Spouse);
        }

        public void UpdateStateExceptional()
        {
            // Intensity is zero when there is no linked emotion, or when the character shares the
            // spouse's location and is still married to that spouse; that is exactly the case in
            // which the linked emotion drives the value instead.
            if (LivingWithPartnerEmotion == null
                || (EffectedCharacter.Location == LivingWithPartnerEmotion.Spouse.Location
                    && Game.Domains.Get<PersonalDom>().GetSpouse(EffectedCharacter) == LivingWithPartnerEmotion.Spouse))
            {
                Intensity = 0f;
                return;
            }

            Intensity = LivingWithPartnerEmotion.AdaptedIntensity.AdaptAndSample(0f, LivingWithPartnerEmotion.AdaptationRate, AdaptedValue.Mode.Normal, 0f);
        }
    }
}
