/*
 * Seven progress statistics, from Score to Happiness; Score is the default value.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Components
{
    public enum ProgressStatType
    {
        Score,
        MilitaryPower,
        Bloodline,
        Income,
        PoliticalStability,
        ControlledSystems,
        Happiness
    }
}
