using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
    /// <summary>
    /// Adds moral rules whose strength depends on how closely the actor is kin to the target.
    /// </summary>
    internal class KinshipMoralRuleFactory : IMoralRuleFactory
	{
        private Game Game;
		private KinshipDom Kinship;
        private int StrengthIfCloseKin;
        private int StrengthIncPerLevel;
        private Func<Character, Character, Dictionary<string, object>, int> GetStrengthIfCloseKin;

		private KinshipMoralRuleFactory(Game game)
        {
            this.Game = game;
			this.Kinship = this.Game.Domains.Get<KinshipDom>();
        }

		/// <param name="strengthIfCloseKin">The strength (can be negative) of the moral rule if the actor is kin to the target. Get InverseStrengthPerKinLevel for a negative value.</param>
		public KinshipMoralRuleFactory(Game game, int strengthIfCloseKin, int strengthIncPerLevel) : this(game)
        {
            this.StrengthIfCloseKin = strengthIfCloseKin;
            this.StrengthIncPerLevel = strengthIncPerLevel;
        }

		/// <param name="strengthIfCloseKin">The strength (can be negative) of the moral rule if the actor is kin to the target. Get InverseStrengthPerKinLevel for a negative value.</param>
		public KinshipMoralRuleFactory(Game game, int strengthIfCloseKin = 0) : this(game, strengthIfCloseKin, Math.Sign(strengthIfCloseKin) * -1) { }

        /// <param name="getStrengthIfCloseKin">A Func to get the strength (can be negative) of the moral rule if the actor is kin to the target. Get InverseStrengthPerKinLevel for a negative value.</param>
        public KinshipMoralRuleFactory(Game game, Func<Character, Character, Dictionary<string, object>, int> getStrengthIfCloseKin, int strengthIncPerLevel) : this(game)
        {
            this.GetStrengthIfCloseKin = getStrengthIfCloseKin;
            this.StrengthIncPerLevel = strengthIncPerLevel;
        }

        public void ApplyIfRelevant(MoralAct act, Dictionary<string, object> parameterDictionary = null)
        {
            // A strength function, when given, replaces the stored close-kin strength on every
            // call.
            if(this.GetStrengthIfCloseKin != null)
                this.StrengthIfCloseKin = GetStrengthIfCloseKin(act.Actor, act.TargetCharacter, parameterDictionary);
			if(this.Kinship.AreCloseKin(act.Actor, act.TargetCharacter))
			    act.AddMoralRule(new MoralRule(this.Game, "Kinship.CloseKinshipMoralRule", this.StrengthIfCloseKin));
			int strengthIfNormalKin = this.StrengthIfCloseKin + this.StrengthIncPerLevel;
			// The weaker levels apply only while the strength stays nonzero with the same sign; if
			// the normal level fails this, the distant level is never checked.
			if (strengthIfNormalKin != 0 && Math.Sign(strengthIfNormalKin) == Math.Sign(this.StrengthIfCloseKin))
			{
				if (this.Kinship.AreNormalKin(act.Actor, act.TargetCharacter))
					act.AddMoralRule(new MoralRule(this.Game, "Kinship.NormalKinshipMoralRule", strengthIfNormalKin));
				int strengthIfDistantKin = strengthIfNormalKin + this.StrengthIncPerLevel; // Actually, less than or equal to...
				if (strengthIfDistantKin != 0 && Math.Sign(strengthIfDistantKin) == Math.Sign(this.StrengthIfCloseKin) && this.Kinship.AreDistantKin(act.Actor, act.TargetCharacter))
					act.AddMoralRule(new MoralRule(this.Game, "Kinship.DistantKinshipMoralRule", strengthIfDistantKin));
			}
		}

		public static void ApplyRule(Game game, MoralAct act, int strengthIfCloseKin, int strengthIncPerLevel)
        {
            KinshipDom kinshipProvider = game.Domains.Get<KinshipDom>();
			if (kinshipProvider.AreCloseKin(act.Actor, act.TargetCharacter))
				act.AddMoralRule(new MoralRule(game, "Kinship.CloseKinshipMoralRule", strengthIfCloseKin));
			int strengthIfNormalKin = strengthIfCloseKin + strengthIncPerLevel;
			if (strengthIfNormalKin != 0 && Math.Sign(strengthIfNormalKin) == Math.Sign(strengthIfCloseKin))
			{
				if (kinshipProvider.AreNormalKin(act.Actor, act.TargetCharacter))
					act.AddMoralRule(new MoralRule(game, "Kinship.NormalKinshipMoralRule", strengthIfNormalKin));
				int strengthIfDistantKin = strengthIfNormalKin + strengthIncPerLevel; // Actually, less than or equal to...
				if (strengthIfDistantKin != 0 && Math.Sign(strengthIfDistantKin) == Math.Sign(strengthIfCloseKin) && kinshipProvider.AreDistantKin(act.Actor, act.TargetCharacter))
					act.AddMoralRule(new MoralRule(game, "Kinship.DistantKinshipMoralRule", strengthIfDistantKin));
			}
		}

		/// <summary>
		/// Returns only the closest matching level's rule, tagged with the target character, or
		/// null if no level applies.
		/// </summary>
		public static MoralRule GetMoralRule(Game game, Character actor, Character targetCharacter, int strengthIfCloseKin, int strengthIncPerLevel)
		{
			KinshipDom kinshipProvider = game.Domains.Get<KinshipDom>();
			if (kinshipProvider.AreCloseKin(actor, targetCharacter))
				return GetExplicitMoralRule(game, targetCharacter, "Kinship.CloseKinshipMoralRule", strengthIfCloseKin);
			int strengthIfNormalKin = strengthIfCloseKin + strengthIncPerLevel;
			if (strengthIfNormalKin != 0 && Math.Sign(strengthIfNormalKin) == Math.Sign(strengthIfCloseKin))
			{
				if (kinshipProvider.AreNormalKin(actor, targetCharacter))
					return GetExplicitMoralRule(game, targetCharacter, "Kinship.NormalKinshipMoralRule", strengthIfNormalKin);
				int strengthIfDistantKin = strengthIfNormalKin + strengthIncPerLevel; // Actually, less than or equal to...
				if (strengthIfDistantKin != 0 && Math.Sign(strengthIfDistantKin) == Math.Sign(strengthIfCloseKin) && kinshipProvider.AreDistantKin(actor, targetCharacter))
					return GetExplicitMoralRule(game, targetCharacter, "Kinship.DistantKinshipMoralRule", strengthIfDistantKin);
			}
			return null;
		}

		private static MoralRule GetExplicitMoralRule(Game game, Character targetCharacter, string rulename, int strength)
		{
			MoralRule moralRule = new MoralRule(game, rulename, strength);
			moralRule.AddParameter("TargetCharacter", targetCharacter);
			return moralRule;
		}
	}
}
