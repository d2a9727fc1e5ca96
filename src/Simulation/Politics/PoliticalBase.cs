/*
 * Computes a character's political base: a weighted median of the approval that related house
 * heads feel toward a target character, plus the general opinion when the character is judging
 * themself. There are two parallel paths. The masked path reads houses, factions, leagues and
 * systems through CoreDom.MaskedTraversal and uses the IsNearbyToMasked checks. The unmasked path
 * reads the same data straight from the entity properties. Both paths get each relationship's
 * weight from a house-type dispatcher (GetWeightMasked or GetWeight). That dispatcher picks a
 * ruler, leader or archon rule, which scales the weight by proximity and by how many star systems
 * the target's faction and league hold.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics
{
    class PoliticalBase
    {

        /// <summary>
        /// The game and the three domains are captured once in the constructor and reused by every
        /// query on this instance.
        /// </summary>
        private readonly Game Game;

        private readonly RelationshipsDom RelationshipDom;
        private readonly OpinionDom OpinionDom;
        private readonly CoreDom CoreDom;

        public PoliticalBase( Game game )
        {
            Game = game;

            CoreDom = Game.Domains.Get<CoreDom>();
            RelationshipDom = Game.Domains.Get<RelationshipsDom>();
            OpinionDom = Game.Domains.Get<OpinionDom>();
        }

        /// <summary>
        /// Passes the character as its own target, so the general-opinion term is included and the
        /// character's own relationship entry toward themself is skipped.
        /// </summary>
        public float GetMedianApprovalMasked( Character character, Character observer = null )
        {
            return GetMedianApprovalFromBaseOfMasked(character, character, observer);
        }

        /// <summary>
        /// Unmasked counterpart of GetMedianApprovalMasked with the same self-targeting, so the
        /// general-opinion term is always added for rulers.
        /// </summary>
        public float GetMedianApproval( Character character, Character observer = null )
        {
            return GetMedianApprovalFromBaseOf(character, character, observer );
        }

        /// <summary>
        /// Shared logger, written to only when the masked query is called with log set to true.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger( typeof(PoliticalBase) );
        /// <summary>
        /// Gathers approval toward targetCharacter from the heads of houses that character relates
        /// to, weighted by house relations, and returns their weighted median. It returns 0 when
        /// character heads no house or when no relation has a nonzero weight. If an observer is
        /// given, only relations the observer is aware of count.
        /// </summary>
        public float GetMedianApprovalFromBaseOfMasked( Character character, Character targetCharacter, Character observer = null, bool log = false)
        {
            if (log) Log.Info("Political Base (Masked) of " + character + ", and with individual weighting and approval towards " + targetCharacter + (
                observer != null ?
                    " (filtered by awareness of " + observer + ")"
                : ""));

            // values and weight are parallel lists: entry i of each belongs to the same
            // contributor, so every Add to one must be matched by an Add to the other. Both lists
            // are disposed when the using block ends, so WeightedMedian must finish with them
            // inside it.
            using (var values = PooledList<float>.Get(314))
            using (var weight = PooledList<float>.Get(314))
            {
                House house = CoreDom.MaskedTraversal.GetHouse(character);
                // Only a house's legal head or acting head speaks for the house. Any other
                // character skips straight to the empty-result case.
                if (CoreDom.MaskedTraversal.GetLegalHead(house) == character || CoreDom.MaskedTraversal.GetActingHead(house) == character)
                {
                    HouseType houseType = CoreDom.MaskedTraversal.GetHouseType(house);
                    // Noble houses have no weighting rule in GetWeightMasked, so they are skipped
                    // here as well.
                    if (houseType != HouseType.Noble)
                    {
                        IList<CharacterRelationship> relationshipList = character.RelationshipList;
                        for (int i = 0; i < relationshipList.Count; i++)
                        {
                            Character targetOfChar = relationshipList[i].TargetCharacter;
                            // The target is never counted as part of their own base. The observer
                            // filter hides contributors the observer does not know about.
                            if (targetOfChar != targetCharacter && (observer == null || observer.IsAwareOf(targetOfChar)))
                            {
                                House houseRelationTo = CoreDom.MaskedTraversal.GetHouse(targetOfChar);
                                // Only relations to the legal head of another house count, so each
                                // related house contributes through a single person.
                                if (CoreDom.MaskedTraversal.GetLegalHead(houseRelationTo) == targetOfChar)
                                {
                                    // Relation to another house
                                    int w = GetWeightMasked(house, houseType, houseRelationTo);
                                    // Zero-weight relations are left out entirely. Otherwise a
                                    // house with no pull would still add a value and keep the
                                    // lists from being empty.
                                    if (w != 0)
                                    {
                                        values.Add(RelationshipDom.GetApprovalTowards(targetOfChar, targetCharacter));
                                        weight.Add(w);
                                        if (log) Log.Info("  - " + targetOfChar + " (w: " + w + ", a: " + values[values.Count - 1].ToString("n2") + ")");
                                    }
                                }
                            }
                        }
                        // General opinion
                        if (character == targetCharacter)
                        {
                            values.Add(OpinionDom.GetGeneralOpinion(targetCharacter));
                            weight.Add(2);
                            if (log) Log.Info("  - General Opinion (w: 2, a: " + values[values.Count - 1].ToString("n2") + ")");
                        }
                    }
                }
                // With no entries the base is defined as 0 rather than calling WeightedMedian on
                // empty lists.
                if (values.Count == 0)
                    return 0;
                return ExtraMath.WeightedMedian(values, weight);
            }
        }

        /// <summary>
        /// Unmasked version. It differs from the masked one in several ways: it requires
        /// character.IsRuler() instead of headship, it takes the weights from GetWeight, and it
        /// also drops excludeChar and any relation that fails IsLegal(). When logText is given,
        /// each contributor and the final median are appended to it.
        /// </summary>
        public float GetMedianApprovalFromBaseOf( Character character, Character targetCharacter, Character observer = null, Character excludeChar = null, LazyText logText = null )
        {
            if( logText != null )
                logText.Append( "Political Base of " + character + ", " + ( excludeChar != null ? "excluding " + excludeChar + ", " : "" ) + "and with individual weighting and approval towards " + targetCharacter + ( observer != null ?	" (filtered by awareness of " + observer + ")" : "" ) );
            
            using( var values = PooledList<float>.Get( 314 ) )
            using( var weight = PooledList<float>.Get( 314 ) )
            {
                // Non-rulers have no base, so both lists stay empty and the method returns 0.
                if ( character.IsRuler() )
                { 
                    IList<CharacterRelationship> relationshipList = character.RelationshipList;
                    for( int i = 0; i < relationshipList.Count; i++ )
                    {
                        Character targetOfChar = relationshipList[i].TargetCharacter;
                        // The filters run in order: skip the target itself, skip the excluded
                        // character, keep only legal characters, then apply the observer's
                        // awareness.
                        if( targetOfChar != targetCharacter && targetOfChar != excludeChar && targetOfChar.IsLegal() && ( observer == null || observer.IsAwareOf( targetOfChar ) ) )
                        {
                            // The weight depends only on the two houses, not on the individual
                            // characters.
                            int w = GetWeight( character.House, targetOfChar.House );
                            if ( w != 0 )
                            { 
                                values.Add( RelationshipDom.GetApprovalTowards( targetOfChar, targetCharacter ) );
                                weight.Add( w );
                                if( logText != null )
                                    logText.Append( Environment.NewLine + "  - " + targetOfChar + " (w: " + w + ", a: " + values[ values.Count -1 ].ToString( "n2" ) + ")" );
                            }
                        }
                    }
                    if ( character == targetCharacter )
                    {
                        // General opinion
                        values.Add( OpinionDom.GetGeneralOpinion( targetCharacter ) );
                        weight.Add( 2 );
                        if( logText != null )
                            logText.Append( Environment.NewLine + "  - General Opinion (w: 2, a: " + values[ values.Count -1 ].ToString( "n2" ) + ")" );
                    }
                }
                // The same empty-means-zero rule as in the masked version, applied before the
                // result is logged.
                var Result = values.Count == 0 ? 0 : ExtraMath.WeightedMedian(values, weight);
                if( logText != null )
                    logText.Append( Environment.NewLine + "Weighted Median: " + Result.ToString() );
                return Result;
            }
        }

        /// <summary>
        /// Weight of approval from a house towards a target character. Masked version that pays attention to player's awareness of the target house
        /// </summary>
        public int GetWeightMasked( House house, HouseType houseType, House targetHouse )
        {
            // Only Ruling, Leading and Archon houses have weighting rules. Every other house type,
            // Noble included, yields 0 and so contributes nothing.
            if (houseType == HouseType.Ruling)
                return GetWeightToRulerMasked(house, targetHouse);
            else if (houseType == HouseType.Leading)
                return GetWeightToLeaderMasked(house, targetHouse);
            else if (houseType == HouseType.Archon)
                return GetWeightToArchonMasked(house, targetHouse);
            else
                return 0;
        }

        /// <summary>
        /// Weight of approval from a house towards a target character
        /// </summary>
        public int GetWeight(House house, House targetHouse)
        {
            // The checks are nested: a house must be ruling before leading is tested, and leading
            // before archon is tested. So an archon house gets the archon rule, a leading one the
            // leader rule, a plain ruling one the ruler rule, and a non-ruling house gets 0.
            if( house.IsRuling() )
            {
                if( house.IsLeading() )
                {
                    if( house.IsArchon() )
                        return GetWeightToArchon( house, targetHouse );
                    else
                        return GetWeightToLeader( house, targetHouse );
                }
                else
                    return GetWeightToRuler( house, targetHouse );
            }
            else
                return 0;
        }

        /// <summary>
        /// Weight from a plain ruling house toward the target house's head, using masked lookups.
        /// The weight grows with closeness and with the size of the target's faction or league.
        /// </summary>
        int GetWeightToRulerMasked(House rulingHouse, House targetHouse)
        {
            StarSystem systemOfRulingHouse = CoreDom.MaskedTraversal.GetHomeSystem(rulingHouse);
            StarProximity proximityOfRulingHouse = systemOfRulingHouse.Get<StarProximity>();
            HouseType houseType = CoreDom.MaskedTraversal.GetHouseType(targetHouse);

            // A fellow ruling house weighs 2 if its home system is near, else 1 if both home
            // systems belong to the same faction, else 0.
            if (houseType == HouseType.Ruling)
            {
                StarSystem systemOfTargetHouse = CoreDom.MaskedTraversal.GetHomeSystem(targetHouse);
                if (proximityOfRulingHouse.IsNearbyToMasked(systemOfTargetHouse))
                    return 2;
                else
                {
                    Faction rulingFaction = CoreDom.MaskedTraversal.GetFaction(systemOfRulingHouse);
                    Faction targetFaction = CoreDom.MaskedTraversal.GetFaction(systemOfTargetHouse);
                    if (rulingFaction == targetFaction)
                        return 1;
                }
            }
            else if (houseType == HouseType.Leading)
            {
                // For a leading target, the weight is the size of its faction. For example, a
                // 6-system faction weighs 6 when shared and 6 / 2 = 3 when it is only nearby.
                Faction rulingFaction = CoreDom.MaskedTraversal.GetFaction(systemOfRulingHouse);
                Faction targetFaction = CoreDom.MaskedTraversal.GetFaction(targetHouse);
                if (rulingFaction == targetFaction)
                    return CoreDom.MaskedTraversal.GetSystems(targetFaction).Count;
                else if (proximityOfRulingHouse.IsNearbyToMasked(targetFaction))
                    return CoreDom.MaskedTraversal.GetSystems(targetFaction).Count / 2;
            }
            else if (houseType == HouseType.Archon)
            {
                Faction factionOfRulingHouse = CoreDom.MaskedTraversal.GetFaction(systemOfRulingHouse);
                Faction targetFaction = CoreDom.MaskedTraversal.GetFaction(targetHouse);
                League targetLeague = CoreDom.MaskedTraversal.GetLeague(targetFaction);
                // For an archon target in the ruler's own faction, the other league factions'
                // systems are halved and the target faction's systems are added in full. For
                // example, 6 own systems plus other factions of 3 and 5 gives 8 / 2 + 6 = 10.
                if (factionOfRulingHouse == targetFaction)
                {
                    int weight = 0;
                    IList<Faction> targetLeagueFactions = CoreDom.MaskedTraversal.GetFactions(targetLeague);
                    for (int i = 0; i < targetLeagueFactions.Count; i++)
                        if (targetLeagueFactions[i] != targetFaction)
                            weight += CoreDom.MaskedTraversal.GetSystems(targetLeagueFactions[i]).Count;

                    // Integer division happens before the target faction's count is added, so an
                    // odd league remainder is dropped.
                    weight = weight / 2;
                    weight += CoreDom.MaskedTraversal.GetSystems(targetFaction).Count;
                    return weight;
                }
                else if (proximityOfRulingHouse.IsNearbyToMasked(targetLeague))
                {
                    int weight = 0;
                    IList<Faction> targetLeagueFactions = CoreDom.MaskedTraversal.GetFactions(targetLeague);
                    for (int i = 0; i < targetLeagueFactions.Count; i++)
                        if (targetLeagueFactions[i] != targetFaction)
                            weight += CoreDom.MaskedTraversal.GetSystems(targetLeagueFactions[i]).Count;

                    weight = weight / 2;
                    weight += CoreDom.MaskedTraversal.GetSystems(targetFaction).Count;
                    // If the league is only nearby, the same total is halved again: 10 / 2 = 5.
                    return weight / 2;
                }
            }
            return 0;
        }

        /// <summary>
        /// Unmasked ruler rule. It reads HomeSystem, GetFaction and League directly, and the
        /// house-type tests are nested in the same order as in GetWeight.
        /// </summary>
        int GetWeightToRuler(House rulingHouse, House targetHouse)
        {
            StarSystem systemOfRulingHouse = rulingHouse.HomeSystem;
            StarProximity proximityOfRulingHouse = systemOfRulingHouse.Get<StarProximity>();
            if (targetHouse.IsRuling())
            {
                if (targetHouse.IsLeading())
                {
                    Faction targetFaction = targetHouse.GetFaction();
                    if (targetHouse.IsArchon())
                    {
                        Faction factionOfRulingHouse = rulingHouse.GetFaction();
                        League targetLeague = targetFaction.League;
                        // By operator precedence only the league sum is halved before the
                        // addition. With 6 own systems and 8 in other league factions, the weight
                        // is 6 + 8 / 2 = 10.
                        if (rulingHouse.GetFaction() == targetFaction)
                            return targetFaction.SystemList.Count + targetLeague.FactionList.Sum(f => f == targetFaction ? 0 : f.SystemList.Count) / 2;
                        else if (proximityOfRulingHouse.IsNearbyTo(targetFaction) || proximityOfRulingHouse.NearbyFactionList.Any(f => f != factionOfRulingHouse && f.League == targetLeague) || proximityOfRulingHouse.IsNearbyTo(targetLeague))
                            return ( targetFaction.SystemList.Count + targetLeague.FactionList.Sum( f => f == targetFaction ? 0 : f.SystemList.Count ) / 2 ) / 2;
                    }
                    else
                    {
                        // A leading target weighs its full faction size when shared with the
                        // ruler, or half of it when only nearby. A lone system gives 1 / 2 = 0.
                        if (rulingHouse.GetFaction() == targetFaction)
                            return targetFaction.SystemList.Count;
                        else if (proximityOfRulingHouse.IsNearbyTo(targetFaction))
                            return targetFaction.SystemList.Count / 2;
                    }
                }
                else
                {
                    // For plain ruling targets, nearness of the home systems is checked before
                    // shared faction, so a near house in the same faction still weighs 2.
                    if (proximityOfRulingHouse.IsNearbyTo(targetHouse.HomeSystem))
                        return 2;
                    else if (rulingHouse.GetFaction() == targetHouse.GetFaction())
                        return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Masked rule for a leading house. The house's own system, faction and league proximity
        /// are compared with the target's home system, faction and league. Targets farther away get
        /// smaller shares.
        /// </summary>
        int GetWeightToLeaderMasked(House leadingHouse, House targetHouse)
        {
            StarSystem systemOfLeadingHouse = CoreDom.MaskedTraversal.GetHomeSystem(leadingHouse);
            Faction factionOfLeadingHouse = CoreDom.MaskedTraversal.GetFaction(systemOfLeadingHouse);
            League leagueOfLeadingHouse = CoreDom.MaskedTraversal.GetLeague(factionOfLeadingHouse);
            StarProximity proximityOfLeadingHouse = systemOfLeadingHouse.Get<StarProximity>();
            FactionProximity proximityOfLeadingHouseFaction = factionOfLeadingHouse.Get<FactionProximity>();
            StarSystem systemOfTargetHouse = CoreDom.MaskedTraversal.GetHomeSystem(targetHouse);
            Faction targetFaction = CoreDom.MaskedTraversal.GetFaction(systemOfTargetHouse);
            League targetLeague = CoreDom.MaskedTraversal.GetLeague(targetFaction);
            HouseType houseTypeOfTargetHouse = CoreDom.MaskedTraversal.GetHouseType(targetHouse);

            if (houseTypeOfTargetHouse == HouseType.Ruling)
            {
                // A ruling target in the same faction, or near the leader's home system, weighs 2.
                // One that is only near the leader's faction weighs 1.
                if (factionOfLeadingHouse == targetFaction)
                    return 2;
                else if (proximityOfLeadingHouse.IsNearbyToMasked(systemOfTargetHouse))
                    return 2;
                else if (proximityOfLeadingHouseFaction.IsNearbyToMasked(systemOfTargetHouse))
                    return 1;
            }
            else if (houseTypeOfTargetHouse == HouseType.Leading)
            {
                // Multiplying before dividing keeps the fractions in integer math. For a 5-system
                // faction: 5 * 4 / 3 = 6 when near home, 5 * 2 / 3 = 3 when near the faction, and
                // 5 / 3 = 1 when only in the same league.
                if (proximityOfLeadingHouse.IsNearbyToMasked(targetFaction))
                    return CoreDom.MaskedTraversal.GetSystems(targetFaction).Count * 4 / 3;
                else if (proximityOfLeadingHouseFaction.IsNearbyToMasked(targetFaction))
                    return CoreDom.MaskedTraversal.GetSystems(targetFaction).Count * 2 / 3;
                else if (targetLeague != null && leagueOfLeadingHouse == targetLeague)
                    return CoreDom.MaskedTraversal.GetSystems(targetFaction).Count / 3;
            }
            else if (houseTypeOfTargetHouse == HouseType.Archon)
            {
                // In a shared league, the leader's own faction and the target faction are both
                // left out of the halved sum. For example, 4 target systems and 6 others give (8 +
                // 3) * 2 / 3 = 7.
                if (leagueOfLeadingHouse == targetLeague)
                {
                    int weight = 0;
                    IList<Faction> targetLeagueFactions = CoreDom.MaskedTraversal.GetFactions(targetLeague);
                    for (int i = 0; i < targetLeagueFactions.Count; i++)
                    {
                        Faction f = targetLeagueFactions[i];
                        if (f != targetFaction && f != factionOfLeadingHouse)
                            weight += f.SystemList.Count;
                    }
                    return (CoreDom.MaskedTraversal.GetSystems(targetFaction).Count * 2 + weight / 2) * 2 / 3;
                }
                else if (proximityOfLeadingHouseFaction.IsNearbyToMasked(targetLeague))
                {
                    int weight = 0;
                    IList<Faction> targetLeagueFactions = CoreDom.MaskedTraversal.GetFactions(targetLeague);
                    for (int i = 0; i < targetLeagueFactions.Count; i++)
                        if (targetLeagueFactions[i] != targetFaction)
                            weight += CoreDom.MaskedTraversal.GetSystems(targetLeagueFactions[i]).Count;
                    // When the league is only near the faction, the leader's own faction is not
                    // excluded from the sum, and the total is divided by 3 instead of multiplied
                    // by 2 / 3.
                    return (CoreDom.MaskedTraversal.GetSystems(targetFaction).Count * 2 + weight / 2) / 3;
                }
            }
            return 0;
        }

        /// <summary>
        /// Unmasked leader rule. It mirrors the masked one, but it walks targetFaction.League and
        /// SystemList directly.
        /// </summary>
        int GetWeightToLeader(House leadingHouse, House targetHouse)
        {
            Faction factionOfLeadingHouse = leadingHouse.GetFaction();
            StarProximity proximityOfLeadingHouse = leadingHouse.HomeSystem.Get<StarProximity>();
            FactionProximity proximityOfLeadingHouseFaction = factionOfLeadingHouse.Get<FactionProximity>();
            if( targetHouse.IsRuling() )
            {
                if (targetHouse.IsLeading())
                {
                    Faction targetFaction = targetHouse.GetFaction();
                    if (targetHouse.IsArchon())
                    {
                        League targetLeague = targetFaction.League;
                        // When the two factions share a league, systems of the target faction and
                        // of the leader's own faction are excluded from the halved league sum.
                        if (factionOfLeadingHouse.League == targetFaction.League)
                        {
                            int weight = 0;
                            IList<Faction> targetLeagueFactions = targetLeague.FactionList;
                            for (int i = 0; i < targetLeagueFactions.Count; i++)
                            {
                                Faction f = targetLeagueFactions[i];
                                if (f != targetFaction && f != factionOfLeadingHouse)
                                    weight += f.SystemList.Count;
                            }
                            // For example, a 4-system archon faction plus 6 systems elsewhere in
                            // the league gives (4 * 2 + 6 / 2) * 2 / 3 = 22 / 3 = 7.
                            return (targetFaction.SystemList.Count * 2 + weight / 2) * 2 / 3;
                        }
                        else if (proximityOfLeadingHouseFaction.IsNearbyTo(targetLeague))
                        {
                            int weight = 0;
                            IList<Faction> targetLeagueFactions = targetLeague.FactionList;
                            for (int i = 0; i < targetLeagueFactions.Count; i++)
                                if (targetLeagueFactions[i] != targetFaction)
                                    weight += targetLeagueFactions[i].SystemList.Count;
                            return (targetFaction.SystemList.Count * 2 + weight / 2) / 3;
                        }
                    }
                    else
                    {
                        // Leading targets are tested from closest to farthest, and the first match
                        // wins: near the home system (4/3), near the faction (2/3), then the same
                        // non-null league (1/3).
                        if (proximityOfLeadingHouse.IsNearbyTo(targetFaction))
                            return targetFaction.SystemList.Count * 4 / 3;
                        else if (proximityOfLeadingHouseFaction.IsNearbyTo(targetFaction))
                            return targetFaction.SystemList.Count * 2 / 3;
                        else if (factionOfLeadingHouse.League != null && factionOfLeadingHouse.League == targetFaction.League)
                            return targetFaction.SystemList.Count / 3;
                    }
                }
                else
                {
                    // For ruling targets, a shared faction or a nearby home system both give 2.
                    // Nearness to the faction alone gives 1.
                    if( factionOfLeadingHouse == targetHouse.GetFaction() )
                        return 2;
                    else if ( proximityOfLeadingHouse.IsNearbyTo( targetHouse.HomeSystem ) )
                        return 2;
                    else if( proximityOfLeadingHouseFaction.IsNearbyTo( targetHouse.HomeSystem ) )
                        return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Masked rule for an archon house. It also uses the proximity of the archon's league,
        /// which gives the widest reach of the three rules.
        /// </summary>
        int GetWeightToArchonMasked(House archonHouse, House targetHouse)
        {
            StarSystem systemOfArchonHouse = CoreDom.MaskedTraversal.GetHomeSystem(archonHouse);
            Faction factionOfArchonHouse = CoreDom.MaskedTraversal.GetFaction(systemOfArchonHouse);
            League leagueOfArchonHouse = CoreDom.MaskedTraversal.GetLeague(factionOfArchonHouse);
            StarProximity proximityOfArchonHouse = systemOfArchonHouse.Get<StarProximity>();
            FactionProximity proximityOfArchonHouseFaction = factionOfArchonHouse.Get<FactionProximity>();
            LeagueProximity proximityOfArchonHouseLeague = leagueOfArchonHouse.Get<LeagueProximity>();
            StarSystem systemOfTargetHouse = CoreDom.MaskedTraversal.GetHomeSystem(targetHouse);
            Faction factionOfTargetHouse = CoreDom.MaskedTraversal.GetFaction(systemOfTargetHouse);
            League leagueOfTargetHouse = CoreDom.MaskedTraversal.GetLeague(factionOfTargetHouse);
            HouseType houseTypeOfTargetHouse = CoreDom.MaskedTraversal.GetHouseType(targetHouse);

            if (houseTypeOfTargetHouse == HouseType.Ruling)
            {
                if (factionOfArchonHouse == factionOfTargetHouse)
                    return 2;
                else if (proximityOfArchonHouse.IsNearbyToMasked(systemOfTargetHouse))
                    return 2;
                else if (proximityOfArchonHouseFaction.IsNearbyToMasked(systemOfTargetHouse))
                    return 1;
            }
            else if (houseTypeOfTargetHouse == HouseType.Leading)
            {
                // The order matters: home-system nearness gives 4/3, then a shared league gives
                // the full count, then faction nearness 2/3, then league nearness 1/3. A 6-system
                // faction thus weighs 8, 6, 4 or 2.
                if (proximityOfArchonHouse.IsNearbyTo(factionOfTargetHouse))
                    return CoreDom.MaskedTraversal.GetSystems(factionOfTargetHouse).Count * 4 / 3;
                else if (leagueOfArchonHouse == leagueOfTargetHouse)
                    return CoreDom.MaskedTraversal.GetSystems(factionOfTargetHouse).Count;
                else if (proximityOfArchonHouseFaction.IsNearbyToMasked(factionOfTargetHouse))
                    return CoreDom.MaskedTraversal.GetSystems(factionOfTargetHouse).Count * 2 / 3;
                else if (proximityOfArchonHouseLeague.IsNearbyToMasked(factionOfTargetHouse))
                    return CoreDom.MaskedTraversal.GetSystems(factionOfTargetHouse).Count / 3;
            }
            else if (houseTypeOfTargetHouse == HouseType.Archon)
            {
                // Archon targets are weighted only by nearness to their league. The home system is
                // tested first and gets (2 * own + others / 2) * 2 / 3. League-to-league nearness
                // comes next and gets the same sum divided by 3.
                if (proximityOfArchonHouse.IsNearbyToMasked(leagueOfTargetHouse))
                {
                    int weight = 0;
                    IList<Faction> leagueFactions = CoreDom.MaskedTraversal.GetFactions(leagueOfTargetHouse);
                    for (int i = 0; i < leagueFactions.Count; i++)
                        if (leagueFactions[i] != factionOfTargetHouse)
                            weight += CoreDom.MaskedTraversal.GetSystems(leagueFactions[i]).Count;
                    return (CoreDom.MaskedTraversal.GetSystems(factionOfTargetHouse).Count * 2 + weight / 2) * 2 / 3;
                }
                else if (proximityOfArchonHouseLeague.IsNearbyToMasked(leagueOfTargetHouse))
                {
                    int weight = 0;
                    IList<Faction> leagueFactions = CoreDom.MaskedTraversal.GetFactions(leagueOfTargetHouse);
                    for (int i = 0; i < leagueFactions.Count; i++)
                        if (leagueFactions[i] != factionOfTargetHouse)
                            weight += CoreDom.MaskedTraversal.GetSystems(leagueFactions[i]).Count;
                    return (CoreDom.MaskedTraversal.GetSystems(factionOfTargetHouse).Count * 2 + weight / 2) / 3;
                }
            }
            return 0;
        }

        /// <summary>
        /// Unmasked archon rule. It uses the same tiers as the masked version and reads the
        /// faction, league and system lists directly.
        /// </summary>
        int GetWeightToArchon(House archonHouse, House targetHouse)
        {
            Faction factionOfArchonHouse = archonHouse.GetFaction();
            League leagueOfArchonHouse = factionOfArchonHouse.League;
            StarProximity proximityOfArchonHouse = archonHouse.HomeSystem.Get<StarProximity>();
            FactionProximity proximityOfArchonHouseFaction = factionOfArchonHouse.Get<FactionProximity>();
            LeagueProximity proximityOfArchonHouseLeague = leagueOfArchonHouse.Get<LeagueProximity>();
            if( targetHouse.IsRuling() )
            {
                if (targetHouse.IsLeading())
                {
                    Faction targetFaction = targetHouse.GetFaction();
                    League targetLeague = targetFaction.League;
                    if (targetHouse.IsArchon())
                    {
                        // For example, an 5-system archon faction with 4 systems elsewhere in its
                        // league gives (10 + 2) * 2 / 3 = 8 when near home and (10 + 2) / 3 = 4
                        // when only the leagues are near.
                        if (proximityOfArchonHouse.IsNearbyTo(targetLeague))
                        {
                            int weight = 0;
                            IList<Faction> targetLeagueFactions = targetLeague.FactionList;
                            for (int i = 0; i < targetLeagueFactions.Count; i++)
                                if (targetLeagueFactions[i] != targetFaction)
                                    weight += targetLeagueFactions[i].SystemList.Count;
                            return (targetFaction.SystemList.Count * 2 + weight / 2) * 2 / 3;
                        }
                        else if (proximityOfArchonHouseLeague.IsNearbyTo(targetLeague))
                        {
                            int weight = 0;
                            IList<Faction> targetLeagueFactions = targetLeague.FactionList;
                            for (int i = 0; i < targetLeagueFactions.Count; i++)
                                if (targetLeagueFactions[i] != targetFaction)
                                    weight += targetLeagueFactions[i].SystemList.Count;
                            return (targetFaction.SystemList.Count * 2 + weight / 2) / 3;
                        }
                    }
                    else
                    {
                        // The tiers match the masked leading case: 4/3 near home, full count in
                        // the same league, 2/3 near the faction, 1/3 near the league.
                        if (proximityOfArchonHouse.IsNearbyTo(targetFaction))
                            return targetFaction.SystemList.Count * 4 / 3;
                        else if (leagueOfArchonHouse == targetLeague)
                            return targetFaction.SystemList.Count;
                        else if (proximityOfArchonHouseFaction.IsNearbyTo(targetFaction))
                            return targetFaction.SystemList.Count * 2 / 3;
                        else if (proximityOfArchonHouseLeague.IsNearbyTo(targetFaction))
                            return targetFaction.SystemList.Count / 3;
                    }
                }
                else
                {
                    // A ruling target in the archon's faction weighs 2 before proximity is
                    // checked. Otherwise nearness to the home system gives 2, and nearness to the
                    // faction alone gives 1.
                    if (factionOfArchonHouse == targetHouse.GetFaction())
                        return 2;
                    if ( proximityOfArchonHouse.IsNearbyTo( targetHouse.HomeSystem ) )
                        return 2;
                    else if( proximityOfArchonHouseFaction.IsNearbyTo( targetHouse.HomeSystem ) )
                        return 1;
                }
            }
            return 0;
        }
    }
}
