/*
 * Locks the tutorial can hold over parts of the game: toolbar and map input, turn flow, AI
 * activity, combat steps, assignments and political actions.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.RevisedTutorial
{
    /// <summary>
    /// Values are implicit positions, so ToolbarLeft is 0 and the default, and inserting a member
    /// renumbers everything after it.
    /// </summary>
    [ModifyInNextMajorRelease]
    public enum TutorialLock
    {
        ToolbarLeft,
        ToolbarRight,
        Suggestions,
        MapMovement,
        MapSystemInteraction,
        MapFactionInteraction,
        ActionControls,
        EndTurn,
        AIActing,
        PreTurnEvents,
        Love,
        Autosave,
        Gatherings,
        ConsumeUpdateOrDecision,
        SystemRebellion,
        CouncilManagement,
        Negotiation,
        GeneralActions,
        MarriageChildren,
        WarAndAttackSystem,
        Health,
        CharacterDeath,
        ChooseCommander,
        CombatJoin,
        CombatJoinVassals,
        CombatBuildupRetreat,
        CombatBuildupLaunch,
        Mercenaries,
        CombatRetreatRequest,
        CanWarOrAttackPC,

        /// <summary>
        /// From here the locks name assignments and single actions rather than whole interface
        /// areas; AllAssignments sits at position 30.
        /// </summary>
        AllAssignments,
        PlanAttackAssignment,

        /// <summary>
        /// UsedImplicitly marks the members that code never names directly, so the analyzer does
        /// not flag them.
        /// </summary>
        [UsedImplicitly]
        AssignmentMoveAndStop,

        [UsedImplicitly]
        MaintainColonyAssignment,

        [UsedImplicitly]
        AssistTaxAssignment,

        [UsedImplicitly]
        RaiseTaxAction,

        [UsedImplicitly]
        RebuildColonyAssignment,

        AllMilitaryAssignments,

        ImproveRelationsAssignment,

        AcquireClaimAssignment,

        [UsedImplicitly]
        UnrestAssignments,

        SecretDiscovery,
        RefuseOffer,
        JoinHouseAI,

        EventsDuringFirstTurn,
        FirstCombatComplete,

        AssignmentTutorialComplete,

        SecretAssignments,
        IntrigueAssignments,
        MedicalCareAssignment,
        MonitorVassalsAssignment,
        ArrestAndRelease,
        Punishments,
        DeposeRebellionAndIndependence,
        FormVassalAndGive,
        ClaimActions
    }
}
