/*
 * An event handler delegate whose argument type must implement IDisposable; it is contravariant in
 * that type.
 */
using System;

namespace Telmetra.StarDynasties.Engine.Memory
{
    public delegate void DisposableEventHandler<in T>(object sender, T eventArgs) where T : IDisposable;
}
