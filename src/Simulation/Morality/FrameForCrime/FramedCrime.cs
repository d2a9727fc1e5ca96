/*
 * Builds the crime charged against whoever arranged a frame: the mastermind is the actor, the
 * framed character the victim, and the agent who carried it out is added as a conspirator, with
 * FalseCrime's base strength of -2 used for both the moral rule and the kinship rule.
 */
using Telmetra.StarDynasties.Engine.Simulation.Kinship;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.FrameForCrime
{
    internal class FramedCrime
    {
        readonly Game Game;

        public FramedCrime(Game game)
        {
            Game = game;
        }

        public MoralAct GetMoralAct(Character mastermind, Character framingCharacter, Character framedCharacter)
        {
            MoralAct moralAct = new MoralAct(Game, "Morality.FramedCrime", MoralActType.Crime, mastermind, framedCharacter);
            moralAct.AddMoralRule(new MoralRule(Game, "Morality.FramedMoralRule", FalseCrime.BaseCrimeStrength));
            KinshipMoralRuleFactory.ApplyRule(Game, moralAct, Simulation.Morality.FrameForCrime.FalseCrime.BaseCrimeStrength, 1);
			moralAct.AddConspirator(framingCharacter);
            return moralAct;
        }
    }
}
