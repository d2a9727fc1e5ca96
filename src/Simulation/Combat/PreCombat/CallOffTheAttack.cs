/*
 * Lets a defender ask the attacker to call off an attack before combat, but only when the victor
 * would take the system and the retreat-request tutorial lock is open. A player defender always
 * gets the request raised through NegotiationDom. An AI defender asks with a probability derived
 * from the attacker's estimated chance of winning. RequestAccepted and RequestRefused set the
 * answer, and Do returns whatever that answer is once the negotiation call has returned.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.PreCombat {
class CallOffTheAttack
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CallOffTheAttack));

    private readonly Game Game;
    private readonly NegotiationDom NegotiationDom;

    /// <summary>
    /// Reset to false at the start of each qualifying Do, so an answer from an earlier combat does
    /// not carry over.
    /// </summary>
    private bool IsAccepted;


    public CallOffTheAttack(Game game)
    {
        Game = game;
        NegotiationDom = Game.Domains.Get<NegotiationDom>();
    }

    public bool Do(Logic.CombatPlanForSide defenderPlan)
    {
        if (defenderPlan.CombatContext.DoesVictorTakeSystem && Game.TutorialStateManager.IsUnlocked(TutorialLock.CombatRetreatRequest))
        {
            Log.Debug("Checking for defender = " + defenderPlan.Fleet.FleetLeader);
            IsAccepted = false;
            if (defenderPlan.Fleet.FleetLeader.IsPlayerCharacter())
            {
                // The final argument is true for the player defender and false for the AI
                // defender.
                NegotiationDom.MakeRequestOrDemand(defenderPlan.Fleet.FleetLeader, defenderPlan.OpponentFleet.FleetLeader, CallOffTheAttackNegotiable.Get(Game, defenderPlan), true);
            }
            else
            {
                // The attacker's estimated win probability, from opponent strength versus own
                // strength, is remapped by LinearMapClamp over those breakpoints. The AI asks only
                // when the result exceeds a fresh random float.
                if (CombatResolution.CombatPrediction.EstimateProbWinCombat(defenderPlan.OpponentFleet.ProjectedStrength, defenderPlan.Fleet.ProjectedStrength).LinearMapClamp(.35f, .45f, .65f, .9f, 0, .25f, .5f, 1) > Game.Random.NextFloat())
                {
                    NegotiationDom.MakeRequestOrDemand(defenderPlan.Fleet.FleetLeader, defenderPlan.OpponentFleet.FleetLeader, CallOffTheAttackNegotiable.Get(Game, defenderPlan), false);
                }
            }

            return IsAccepted;
        }
        // When the system is not at stake or the tutorial lock is closed, no request is made and
        // the attack goes ahead.
        return false;
    }

    public void RequestAccepted()
    {
        IsAccepted = true;
    }

    public void RequestRefused()
    {
        IsAccepted = false;
    }
}
}
