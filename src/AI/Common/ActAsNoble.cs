/*
 * Sequence node for Noble characters. Its only context change is to add the actor's spouse, looked
 * up through the personal domain, under "Spouse".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Emotion.AI;

namespace Telmetra.StarDynasties.Engine.AI.Common
{
    class ActAsNoble : SequenceNode, IContextModifier
    {
        private PersonalDom Personal;

        public ActAsNoble( Game game ) : base( game )
        {
            Personal = Game.Domains.Get<PersonalDom>();
        }

        public void ModifyContext( Dictionary<string, object> context )
        {
            var actor = context["Actor"] as Character;
            context["Spouse"] = Personal.GetSpouse( actor );
        }
    }
}
