/*
 * Events the tutorial can react to, covering game loading, focus changes, turn boundaries, combat
 * stages, generated story events and debug triggers.
 */
namespace Telmetra.StarDynasties.Engine.RevisedTutorial
{
    /// <summary>
    /// No member has an explicit value, so each number is its position; for example TurnEnd is 23,
    /// and inserting a member shifts every later number.
    /// </summary>
    public enum TutorialEvent
    {
        GameLoaded,
        PlayerCharacterFocused,
        PlayerHouseFocused,
        EntityFocused,
        TabSwitched,
        VictoryScreen,
        Update,
        UpdateOrDecisionSeen,
        GeneratePregnancyEvent,
        QuickbarFirstSlot,
        GenerateChangeAllegianceEvent,
        TurnStart,
        RecentEventsClosed,
        RightClickMenuClosed,
        GenerateChargeEvent,
        PCDeclaredWar,
        PCAttackedSystem,
        CombatBuildup,
        PCBuildupRequest,
        CombatResolution,
        PCResolutionRoundDone,
        PCCombatFinished,
        PlayerActionCompleted,
        TurnEnd,
        GenerateVisitorToPC,
        GenerateColonyCollapse,
        GenerateIllicitRomanceDiscovery,
        GenerateIllnessEvent,
        Guarantee5AP,
        DebugEventTriggered
    }
}
