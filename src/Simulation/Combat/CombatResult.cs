/*
 * Holds the outcome of one resolved combat: the attacking and defending houses, the star system,
 * whether the attacker won, and the characters allied to each side. The ally lists are kept as the
 * references the caller passed in.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat {
    internal class CombatResult
{
    /// <summary>
    /// Kept private and exposed below only as IEnumerable, so readers of a result enumerate the
    /// allies without an IList to add to.
    /// </summary>
    private readonly IList<Character> AttackerAllyList;
    private readonly IList<Character> DefenderAllyList;

    public readonly House AttackingHouse;
    public readonly House DefendingHouse;
    public readonly StarSystem StarSystem;
    public readonly bool WasAttackerWinner;

    public CombatResult(House attackingHouse, House defendingHouse, StarSystem starSystem, bool wasAttackerWinner, IList<Character> attackerAllyList, IList<Character> defenderAllyList)
    {
        AttackingHouse = attackingHouse;
        DefendingHouse = defendingHouse;
        StarSystem = starSystem;
        WasAttackerWinner = wasAttackerWinner;

        AttackerAllyList = attackerAllyList;
        DefenderAllyList = defenderAllyList;
    }

    public IEnumerable<Character> AttackerAllies { get { return AttackerAllyList; } }
    public IEnumerable<Character> DefenderAllies { get { return DefenderAllyList; } }
}
}
