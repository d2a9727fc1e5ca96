/*
 * An opinion flag effect that also receives a PreTurn call to update itself.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
    internal interface IPreTurnUpdateableOpinionFlagEffect : IOpinionFlagEffect
    {
        void PreTurn();
    }
}
