/// <summary>
/// Keys for data stored into tutorial's
/// ExpandoObject (ContextInfo property).
/// Expected content as noted.
/// </summary>
public enum TutorialDataKey
{
    /// <summary>
    /// CombatSystem.
    /// </summary>
    CombatSystem,
    /// <summary>
    /// Character, the first "AI Character" that has called/will call vassals in a war.
    /// </summary>
    CombatFirstVassalToCall,
    /// <summary>
    /// Character, a candidate to become ruler of a star system due to a succession vacuum AND who had a royal claim.
    /// </summary>
    RulerCandidateWithClaim,
    /// <summary>
    /// StarSystem, a target of interest to attack during war planning.
    /// </summary>
    PlanAttackTarget,
    /// <summary>
    /// Character
    /// </summary>
    Visitor,
    /// <summary>
    /// StarSystem
    /// </summary>
    CollapsedColony,
    /// <summary>
    /// Character, often is the player
    /// </summary>
    RandomKnownLeader,
}
