using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    /// <summary>
    /// Weather or not an character character (and/or system icon) displays an increase in effectiveness icon is not based on this
    /// calculation but rather is explicitly defined for each flag that implements the interface. Please make sure these are
    /// consistent.
    /// </summary>
    internal interface IEffectivenessModifierFlagEffect : IFlagEffect
    {
        /// <summary>
        /// Can return a mulitplier on effectiveness, or -1 to set 0.
        /// </summary>
        float CalculateModifier( Assignment assignment, Character character, bool isAtLocation, Entity flaggedEntity, LazyText working, string tabulation );
    }
}
