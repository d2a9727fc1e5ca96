/*
 * Lists keys for boolean funnel statistics that mark player progress: loading, each tutorial
 * stage, new-game turn milestones and fractions of victory.
 */
namespace Telmetra.StarDynasties.Engine.Steam
{
  public enum SteamStatBoolKey
	{
		/// <summary>
		/// Members take implicit integer values from zero in declaration order, so inserting one
		/// renumbers every member after it.
		/// </summary>
		Funnel_Loaded,
    Funnel_TutorialWelcome,
    Funnel_TutorialKeyConcepts,
    Funnel_TutorialTurn1,
    Funnel_TutorialPreCombat,
    Funnel_TutorialCombat,
    Funnel_TutorialScriptedSection,
    Funnel_TutorialTurn10,
    Funnel_NewGameStart,
    Funnel_NewGameTurn4,
    Funnel_NewGameTurn8,
    Funnel_NewGameTurn16,
    Funnel_NewGameTurn32,
    Funnel_NewGameTurn64,
    Funnel_Victory10Percent,
    Funnel_Victory25Percent,
    Funnel_Victory50Percent,
    Funnel_Victory75Percent,
    Funnel_Victory
	}
}
