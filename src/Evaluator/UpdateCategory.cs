/*
 * Nine update categories, each tagged with an explicit PersistableEnumValue from 0 to 8 in
 * declaration order.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    /// <summary>
    /// Each member's persisted number is written on the member itself and none repeat, so a member
    /// added later needs an unused number to keep that rule; Personal, at 0, is the default.
    /// </summary>
    public enum UpdateCategory
    {
        [UsedImplicitly, PersistableEnumValue(0)]
        Personal,

        [UsedImplicitly, PersistableEnumValue(1)]
        Administration,

        [UsedImplicitly, PersistableEnumValue(2)]
        Military,

        [UsedImplicitly, PersistableEnumValue(3)]
        Law,

        [UsedImplicitly, PersistableEnumValue(4)]
        Marriage,

        [UsedImplicitly, PersistableEnumValue(5)]
        Aggression,

        [UsedImplicitly, PersistableEnumValue(6)]
        Politics,

        [UsedImplicitly, PersistableEnumValue(7)]
        Claims,

        [UsedImplicitly, PersistableEnumValue(8)]
        Life
    }
}
