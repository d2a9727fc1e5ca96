namespace Telmetra.StarDynasties.Engine.Steam
{
    /// <summary>
    /// STAR DYNASTIES
    /// </summary>
    public enum SteamAchievementKey
    {
        /// <summary>
        /// Customized Character
        /// </summary>
        CustomizeCharacter,
        /// <summary>
        /// Win Combat
        /// </summary>
        WinCombat,
        /// <summary>
        /// Complete 10 Turns
        /// </summary>
        Complete10Turns,
        /// <summary>
        /// Complete 20 Turns
        /// </summary>
        Complete20Turns,
        /// <summary>
        /// Complete Tutorial
        /// </summary>
        CompleteTutorial,
        /// <summary>
        /// Conqueror
        /// </summary>
        ConquerSystem,
        /// <summary>
        /// Fill Council
        /// </summary>
        FillCouncil,
        /// <summary>
        /// Assign Task
        /// </summary>
        AssignTask,
        /// <summary>
        /// Person Manager
        /// </summary>
        Have10TasksAssigned,
        /// <summary>
        /// Press Claim
        /// </summary>
        PressClaim,
        /// <summary>
        /// Expedition
        /// </summary>
        TriggerExpeditionEvent,
        /// <summary>
        /// Repair
        /// </summary>
        RepairInstallation,
        /// <summary>
        /// League of Nations
        /// </summary>
        HaveLeagueOf15Systems,
        /// <summary>
        /// League of Humanity
        /// </summary>
        HaveLeagueOf30Systems,
        /// <summary>
        /// Host Feast
        /// </summary>
        HostFeast,
        /// <summary>
        /// Affair
        /// </summary>
        StartAffair,
        /// <summary>
        /// Win Tournament
        /// </summary>
        WinTournament,
        /// <summary>
        /// Win Game
        /// </summary>
        WinGame,
        /// <summary>
        /// Creditor
        /// </summary>
        Have250Credits,
        /// <summary>
        /// The Best of the Best
        /// </summary>
        HaveAllHouseScoresAbove200,
        /// <summary>
        /// Allegiance of the Border Town
        /// </summary>
        HaveBaronAcceptAllegiance,
        /// <summary>
        /// The Cradle of Civilisation
        /// </summary>
        HaveDukeAcceptAllegianceOrVassalage,
    }
}
