/*
 * Creates the moral act for an execution, either as a threat or as an actual execution, weighted
 * by the murder moral strength of the target. The dictionary entry point reads an optional
 * IsThreat flag and forwards to the typed overload. That overload fills a pooled list through
 * AppendMoralActs. ThreatToActual later turns threat outcomes into actual ones.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Punishment.Scripts;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Punishment.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Morality
{
    class ExecutedCrime : IMoralActFactory
    {
        private const string ThreatCrimeName = "Punishment.ThreatenExecutionCrime";
        private const string ActualCrimeName = "Punishment.ExecutedCrime";

        private readonly Game Game;
        private readonly MurderDom MurderDom;

        public ExecutedCrime(Game game)
        {
            Game = game;
            MurderDom = Game.Domains.Get<MurderDom>();
        }

        public IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter,
            Dictionary<string, object> parameterDictionary)
        {
            var isThreat = false;
            object rawThreatFlag;
            // When IsThreat is absent the act is treated as an actual execution; a present value
            // must be a bool or the cast throws.
            if (parameterDictionary.TryGetValue("IsThreat", out rawThreatFlag)) {
                isThreat = (bool) rawThreatFlag;
            }

            return GetMoralActs(actor, targetCharacter, isThreat);
        }

        public IList<MoralAct> AppendMoralActs(Character actor, Character targetCharacter, bool isThreat,
            IList<MoralAct> actList)
        {
            // One strength value, taken from the target, weights the crime, the do-not-murder rule
            // and the kinship rule alike.
            var strength = MurderDom.GetMoralStrength(targetCharacter);
            var moralAct = new MoralAct(Game, isThreat ? ThreatCrimeName : ActualCrimeName, MoralActType.Crime, actor,
                targetCharacter, strength);
            moralAct.AddMoralRule(new MoralRule(Game, "Murder.DoNotMurderMoralRule", strength));
            KinshipMoralRuleFactory.ApplyRule(Game, moralAct, strength, 1);

            actList.Add(moralAct);

            // The caller's list is returned after the single act is appended, so several factories
            // can append to one list.
            return actList;
        }

        public PooledList<MoralAct> GetMoralActs(Character actor, Character targetCharacter, bool isThreat)
        {
            // AppendMoralActs returns the list it was given, so the as cast gets back the same
            // pooled list holding one act.
            return AppendMoralActs(actor, targetCharacter, isThreat, PooledList<MoralAct>.Get(1)) as PooledList<MoralAct>;
        }

        /// <summary>
        /// Renaming happens in place: outcomes carrying the threat name take the actual-crime name,
        /// and all others are left untouched.
        /// </summary>
        public void ThreatToActual(IEnumerable<MoralActOutcome> outcomes) {
            foreach (var outcome in outcomes) {
                if (outcome.Name == ThreatCrimeName) {
                    outcome.Name = ActualCrimeName;
                }
            }
        }
    }
}
