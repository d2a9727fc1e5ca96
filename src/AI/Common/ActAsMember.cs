/*
 * Sequence node for Member characters that adds the actor's spouse and current house head to the
 * shared context under "Spouse" and "CurrentHead".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Emotion.AI;

namespace Telmetra.StarDynasties.Engine.AI.Common
{
    class ActAsMember : SequenceNode, IContextModifier
    {
        private PersonalDom Personal;

        public ActAsMember( Game game ) : base( game )
        {
            Personal = Game.Domains.Get<PersonalDom>();
        }

        /// <summary>
        /// Virtual so a derived node can add more entries. ActAsRulingMember inherits it unchanged.
        /// </summary>
        public virtual void ModifyContext( Dictionary<string, object> context )
        {
            var actor = context["Actor"] as Character;
            context["Spouse"] = Personal.GetSpouse( actor );
            context["CurrentHead"] = actor.GetCurrentHead();
        }
    }
}
