/*
 * Produces at most one moral act per call, named and typed as configured, with optional
 * conspirators and with rules added by the configured rule factories. The public constructors
 * differ only in whether a maximum additional reciprocal strength is given: passing one sets the
 * override flag, and omitting it stores false and 0. The act is built first and conspirators are
 * attached. Then each rule factory, in array order, may add its rule.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    /// <summary>
    /// MoralActFactory that returns a single Moral Act based on a set of rules.
    /// </summary>
    internal class SimpleMoralActFactory : MoralActFactory
    {
        private string MoralActName;

        private MoralActType ActType;

        /// <summary>
        /// True only through the constructor that takes maxAdditionalReciprocalStrength; both
        /// values are passed on to every MoralAct created.
        /// </summary>
        private bool IsMaxAdditionalReciprocalStrengthOverriden;

        private int MaxAdditionalReciprocalStrength;

        /// <summary>
        /// Optional. The public constructors always leave it null, so only the private constructor
        /// can set it.
        /// </summary>
        private Func<Character, Character, Dictionary<string, object>, IEnumerable<Character>> GetConspirators;

        private IMoralRuleFactory[] RuleFactoryArr;

        private SimpleMoralActFactory(Game game, string moralActName, MoralActType actType, bool isMaxAdditionalReciprocalStrengthOverriden, int maxAdditionalReciprocalStrength, Func<Character, Character, Dictionary<string, object>, IEnumerable<Character>> getConspirators, params IMoralRuleFactory[] ruleFactoryArr) 
            : base(game)
        {
            MoralActName = moralActName;
            ActType = actType;
            IsMaxAdditionalReciprocalStrengthOverriden = isMaxAdditionalReciprocalStrengthOverriden;
            MaxAdditionalReciprocalStrength = maxAdditionalReciprocalStrength;
            GetConspirators = getConspirators;
            RuleFactoryArr = ruleFactoryArr;
        }

        private SimpleMoralActFactory(Game game, string moralActName, MoralActType actType, bool isMaxAdditionalReciprocalStrengthOverriden, int maxAdditionalReciprocalStrength, params IMoralRuleFactory[] ruleFactoryArr)
            : this(game, moralActName, actType, isMaxAdditionalReciprocalStrengthOverriden, maxAdditionalReciprocalStrength, null, ruleFactoryArr) { }

        public SimpleMoralActFactory(Game game, string moralActName, MoralActType actType, int maxAdditionalReciprocalStrength, params IMoralRuleFactory[] ruleFactoryArr)
            : this(game, moralActName, actType, true, maxAdditionalReciprocalStrength, ruleFactoryArr) { }

        public SimpleMoralActFactory(Game game, string moralActName, MoralActType actType, params IMoralRuleFactory[] ruleFactoryArr) 
            : this(game, moralActName, actType, false, 0, ruleFactoryArr) { }

        public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary = null)
        {
            // && binds tighter than ||, so a null actor always yields no acts. A null target
            // yields none only for Crime or Favour; other act types are still built with a null
            // target.
            if(actor == null || targetCharacter == null && (ActType == MoralActType.Crime || ActType == MoralActType.Favour))
            {
                return MemoryHelper.EmptyList<MoralAct>();
            }
            else 
            {
                MoralAct moralAct = new MoralAct(Game, MoralActName, ActType, actor, targetCharacter, IsMaxAdditionalReciprocalStrengthOverriden, MaxAdditionalReciprocalStrength);
                if (GetConspirators != null) { moralAct.AddConspirators(GetConspirators.Invoke(actor, targetCharacter, parameterDictionary)); }
                // Rule factories run after conspirators are added and all see the same parameter
                // dictionary, which may be null.
                for (int i = 0; i < RuleFactoryArr.Length; ++i)
                {
                    RuleFactoryArr[i].ApplyIfRelevant(moralAct, parameterDictionary);
                }
                return new List<MoralAct>() { moralAct };
            }
        }
    }
}
