/*
 * Creates the moral act for a master levying a fine on a subject. The act is a crime carrying the
 * fine moral rule, plus a debt rule when the subject cannot pay, and a kinship rule, each weighted
 * -1. When the master may not fine the subject, an empty list is returned instead.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Punishment.Scripts;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Punishment;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Morality
{
    class LevyFineCrimeMoralActFactory : MoralActFactory
    {
        private readonly PunishmentDom PunishmentDom;

        public LevyFineCrimeMoralActFactory(Game game)
            : base(game)
        {
            PunishmentDom = Game.Domains.Get<PunishmentDom>();
        }

        public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter,
            Dictionary<string, object> parameterDictionary)
        {
            // The parameter dictionary is ignored; actor is treated as master and targetCharacter
            // as subject.
            return GetMoralActs(actor, targetCharacter);
        }

        public IList<MoralAct> GetMoralActs(Character master, Character subject) {
            if (PunishmentDom.LevyFine.CanLevyFine(master, subject)) {
                var moralAct = new MoralAct(Game, "Punishment.LevyFineCrime", MoralActType.Crime, master, subject);
                moralAct.AddMoralRule(new MoralRule(Game, "Punishment.LevyFineMoralRule", -1));
                // A subject who cannot pay the fine adds a second -1 rule, so the act carries the
                // fine rule and the debt rule before kinship is applied.
                if (!Scripts.LevyFine.Fine.CanPay(subject)) {
                    moralAct.AddMoralRule(new MoralRule(Game, "Punishment.DriveIntoDebtMoralRule", -1));
                }
                KinshipMoralRuleFactory.ApplyRule(Game, moralAct, -1, 1);

                var moralActList = PooledList<MoralAct>.Get(1);
                moralActList.Add(moralAct);

                return moralActList;
            }

            // When no fine is allowed, the result is empty rather than null.
            return MemoryHelper.EmptyList<MoralAct>();
        }
    }
}
