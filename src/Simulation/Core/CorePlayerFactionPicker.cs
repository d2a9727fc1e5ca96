/*
 * Decides whether a faction qualifies as a player-faction candidate. The faction needs at least
 * three systems, and its legal leader or that leader's natural heir must still have a dynastic
 * future. The constructor takes the children, personal and inheritance domains from Game for these
 * checks.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.Core;


namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
    internal class CorePlayerFactionPicker : IPlayerFactionPicker
    {
        private readonly Game Game;
        private ChildrenDom ChildrenDom;
        private PersonalDom PersonalDom;
        private InheritanceDom InheritanceDom;

        public CorePlayerFactionPicker(Game game)
        {
            this.Game = game;
            this.ChildrenDom = this.Game.Domains.Get<ChildrenDom>();
            this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
            this.InheritanceDom = this.Game.Domains.Get<InheritanceDom>();
        }

        /// <summary>
        /// With 2 systems a faction is rejected. With 5 systems and a leader who has 12 fertility
        /// years left it is accepted. A leader with 4 years left passes only through the heir
        /// check.
        /// </summary>
        public bool IsValidCandidate(Faction faction)
        {
            if(faction.SystemList.Count < 3)
            {
                return false;
            }

            Character legalLeader = faction.GetLegalLeader();
            if(this.ChildrenDom.CalcPersonalFertilityYears(legalLeader) >= 10f)
            {
                return true;
            }

            // check for children with power. This is the most likely successor.
            Character likelyHeir = this.InheritanceDom.IdentifyNaturalHeir(legalLeader);
            // The heir qualifies if still a minor, if it has at least 10 fertility years left, or
            // if it has any living child. A null heir falls through to false.
            if (likelyHeir != null && 
                (
                    !this.PersonalDom.IsAdult(likelyHeir) ||
                    this.ChildrenDom.CalcPersonalFertilityYears(likelyHeir) >= 10f || 
                    likelyHeir.ChildList.Any(c => c.IsAlive())
                )
            )
            {
                return true;
            }

            return false;
        }

    }
}
