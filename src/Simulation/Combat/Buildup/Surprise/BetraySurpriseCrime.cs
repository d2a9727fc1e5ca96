/*
 * Builds the moral act for one character betraying another during surprise, with the opponent
 * added as a conspirator. The constructor resolves the core domain, which the master and vassal
 * checks need. GetMoralActs rejects null characters and returns a new pooled list that holds
 * exactly one act.
 */
using System;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
    /// <summary>
    /// Combines each <see cref="MoralAct"/> in one class
    /// For more information, see: <see cref="MoralAct"/>
    /// </summary>
    class BetraySurpriseCrime
    {
        private readonly Game Game;

        private readonly CoreDom CoreDom;

        public BetraySurpriseCrime(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }
            Game = game;

            CoreDom = Game.Domains.Get<CoreDom>();
            if (CoreDom == null)
            {
                throw new InvalidOperationException("Cannot find CoreDom");
            }
        }

        public PooledList<MoralAct> GetMoralActs(Character weasel, Character betrayed, Character opponent)
        {
            if (weasel == null)
            {
                throw new ArgumentNullException("weasel");
            }
            if (betrayed == null)
            {
                throw new ArgumentNullException("betrayed");
            }
            if (opponent == null)
            {
                throw new ArgumentNullException("opponent");
            }

            // The base crime runs from the weasel against the betrayed character with weight -2.
            MoralAct betraySurpriseMoralAct = new MoralAct(Game, "Combat.BetraySurpriseCrime", MoralActType.Crime, weasel, betrayed, -2);
            // The checks run in order, so at most one of the two master and vassal rules is added,
            // each with weight -2.
            if (CoreDom.Traversal.IsMaster(betrayed, weasel))
            {
                betraySurpriseMoralAct.AddMoralRule(new MoralRule(Game, "Combat.DoNotBetraySurpise.Master.MoralRule", -2));
            }
            else if (CoreDom.Traversal.IsMaster(weasel, betrayed))
            {
                betraySurpriseMoralAct.AddMoralRule(new MoralRule(Game, "Combat.DoNotBetraySurpise.Vassal.MoralRule", -2));
            }
            KinshipMoralRuleFactory.ApplyRule(Game, betraySurpriseMoralAct, -2, 1);
            // The rule between the weasel and the opponent is added only when the factory returns
            // one.
            var grudgeMoralRule = KinshipMoralRuleFactory.GetMoralRule(Game, weasel, opponent, 2, -1);
            if (grudgeMoralRule != null)
            {
                betraySurpriseMoralAct.AddMoralRule(grudgeMoralRule);
            }

            betraySurpriseMoralAct.AddConspirator(opponent);
            
            // A capacity of 1 matches the single act that is added.
            var moralActList = PooledList<MoralAct>.Get(1);
                moralActList.Add(betraySurpriseMoralAct);
            return moralActList;
        }
    }
}
