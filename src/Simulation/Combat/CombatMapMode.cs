/*
 * Colors each star system on the map by how likely the focused faction is to win a battle there,
 * and builds a matching "Chance of Victory" tooltip. GetColors and GetTooltip resolve the focus to
 * a faction the same way. They look the system up through PoliticsDom.GetNearestStarSystemIfEmpty,
 * then dispatch to a master, independent or vassal helper. Each helper either takes the lowest
 * predicted win chance (PWC) against visible nearby enemies of a system the focus holds, or reads
 * the attack prediction against the system's sovereign; otherwise it defers to the base map mode.
 * The resulting PWC drives FromPCPWC for the color and Map for the tooltip wording.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat {
[After(typeof(DefaultMapMode))]
internal class CombatMapMode : DefaultMapMode
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CombatMapMode));

    /// <summary>
    /// Five buckets that Map(float) fills in steps of 0.2 of PWC and that Map(LikelyOutcome) turns
    /// into the word shown in the tooltip.
    /// </summary>
    enum LikelyOutcome
    {
        DefiniteLoss, LikelyLoss, TossUp, LikelyWin, DefiniteWin
    }

    /// <summary>
    /// Only used in the attack branches, to find the sovereign house above a system's ruling house.
    /// </summary>
    private readonly CoreDom CoreDom;
    private readonly CombatDom CombatDom;


    /// <summary>
    /// The legend text embeds the same ColorLibrary tags, so the words "Green", "yellow" and "red"
    /// render in the colors they describe.
    /// </summary>
    public CombatMapMode(Game game) : base(game, new SimpleImageRef("bordercross"),
        LazyText.Get(
            "Combat Prediction" + Environment.NewLine + Environment.NewLine +
            "Shows the likelihood of the focused faction winning a battle at each location against the owner of that system (<" + ColorLibrary.Positive + ">Green</color> is good, <" + ColorLibrary.NeutralValue + ">yellow</color> is neutral, " +
            "<" + ColorLibrary.Negative + ">red</color> is bad)." + Environment.NewLine + Environment.NewLine +
            "This analysis does not take into account the commanders that either side could use, and the tactics they may have available in the battle." + Environment.NewLine + Environment.NewLine +
            "In the focused faction's systems, this is the likelihood of victory against the STRONGEST attacker that can assault that system." + Environment.NewLine + Environment.NewLine +
            "If there is no focused faction, combats that your faction can get involved in are shown"
        ), true, true, false)
    {
        CoreDom = Game.Domains.Get<CoreDom>();
        CombatDom = Game.Domains.Get<CombatDom>();
    }

    public override void GetColors(StarSystem starSystem, out RGBColor color, out RGBColor contrastColor, Entity focus)
    {
        var focusFaction = focus as Faction;
        var focusHouse = focus as House;

        // A leading house stands for its faction. A non-leading house, or any entity that is
        // neither house nor faction, leaves focusFaction null, so the player's faction is used.
        if (focusHouse != null && focusHouse.IsLeading())
            focusFaction = focusHouse.GetFaction();
        if (focusFaction == null)
            focusFaction = Game.PlayerCharacter.GetFaction();

        var nearestStar = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
        // With no system to evaluate, the location is drawn fully transparent rather than with
        // base colors.
        if (nearestStar == null)
        {
            color = contrastColor = RGBColors.Transparent;
            return;
        }

        // The helpers also report the worst PWC and opponent for GetTooltip; here only the colors
        // are kept.
        float worstPWC; Faction worstOpponent;
        if (focusFaction.IsMasterFaction())
            GetColorsFocusIsMaster(starSystem, focusFaction, nearestStar, out color, out contrastColor, out worstPWC, out worstOpponent);
        else if (focusFaction.IsIndependentFaction())
            GetColorsFocusIsIndependent(starSystem, focusFaction, nearestStar, out color, out contrastColor, out worstPWC, out worstOpponent);
        else
            GetColorsFocusIsVassal(starSystem, focusFaction, nearestStar, out color, out contrastColor, out worstPWC, out worstOpponent);
    }

    /// <summary>
    /// Repeats GetColors' focus resolution and branch choice so the tooltip describes the same
    /// prediction the map color shows.
    /// </summary>
    public override LazyText GetTooltip(StarSystem starSystem, Entity focus)
    {
        var focusFaction = focus as Faction;
        var focusHouse = focus as House;

        if (focusHouse != null && focusHouse.IsLeading())
            focusFaction = focusHouse.GetFaction();
        if (focusFaction == null)
            focusFaction = Game.PlayerCharacter.GetFaction();

        RGBColor color, contrastColor;
        // These defaults make the tooltip null when there is no nearest system, because
        // worstOpponent stays null.
        float worstPWC = 1; Faction worstOpponent = null;
        var nearestStar = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
        if (nearestStar != null)
        {
            if (focusFaction.IsMasterFaction())
                GetColorsFocusIsMaster(starSystem, focusFaction, nearestStar, out color, out contrastColor, out worstPWC, out worstOpponent);
            else if (focusFaction.IsIndependentFaction())
                GetColorsFocusIsIndependent(starSystem, focusFaction, nearestStar, out color, out contrastColor, out worstPWC, out worstOpponent);
            else
                GetColorsFocusIsVassal(starSystem, focusFaction, nearestStar, out color, out contrastColor, out worstPWC, out worstOpponent);
        }

        // Every helper path that falls back to base colors leaves worstOpponent null, so those
        // locations get no tooltip.
        if (worstOpponent == null)
            return null;

        
        // For example, a worstPWC of 0.55 falls in TossUp and is shown as "Even".
        LikelyOutcome outcome = Map(worstPWC);
        LazyText text = LazyText.Get("Chance of Victory: <v>" + Map(outcome) + "</v>");
        text.Append(Environment.NewLine + Environment.NewLine + "If a combat takes place in ", nearestStar, " between ");
        // A vassal inside its own league's territory is named either by its league or by itself.
        // This depends on whether the system is its own, since an opponent there can be a
        // league-mate it is at war with.
        if (focusFaction.IsVassalFaction() && nearestStar.GetLeague() == focusFaction.League)
        {
            if (nearestStar.Faction == focusFaction)
            {
                if (focusFaction.IsPlayerFaction())
                    text.Append("your league");
                else
                    text.Append(focusFaction, "'s league");
                // Any side that is the player's faction is written as "yourself" instead of by
                // name.
                if (worstOpponent.IsPlayerFaction())
                    text.Append(" and yourself");
                else
                    text.Append(" and ", worstOpponent);
            }
            else
            {
                if (focusFaction.IsPlayerFaction())
                    text.Append("yourself");
                else
                    text.Append(focusFaction);
                if (worstOpponent.IsPlayerFaction())
                    text.Append(" and yourself");
                else
                    text.Append(" and ", worstOpponent);
            }
        } else
        {
            if (focusFaction.IsPlayerFaction())
                text.Append("yourself");
            else
                text.Append(focusFaction);
            if (worstOpponent.IsPlayerFaction())
                text.Append(" and yourself");
            else
                text.Append(" and ", worstOpponent);
        }
        return text;
        
    }

    /// <summary>
    /// Rates a master faction at league level through LeagueCombatMap. If the system belongs to the
    /// focus league, it defends against every visible nearby faction outside the league. If the
    /// league is merely nearby, it attacks the system's sovereign. In all other cases the base
    /// colors apply.
    /// </summary>
    private void GetColorsFocusIsMaster(StarSystem starSystem, Faction focusFaction, StarSystem nearestSystem, 
        out RGBColor color, out RGBColor contrastColor, out float worstPWC, out Faction worstOpponent)
    {
        worstPWC = 1;
        worstOpponent = null;

        var nearbyFactions = nearestSystem.Get<StarProximity>();
        if (nearestSystem.Faction.League == focusFaction.League)
        {
            // Find the nearby enemies
            if (nearbyFactions.NearbyFactionList.Any(f => VisibilityDom.IsVisible(f) && (f.League != focusFaction.League)))
            {
                // worstPWC starts at 1 and only a strictly lower prediction replaces it, so
                // enemies all predicted at exactly 1 leave worstOpponent null. The system is then
                // colored full green with no tooltip.
                var combatMap = focusFaction.League.Get<LeagueCombatMap>();
                foreach (var opposingFaction in nearbyFactions.NearbyFactionList.Where(f => VisibilityDom.IsVisible(f) && (f.League != focusFaction.League)))
                {
                    // Consolidate to master factions
                    Faction masterFaction;
                    // Vassal enemies are rated as their master faction, so several vassals of one
                    // master all produce that master's defense prediction.
                    if (opposingFaction.IsVassalFaction())
                        masterFaction = opposingFaction.GetMasterFaction();
                    else
                        masterFaction = opposingFaction;

                    var prediction = combatMap.GetDefense(masterFaction, nearestSystem);  
                    
                    if (prediction.PWC < worstPWC)
                    {
                        worstPWC = prediction.PWC;
                        worstOpponent = masterFaction;
                    }
                }

                // Color and contrast color are always the same here; only base.GetColors can make
                // them differ.
                color = contrastColor = FromPCPWC(worstPWC);
            }
            else
            {
                base.GetColors(starSystem, out color, out contrastColor, focusFaction);
            }
        }
        else if (nearbyFactions.NearbyLeagueList.Contains(focusFaction.League))
        {
            // A system with no sovereign above its ruling house has no opponent to attack, so it
            // falls back to base colors.
            var opponentHouse = CoreDom.Traversal.GetSovereignOf(nearestSystem.RulingHouse);
            if (opponentHouse == null)
            {
                base.GetColors(starSystem, out color, out contrastColor, focusFaction);
                return;
            }

            LeagueCombatMap combatMap = focusFaction.League.Get<LeagueCombatMap>();
            // The assignment inside the call records worstPWC for the tooltip while producing the
            // color from the same value.
            color = contrastColor = FromPCPWC(worstPWC = combatMap.GetAttack(nearestSystem).PWC);
            worstOpponent = opponentHouse.GetFaction();
        }
        else
        {
            base.GetColors(starSystem, out color, out contrastColor, focusFaction);
        }
    }

    /// <summary>
    /// Same structure as the master case, but at the level of the single faction through
    /// FactionCombatMap. Any visible faction other than the focus counts as an enemy. The attack
    /// branch requires the focus faction itself to be in the system's nearby-faction list.
    /// </summary>
    private void GetColorsFocusIsIndependent(StarSystem starSystem, Faction focusFaction, StarSystem nearestSystem,
        out RGBColor color, out RGBColor contrastColor, out float worstPWC, out Faction worstOpponent)
    {
        worstPWC = 1;
        worstOpponent = null;

        var nearbyFactions = nearestSystem.Get<StarProximity>();
        // Defense is evaluated only for systems owned by the focus faction itself.
        if (nearestSystem.Faction == focusFaction)
        {
            // Find the nearby enemies
            if (nearbyFactions.NearbyFactionList.Any(f => VisibilityDom.IsVisible(f) && f != focusFaction))
            {
                var combatMap = focusFaction.Get<FactionCombatMap>();
                foreach (var opposingFaction in nearbyFactions.NearbyFactionList.Where(f => VisibilityDom.IsVisible(f) && f != focusFaction))
                {
                    // Consolidate to master factions
                    Faction masterFaction;
                    if (opposingFaction.IsVassalFaction())
                        masterFaction = opposingFaction.GetMasterFaction();
                    else
                        masterFaction = opposingFaction;
 
                    var prediction = combatMap.GetDefense(masterFaction, nearestSystem);

                    if (prediction.PWC < worstPWC)
                    {
                        worstPWC = prediction.PWC;
                        worstOpponent = masterFaction;
                    }
                }

                color = contrastColor = FromPCPWC(worstPWC);
            }
            else
            {
                base.GetColors(starSystem, out color, out contrastColor, focusFaction);
            }
        }
        else if (nearbyFactions.NearbyFactionList.Contains(focusFaction))
        {
            var opponentHouse = CoreDom.Traversal.GetSovereignOf(nearestSystem.RulingHouse);
            if (opponentHouse == null)
            {
                base.GetColors(starSystem, out color, out contrastColor, focusFaction);
                return;
            }

            var combatMap = focusFaction.Get<FactionCombatMap>();
            color = contrastColor = FromPCPWC(worstPWC = combatMap.GetAttack(nearestSystem).PWC);
            worstOpponent = opponentHouse.GetFaction();
        }
        else
        {
            base.GetColors(starSystem, out color, out contrastColor, focusFaction);
        }
    }

    /// <summary>
    /// A vassal treats as enemies the factions outside its league and any league-mates that
    /// FactionWars considers it at war with. Its defense and attack predictions come from its own
    /// FactionCombatMap.
    /// </summary>
    private void GetColorsFocusIsVassal(StarSystem starSystem, Faction focusFaction, StarSystem nearestSystem, 
        out RGBColor color, out RGBColor contrastColor, out float worstPWC, out Faction worstOpponent)
    {
        worstPWC = 1;
        worstOpponent = null;

        var warComp = focusFaction.Get<Politics.Wars.Components.FactionWars>();
        var nearbyFactions = nearestSystem.Get<StarProximity>();
        if (nearestSystem.Faction == focusFaction)
        {
            // Find the nearby enemies
            if (nearbyFactions.NearbyFactionList.Any(f => VisibilityDom.IsVisible(f) && f != focusFaction && (f.League != focusFaction.League || warComp.IsConsideredAtWarWith(f))))
            {
                var combatMap = focusFaction.Get<FactionCombatMap>();
                foreach (var opposingFaction in nearbyFactions.NearbyFactionList.Where(f => VisibilityDom.IsVisible(f) && f != focusFaction
                    && (f.League != focusFaction.League || warComp.IsConsideredAtWarWith(f))))
                {
                    // Consolidate to master factions
                    Faction masterFaction;
                    // Only foreign vassals are consolidated. A league-mate at war is rated as
                    // itself, since rating it as the shared master would pit the vassal against
                    // its own overlord.
                    if (opposingFaction.IsVassalFaction() && opposingFaction.League != focusFaction.League)
                        masterFaction = opposingFaction.GetMasterFaction();
                    else
                        masterFaction = opposingFaction;

                    var prediction = combatMap.GetDefense(masterFaction, nearestSystem);

                    if (prediction.PWC < worstPWC)
                    {
                        worstPWC = prediction.PWC;
                        worstOpponent = masterFaction;
                    }
                }

                color = contrastColor = FromPCPWC(worstPWC);
            }
            else
            {
                base.GetColors(starSystem, out color, out contrastColor, focusFaction);
            }
        }
        else if (nearbyFactions.NearbyFactionList.Contains(focusFaction))
        {
            // A nearby system held by a league-mate at peace is not a target, so it keeps the base
            // colors.
            if (nearestSystem.Faction.League != focusFaction.League || warComp.IsConsideredAtWarWith(nearestSystem.Faction))
            {
                var opponentHouse = CoreDom.Traversal.GetSovereignOf(nearestSystem.RulingHouse);
                if (opponentHouse == null)
                {
                    base.GetColors(starSystem, out color, out contrastColor, focusFaction);
                    return;
                }
                var combatMap = focusFaction.Get<FactionCombatMap>();
                color = contrastColor = FromPCPWC(worstPWC = combatMap.GetAttack(nearestSystem).PWC);
                worstOpponent = opponentHouse.GetFaction();
            }
            else
            {
                base.GetColors(starSystem, out color, out contrastColor, focusFaction);
            }
        } else
        {
            base.GetColors(starSystem, out color, out contrastColor, focusFaction);
        }
    }

    /// <summary>
    /// Ramps from red through yellow to green at 0.3 alpha. For example, PWC 0.25 gives (1, 0.5,
    /// 0), 0.5 gives yellow (1, 1, 0), and 0.75 gives (0.5, 1, 0).
    /// </summary>
    private RGBColor FromPCPWC(float pwc)
    {
        if (pwc < .5f)
            return new RGBColor(1, pwc*2, 0, .3f);
        else
            return new RGBColor((1f-pwc)*2f, 1f, 0, .3f);
    }

    /// <summary>
    /// Each lower bound is inclusive, so a PWC of exactly 0.2 is LikelyLoss and 0.8 is DefiniteWin.
    /// </summary>
    private LikelyOutcome Map(float pwc)
    {
        if (pwc < .2f)
            return LikelyOutcome.DefiniteLoss;
        if (pwc < .4f)
            return LikelyOutcome.LikelyLoss;
        if (pwc < .6f)
            return LikelyOutcome.TossUp;
        if (pwc < .8f)
            return LikelyOutcome.LikelyWin;
        return LikelyOutcome.DefiniteWin;
    }

    private string Map(LikelyOutcome outcome)
    {
        switch (outcome)
        {
            case LikelyOutcome.DefiniteLoss: return "Terrible";
            case LikelyOutcome.LikelyLoss: return "Bad";
            case LikelyOutcome.TossUp: return "Even";
            case LikelyOutcome.LikelyWin: return "Good";
            case LikelyOutcome.DefiniteWin: return "Great";
            // Values outside the five outcomes yield null text.
            default: return null;
        }
    }
}
}
