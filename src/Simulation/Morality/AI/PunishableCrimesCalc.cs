/*
 * Totals the strength of crimes by one context character that the morality domain says a second
 * character can punish. The total is quartered to match the scale of the other crime nodes. It
 * returns 0 early when either looked-up character is null.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.AI
{
	internal class PunishableCrimesCalc : CalculationNode
    {
        private MoralityDom MoralityDom;
        private string CriminalMKey;
        private string PunisherMKey;
        
        public PunishableCrimesCalc( Game game, string criminalMKey, string punisherMKey ) : base( game, "Strength of crimes by " + criminalMKey + " that can be punished by " + punisherMKey + " (normalized)" )
        {
            this.CriminalMKey = criminalMKey;
            this.PunisherMKey = punisherMKey;
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
        }

        public override float GetValue( Dictionary<string, object> context )
        {
            var criminal = context.GetCharacter( this.CriminalMKey );
            if ( criminal == null )
                return 0;

            var punisher = context.GetCharacter( this.PunisherMKey );
            if ( punisher == null )
                return 0;

            // For example, punishable crimes of strength 2, 2 and 4 sum to 8 and yield 2.0.
            var strength = 0;
            // The using block disposes the returned crime list after summing.
            using ( var revengeCrimes = this.MoralityDom.GetCrimesThatCanBePunished( criminal, punisher ) )
                for ( int i = 0; i < revengeCrimes.Count; i++ )
                    strength += revengeCrimes[i].Strength;
            return strength * 0.25f;
        }
    }
}
