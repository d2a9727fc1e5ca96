/*
 * Declares part of the partial IEntityFlag interface and the effect contract flags use, which
 * describes itself and is told when added or removed.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    internal partial interface IEntityFlag : IEntityState, IPersistable, IDisposable
    {
    }

    internal interface IFlagEffect : IPersistable
    {
        [Pure]
        LazyText GetDescription();

        /// <summary>
        /// Many interfaces in this code extend IFlagEffect, such as opinion, fleet strength, wealth
        /// and skill rate bonus effects, so they all receive these two notifications.
        /// </summary>
        void Added();
        void Removed();
    }
}
