/*
 * Built-in star system and character events that a custom event can follow, plus the single
 * built-in character event it can replace.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents
{
    public enum AfterInternalStarSystemEvent
    {
        ColonyRebuilt
    }

    public enum AfterInternalCharacterEvent
    {
        Pregnancy,
        Birth,
        ComingOfAge,
        Death,
        Arrest,
        FiredFromCouncil
    }

    public enum ReplacedInternalCharacterEvent
    {
        FallInLove_PlayerOnly
    }
}
