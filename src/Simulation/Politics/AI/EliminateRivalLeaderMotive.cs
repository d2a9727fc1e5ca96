/*
 * Reports whether a leader has a political motive to eliminate a leader of another faction,
 * deferring to the FactionPoliticsMap stance of the first character's faction.
 */
using Telmetra.StarDynasties.Engine.Simulation.MurderSys.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI
{
    internal class EliminateRivalLeaderMotive : IEliminationMotiveTester
    {
        public bool HasEliminationMotive ( Character character, Character targetCharacter )
        {
            if ( character.IsLeader() && targetCharacter.IsLeader() )
            {
                var characterFaction = character.GetFaction();
                var targetFaction = targetCharacter.GetFaction();

                // Same-faction pairs never qualify. Otherwise a target in the attack or ignore
                // bucket counts as a motive, while befriend and partner do not.
                if ( characterFaction != targetFaction )
                {
                    var politicsMap = characterFaction.Get<FactionPoliticsMap>();
                    return politicsMap.ShouldAttack( targetFaction ) || politicsMap.ShouldIgnore( targetFaction );
                }
            }

            return false;
        }
    }
}
