/*
 * An elimination motive test based on inheritance. A character has the motive toward a target only
 * when the target is legal and the inheritance domain names that character as the target's natural
 * heir.
 */
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.MurderSys.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance.AI
{
    internal class EliminateToInheritMotive : IEliminationMotiveTester
    {
        private readonly InheritanceDom InheritanceDom;

        public EliminateToInheritMotive(Game game)
        {
            InheritanceDom = game.Domains.Get<InheritanceDom>();
        }

        public bool HasEliminationMotive(Character character, Character targetCharacter)
        {
            return targetCharacter.IsLegal() && InheritanceDom.IdentifyNaturalHeir(targetCharacter) == character;
        }
    }
}
