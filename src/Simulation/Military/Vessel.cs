/*
 * Three vessel classes with fixed values: Bomber 0, Interceptor 1 and Frigate 2; Bomber is the
 * default.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    public enum Vessel
    {
        [UsedImplicitly]Bomber = 0,
        [UsedImplicitly]Interceptor = 1,
        [UsedImplicitly]Frigate = 2
    }
}
