/*
 * Base for factories that turn an actor, an optional target and a parameter dictionary into moral
 * acts. Subclasses supply only GetMoralActs. The two public helpers pass its result to the
 * MoralityDom cached at construction, either to compute outcomes or to trigger the acts inside an
 * event update.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    internal abstract class MoralActFactory : IMoralActFactory
    {
        protected Game Game { get; private set; }
        protected MoralityDom MoralityDom { get; private set; }
        public MoralActFactory(Game game)
        {
            Game = game;
            MoralityDom = Game.Domains.Get<MoralityDom>();
        }

        /// <summary>
        /// Implementations decide which acts, possibly none, the actor and target produce. Both
        /// helpers below call it again on every use.
        /// </summary>
        public abstract IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary = null);

        public IEnumerable<MoralActOutcome> GetOutcomes(Character actor, Character targetCharacter = null, Dictionary<string, object> parameterDictionary = null)
        {
            return MoralityDom.GetOutcomes(GetMoralActs(actor, targetCharacter, parameterDictionary));
        }

        public IEnumerable<MoralActOutcome> TriggerMoralActs(EventUpdate update, Character actor, Character targetCharacter = null, Dictionary<string, object> parameterDictionary = null)
        {
            return MoralityDom.TriggerMoralActs(update, GetMoralActs(actor, targetCharacter, parameterDictionary));
        }
    }
}
