namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator
{
    /// <summary>
    /// Marks installation flag effect nodes that generate base wealth.
    /// </summary>
    internal interface IBaseWealthGeneratedInstallationFlagEffectNode
    {
    }
}
