/*
 * Builds the moral act charged against a character who has been framed, judged against the ruler
 * of the system they are in.
 */
using Telmetra.StarDynasties.Engine.Simulation.Kinship;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.FrameForCrime
{
    internal class FalseCrime
    {
        /// <summary>
        /// Shared with FramedCrime, so the false charge and the framing crime carry the same base
        /// strength.
        /// </summary>
        public const int BaseCrimeStrength = -2;
        readonly Game Game;

        public FalseCrime(Game game)
        {
            Game = game;
        }

        public MoralAct GetMoralAct(Character framedCharacter)
        {
            Character ruler = framedCharacter.Location.GetCurrentRuler();
            MoralAct moralAct;
            // When the framed character rules that location, the act is a victimless ThouShaltNot;
            // otherwise it is a Crime whose victim is the ruler.
            if (framedCharacter == ruler)
                moralAct = new MoralAct(Game, "Morality.FalseCrime", MoralActType.ThouShaltNot, framedCharacter);
            else
                moralAct = new MoralAct(Game, "Morality.FalseCrime", MoralActType.Crime, framedCharacter, ruler);
            moralAct.AddMoralRule(new MoralRule(Game, "Morality.FalseCrimeRule", BaseCrimeStrength));
            KinshipMoralRuleFactory.ApplyRule(Game, moralAct, BaseCrimeStrength, 1);
            return moralAct;
        }
    }
}
