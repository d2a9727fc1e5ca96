/*
 * Computes a score from the charges a head's house is responsible for against one target
 * character. Both characters are looked up in the context by their keys. Each matching charge adds
 * its IgnoreCrimeStrength, and the total is scaled down by a quarter. Any missing piece makes the
 * result 0: a character absent from the context, a character who is not a head, or a house without
 * a HouseCharging component.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI
{
    class ChargedAgainst : CalculationNode
    {
        protected readonly string CharMKey;
        private string TargetCharMKey;
        private ChargingDom ChargingDom;

        public ChargedAgainst(Game game, string charMKey, string targetCharMKey)
            : base("Strength of crime of " + charMKey + " ignoring the charge against " + targetCharMKey + " (normalized)")
        {
            CharMKey = charMKey;
            TargetCharMKey = targetCharMKey;
            ChargingDom = game.Domains.Get<ChargingDom>();
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            Character char_ = context.GetCharacter(CharMKey);
            // Only heads score, because the charges come from the house and not from the
            // character.
            if (char_ == null || !char_.IsHead())
            {
                return 0f;
            }

            Character targetChar = context.GetCharacter(TargetCharMKey);
            if (targetChar == null)
            {
                return 0f;
            }

            HouseCharging charging = char_.House.Get<HouseCharging>();
            if (charging == null)
            {
                return 0f;
            }

            float strength = 0f;
            // Only charges whose criminal is the target count, and duplicates add up.
            IList<JusticeCharge> charges = charging.ChargeResponsibleForList;
            for (int i = 0; i < charges.Count; i++)
            {
                if (charges[i].Criminal == targetChar)
                {
                    strength += charges[i].IgnoreCrimeStrength;
                }
            }

            // For example, two matching charges of strength 2 and 1 give 3 * 0.25 = 0.75.
            return strength * 0.25f;
        }
    }
}
