/*
 * Four factory contracts that supply debug actions or debug data queries, either with no target or
 * for one target entity; each returned sequence and its items are annotated non-null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    internal interface IDebugActionFactory
    {
        /// <summary>
        /// UsedImplicitly tells the analyzer these methods are reached without direct calls, so
        /// implementations are not flagged as unused.
        /// </summary>
        [NotNull, ItemNotNull, UsedImplicitly]
        IEnumerable<DebugAction> GetDebugActions();
    }

    internal interface IDebugActionWithTargetFactory
    {
        [NotNull, ItemNotNull, UsedImplicitly]
        IEnumerable<DebugAction> GetDebugActions(DomainComponentModel.Entity targetEntity);
    }

    internal interface IDebugGetDataFactory
    {
        [NotNull, ItemNotNull, UsedImplicitly]
        IEnumerable<DebugGetData> GetDebugGetDatas();
    }

    internal interface IDebugGetDataWithTargetFactory
    {
        [NotNull, ItemNotNull, UsedImplicitly]
        IEnumerable<DebugGetData> GetDebugGetDatas(DomainComponentModel.Entity targetEntity);
    }
}
