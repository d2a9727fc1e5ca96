/*
 * Gives a character an emotion toward a romantic partner whose intensity is resampled from
 * approval and contact on each state update. Its visibility to others follows whether the linked
 * IllicitRomance has been revealed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.RomanceSys
{
    class RomanceEmotion : DynamicEmotion
    {
        [PersistableProperty]
        public Character RomanticPartner { get; private set; }

        [PersistableField]
        IllicitRomance IllicitRomance;

        /// <summary>
        /// Persisted so the adapted intensity carries over through save and load.
        /// </summary>
        [PersistableField]
        AdaptedValue AdaptedIntensity;

        static readonly float AdaptationRate = Parameters.GetFloat("RomanceSys.RomanceEmotion.AdaptationRate");
        static readonly float MinAbsRatio = Parameters.GetFloat("RomanceSys.RomanceEmotion.MinAbsRatio");
        static readonly float NoSexualAttractionPenalty = Parameters.GetFloat("RomanceSys.RomanceEmotion.NoSexualAttractionPenalty");

        public RomanceEmotion(Game game, Character effectedCharacter, Character romanticPartner, IllicitRomance illicitRomance) : base(game, "RomanceSys.RomanceEmotion", effectedCharacter, ResponsibleParty.Solely(romanticPartner, 1))
        {
            IllicitRomance = illicitRomance;
            RomanticPartner = romanticPartner;
            AdaptedIntensity = new AdaptedValue();
        }

        protected override void UpdateState()
        {
            // Approval is clamped to the range -0.5 to 0.5 and then scaled by linear contact.
            // Approval 0.8 with contact 0.6 gives 0.5 × 0.6 = 0.3.
            var hasReferenceDirection = Math.Max(-0.5f, Math.Min(0.5f, RelationshipsDom.GetApprovalTowards(EffectedCharacter, RomanticPartner))) * RelationshipsDom.GetLinearContactTo(EffectedCharacter, RomanticPartner);
            if (!Game.Domains.Get<PersonalDom>().IsSexuallyAttractedTo(EffectedCharacter, RomanticPartner))
            {
                // Without sexual attraction, the penalty is subtracted and the result is capped at
                // zero, so the target can never be positive. Taking 0.3 with a penalty of 0.2
                // gives min(0, 0.1) = 0.
                hasReferenceDirection = Math.Min(0, hasReferenceDirection - NoSexualAttractionPenalty);
            }
            // The sampled value is stored as Intensity.
            Intensity = AdaptedIntensity.AdaptAndSample(hasReferenceDirection, AdaptationRate, AdaptedValue.Mode.SameSign, MinAbsRatio);
        }

        public override bool IsHiddenToAllOther()
        {
            // The emotion stays hidden from others until the romance secret is revealed.
            return !IllicitRomance.IsRevealed;
        }

        protected override Dictionary<string, object> GetTextDictionary()
        {
            return base.GetTextDictionary().ChainAdd("RomanticPartner", RomanticPartner);
        }
    }
}
