/*
 * Computes a normalized moral strength for an actor acting on a target. A moral-act factory turns
 * both characters and the context into acts, and the morality domain resolves those acts into
 * outcomes. The static GetValue then folds the outcomes into one number and is reused by the
 * choice-based and list-based nodes.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.AI
{
	internal class MoralStrength : CalculationNode
    {
        public const float NormalizationMultiplier = 0.25f;
        private MoralityDom MoralityDom;
        private IMoralActFactory MoralActFactory;
        private string MoralActFactoryKey;
        protected readonly string ActorMKey;
        private string TargetCharMKey;

        /// <summary>
        /// Both public constructors go through this one, so the node name records either the
        /// factory's type name or its context key.
        /// </summary>
        private MoralStrength( string factoryName, Game game, string actorMKey, string targetCharMKey) : base( game, "Normalized moral strength from " + factoryName + " on " + actorMKey + ", target being " + targetCharMKey + " (normalized)" )
        {
            this.MoralityDom = game.Domains.Get<MoralityDom>();
            this.ActorMKey = actorMKey;
            this.TargetCharMKey = targetCharMKey;
        }

        public MoralStrength(Game game, IMoralActFactory factory, string actorMKey, string targetCharMKey)
            : this( factory.GetType().Name, game, actorMKey, targetCharMKey )
        {
            this.MoralActFactory = factory;
        }

        public MoralStrength(Game game, string moralActFactoryKey, string actorMKey, string targetCharMKey)
            : this( moralActFactoryKey, game, actorMKey, targetCharMKey )
        {
            this.MoralActFactoryKey = moralActFactoryKey;
        }

        public override float GetValue( Dictionary<string, object> context )
        {
            var actorChar = context.GetCharacter( this.ActorMKey );
            var targetChar = context.GetCharacter( this.TargetCharMKey );
            // A directly supplied factory takes priority. Otherwise the context must hold an
            // IMoralActFactory under the stored key at evaluation time.
            var factory = this.MoralActFactory ?? (IMoralActFactory)context[this.MoralActFactoryKey];
            return GetValue( this.MoralityDom.GetOutcomes( factory.GetMoralActs( actorChar, targetChar, context ) ) );
        }

        /// <summary>
        /// Favour outcomes count at a quarter of their strength, and then the whole sum is
        /// quartered again. For example, a Favour of 4 and another act of 2 give (1 + 2) × 0.25 =
        /// 0.75, and an empty list gives 0.
        /// </summary>
        public static float GetValue( IList<MoralActOutcome> outcomes )
        {
            float value = 0;
            for ( int i = 0; i < outcomes.Count; i++ )
                value += outcomes[i].Strength * ( outcomes[i].ActType == MoralActType.Favour ? NormalizationMultiplier : 1 );
            return value * NormalizationMultiplier;
        }
    }
}
