/*
 * Nine tutorial counters naming player actions, from middle clicks to map mode switches;
 * MiddleClick is the default.
 */
namespace Telmetra.StarDynasties.Engine.RevisedTutorial
{
    public enum TutorialCounter
    {
        MiddleClick,
        EventModeToggle,
        HistoryTabSwitched,
        ImportanceWindow,
        QuickbarUsed,
        CodexUsed,
        ActionTriggered_AllActions,
        ActionTriggered_Context,
        MapModeSwitched
    }
}
