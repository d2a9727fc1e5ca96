/*
 * Builds a named MoralRule on a moral act when an optional relevance test passes. Each public
 * constructor picks one mix of relevance function, strength function and fixed strength. The two
 * virtual methods resolve them when the rule is applied, so subclasses may override either
 * decision.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    internal class MoralRuleFactory : IMoralRuleFactory
    {
        protected string Name;

        /// <summary>
        /// Used only when no strength function was given; constructors that take a function store 0
        /// here.
        /// </summary>
        protected int FixedStrength;

        protected Func<Character, Character, Dictionary<string, object>, bool> IsRelevantFunction;
        protected Func<Character, Character, Dictionary<string, object>, int> GetStrengthFunction;
        protected Game Game { get; private set; }
        
        private MoralRuleFactory(Game game, string name, Func<Character, Character, Dictionary<string, object>, bool> isRelevant, int fixedStrength, Func<Character, Character, Dictionary<string, object>, int> getStrength)
        {
            Game = game;
            Name = name;
            FixedStrength = fixedStrength;
            IsRelevantFunction = isRelevant;
            GetStrengthFunction = getStrength;
        }

        public MoralRuleFactory(Game game, string name, Func<Character, Character, Dictionary<string, object>, bool> isRelevant, Func<Character, Character, Dictionary<string, object>, int> getStrength) 
            : this(game, name, isRelevant, 0, getStrength) {}

        public MoralRuleFactory(Game game, string name, Func<Character, Character, Dictionary<string, object>, bool> isRelevant, int fixedStrength) 
            : this(game, name, isRelevant, fixedStrength, null) { }

        /// <summary>
        /// With no relevance function, the rule applies to every act.
        /// </summary>
        public MoralRuleFactory(Game game, string name, Func<Character, Character, Dictionary<string, object>, int> getStrength)
            : this(game, name, null, 0, getStrength) { }

        public MoralRuleFactory(Game game, string name, int fixedStrength) 
            : this(game, name, null, fixedStrength, null) { }

        /// <summary>
        /// Reads actor and target from the act itself and adds the rule to that act; nothing is
        /// added when IsRelevant returns false.
        /// </summary>
        public void ApplyIfRelevant(MoralAct act, Dictionary<string, object> parameterDictionary)
        {
            if (IsRelevant(act.Actor, act.TargetCharacter, parameterDictionary))
            {
                act.AddMoralRule(new MoralRule(Game, Name, GetStrength(act.Actor, act.TargetCharacter, parameterDictionary)));
            }
        }

        protected virtual bool IsRelevant(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary) 
        { 
            // A missing relevance function counts as relevant, so factories built with only a
            // strength always apply.
            return IsRelevantFunction == null || IsRelevantFunction.Invoke(actor, targetCharacter, parameterDictionary);
        }
        protected virtual int GetStrength(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary)
        { 
            // A strength function takes precedence over the fixed value. For example, built with
            // fixedStrength 5 and no function, every rule gets strength 5.
            if(GetStrengthFunction != null)
            {
                return GetStrengthFunction.Invoke(actor, targetCharacter, parameterDictionary);
            }
            return FixedStrength;
        }
    }
}
