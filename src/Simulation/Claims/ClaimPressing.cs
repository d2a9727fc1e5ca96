/*
 * Decides whether a character may press, demand or champion a claim, and which character would
 * lose if a press succeeds. Direct pressing is settled by the factories in
 * ClaimsDom.ClaimPressingFactoryList. CanPress extends it by recursing to other characters who
 * might press on the actor's behalf: fellow league leaders, the archon, leaders of nearby factions
 * the actor can fight, or the actor's master. Demand checks and the target and claim enumerators
 * are built on CanPress. The bool overloads give a plain answer, while the VisibleValidity
 * overloads also decide whether a failed action is hidden or shown, and write the reason into a
 * LazyText.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using log4net;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Claims;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims {
    /// <summary>
    /// Holds no mutable state beyond domain references, so its methods can be called in any order
    /// and any number of times.
    /// </summary>
    internal class ClaimPressing
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (ClaimPressing));
        /// <summary>
        /// Every trace line needs this flag and log4net debug level both on; with the flag false,
        /// the short-circuit skips the string concatenation entirely.
        /// </summary>
        private static readonly bool IsTraceDebugLogging = false;

        /// <summary>
        /// The domains are looked up once in the constructor, so they must already be registered in
        /// Game.Domains when this class is built.
        /// </summary>
        private readonly Game Game;
        private readonly ClaimsDom ClaimsDom;
        private readonly WarDom WarDom;
        private readonly CoreDom CoreDom;

        public ClaimPressing(Game game)
        {
            Game = game;
            ClaimsDom = Game.Domains.Get<ClaimsDom>();
            WarDom = Game.Domains.Get<WarDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
        }

        /// <summary>
        /// Returns true only when the claim is not its own CurrentExercisedClaim, the actor is the
        /// claimant controller or has not recently championed it, and some factory accepts it. It
        /// stops at the first factory that accepts. Unlike the LazyText overload, it does not check
        /// for arrest.
        /// </summary>
        public bool CanPressDirectly(Claim claim, Character actor)
        {
            if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug("CanPressDirectly(claim = " + claim + ", actor = " + actor + ")");

            bool result = false;
            if (claim != claim.CurrentExercisedClaim)
            {
                // The claimant controller is exempt from the recent-championing bar; anyone else
                // who championed the claim recently is refused.
                if (actor == claim.ClaimantController || !claim.WasRecentlyChampionedBy(actor))
                {
                    for (int i = 0; i < ClaimsDom.ClaimPressingFactoryList.Count; i++)
                    {
                        if (ClaimsDom.ClaimPressingFactoryList[i].CanPressDirectly(actor, claim))
                        {
                            if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug("    - " + ClaimsDom.ClaimPressingFactoryList[i].GetType().Name + ": YES");
                            result = true;
                            break;
                        }
                        else if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug("    - " + ClaimsDom.ClaimPressingFactoryList[i].GetType().Name + ": NO");
                    }
                }
            }

            if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug("    - Outcome: " + result);
            return result;
        }

        /// <summary>
        /// Walks the factories in list order and asks the first one that accepts the press for its
        /// loser, the same factory CanPressDirectly stops at. Reordering the list can change the
        /// loser. Returns null when no factory accepts.
        /// </summary>
        public Character GetPressDirectlyLoser(Claim claim, Character actor)
        {
            foreach (IClaimPressingActionFactory claimPressingActionFactory in ClaimsDom.ClaimPressingFactoryList)
            {
                if (claimPressingActionFactory.CanPressDirectly(actor, claim))
                {
                    return claimPressingActionFactory.GetLoserIfPressedSuccessfully(actor, claim);
                }
            }
            return null;
        }

        /// <summary>
        /// Null inputs and an already exercised claim give InvalidHide. The other failures give
        /// InvalidShow, and the first failing check supplies the reason text. Because the factory
        /// check runs before the championing and arrest checks, "no way to press" wins when several
        /// apply.
        /// </summary>
        public VisibleValidity CanPressDirectly(Claim claim, Character actor, LazyText invalidReason)
        {
            if (claim == null || actor == null) return VisibleValidity.InvalidHide;
            if (claim == claim.CurrentExercisedClaim) return VisibleValidity.InvalidHide;
            if (!ClaimsDom.ClaimPressingFactoryList.Any(f => f.CanPressDirectly(actor, claim)))
            {
                if (invalidReason != null) invalidReason.Append("There is no way in which ", actor, " can press this claim");
                return VisibleValidity.InvalidShow;
            }
            if (actor != claim.ClaimantController && claim.WasRecentlyChampionedBy(actor))
            {
                if (invalidReason != null) invalidReason.Append(actor, " has recently championed this claim");
                return VisibleValidity.InvalidShow;
            }
            // A controller with no CharacterArrest component is treated as free.
            var arrest = claim.ClaimantController.Get<CharacterArrest>();
            if (arrest != null && arrest.IsUnderArrest)
            {
                if (invalidReason != null) invalidReason.Append(claim.ClaimantController, " is under arrest");
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Convenience form that runs the full check and discards the loser.
        /// </summary>
        public bool CanPress(Claim claim, Character actor, Character askingCharacter = null, bool canEscalate = true, bool includingThroughWar = true)
        {
            Character loser;
            return CanPress(claim, actor, askingCharacter, canEscalate, includingThroughWar, out loser);
        }

        /// <summary>
        /// Fails on a null actor, an already exercised claim, recent championing by anyone but the
        /// controller, or an arrested controller. It then tries a direct press, then the indirect
        /// routes. The loser output comes from whichever route succeeds first; it is null on
        /// failure, though a failed nested call may already have written to it. askingCharacter is
        /// the character who delegated to this actor, and it is skipped as a candidate so the
        /// request does not bounce straight back.
        /// </summary>
        public bool CanPress(Claim claim, Character actor, Character askingCharacter, bool canEscalate, bool includingThroughWar, out Character loser)
        {
            if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug("CanPress(claim = " + claim + ", actor = " + actor + ", askingCharacter = " + askingCharacter + ")");

            loser = null;
            if (actor == null) return false;
            if (claim == claim.CurrentExercisedClaim) return false;
            if (actor != claim.ClaimantController && claim.WasRecentlyChampionedBy(actor)) return false;
            var arrest = claim.ClaimantController.Get<CharacterArrest>();
            if (arrest != null && arrest.IsUnderArrest) return false;

            if (CanPressDirectly(claim, actor))
            {
                loser = GetPressDirectlyLoser(claim, actor);
                return true;
            }

            var exercise = claim.CurrentExerciser;
            // A current exerciser cannot press against itself, and an acting member of its house
            // cannot press while the exercise is legal. This check sits after the direct check, so
            // a direct press is still allowed to succeed for them.
            if (exercise != null && (actor == exercise || (actor.IsActing() && actor.House == exercise.House && exercise.IsLegal()))) return false;

            if (actor.IsLeader())
            {
                var actorFaction = actor.GetFaction();
                // A master-faction leader asks the leader of every other faction in its league.
                // Those nested calls have escalation and war routes turned off.
                if (actorFaction.IsMasterFaction())
                {
                    foreach (var faction in actorFaction.League.FactionList.Where(f => f != actorFaction))
                    {
                        var leader = faction.GetCurrentLeader();
                        if (askingCharacter != leader && CanPress(claim, leader, actor, false, false, out loser)) return true;
                    }
                }
                else if (canEscalate && actorFaction.IsVassalFaction())
                {
                    // A vassal leader escalates to its archon only when canEscalate is set.
                    // includingThroughWar is passed on, so the archon may still try its own war
                    // routes. For example, vassal leader V asks archon A; A's league loop then
                    // reaches V's faction, but V is the askingCharacter and is skipped.
                    Character archon = actorFaction.GetCurrentArchon();
                    if (askingCharacter != archon && CanPress(claim, archon, actor, false, includingThroughWar, out loser)) return true;
                }
                if (includingThroughWar)
                {
                    // A nearby faction counts when the actor could declare war on it or is already
                    // explicitly at war with it. Its leader is then asked with no further
                    // escalation.
                    foreach (Faction faction in actorFaction.Get<FactionPoliticalProximity>().NearbyFactions)
                    {
                        if (WarDom.DeclareWar.CanDeclareWar(actor, faction) || actorFaction.Get<FactionWars>().IsExplicitlyAtWarWith(faction))
                        {
                            var leader = faction.GetCurrentLeader();
                            if (askingCharacter != leader && CanPress(claim, leader, actor, false, false, out loser)) return true;
                        }
                    }
                }
                // Leaders stop here: they never fall through to escalation via their master.
                return false;
            }
            // A non-leader escalates to its master with full options and names itself as asker. If
            // GetMaster returns null, the nested call fails at the null-actor check.
            if(canEscalate) return CanPress(claim, CoreDom.Traversal.GetMaster(actor), actor, true, includingThroughWar, out loser);
            return false;
        }

        /// <summary>
        /// Checks only the demanding character: alive, adult, the claim has an exerciser, the actor
        /// is neither that exerciser nor a head of its house, the actor has not recently championed
        /// the claim (no controller exemption here), and the controller is not under arrest.
        /// </summary>
        public bool CanDemand(Claim claim, Character actor)
        {
            if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug("CanDemand(claim = " + claim + ", actor = " + actor + ")");

            if (claim == claim.CurrentExercisedClaim) return false;
            if (actor == null || !actor.IsAlive() || !actor.IsAdult() || claim.CurrentExerciser == null) return false;
            if (actor == claim.CurrentExerciser || (actor.IsHead() && actor.House == claim.CurrentExerciser.House)) return false;
            if (claim.WasRecentlyChampionedBy(actor)) return false;
            var arrest = claim.ClaimantController.Get<CharacterArrest>();
            if (arrest != null && arrest.IsUnderArrest) return false;
            return true;
        }

        /// <summary>
        /// Accepts a target in one of three relations. The target is the actor's master: it may
        /// press with full escalation. The actor is the target's master: the target must press
        /// alone. Both are leaders whose factions are at war or could be: the target must press
        /// alone. The actor always passes as askingCharacter.
        /// </summary>
        public bool CanDemand(Claim claim, Character actor, Character targetCharacter)
        {
            if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug("CanDemand(actor = " + actor + ", targetCharacter = " + targetCharacter + ")");

            if (CanDemand(claim, actor))
            {
                var actorMaster = CoreDom.Traversal.GetMaster(actor);
                if (targetCharacter == actorMaster) return CanPress(claim, targetCharacter, actor, true, true);

                var targetMaster = CoreDom.Traversal.GetMaster(targetCharacter);
                if (actor == targetMaster) return CanPress(claim, targetCharacter, actor, false, false);

                if (actor.IsLeader() && targetCharacter.IsLeader())
                {
                    var actorFaction = actor.GetFaction();
                    var targetFaction = targetCharacter.GetFaction();
                    // The declare-war test uses the current leader of the actor's faction rather
                    // than the actor directly.
                    if (actorFaction.Get<FactionWars>().IsExplicitlyAtWarWith(targetFaction) || WarDom.DeclareWar.CanDeclareWar(actorFaction.GetCurrentLeader(), targetFaction))
                        return CanPress(claim, targetCharacter, actor, false, false);
                }
            }
            return false;
        }

        /// <summary>
        /// Adds UI-facing checks on top of the three-argument CanDemand. An ill actor is hidden,
        /// whereas the bool overload allows one. The recent-championing check here tests the
        /// target, not the actor, and exempts the claimant controller.
        /// </summary>
        public VisibleValidity CanDemand(Claim claim, Character actor, Character targetCharacter, LazyText invalidReason)
        {
            if (claim == null || actor == null || targetCharacter == null) return VisibleValidity.InvalidHide;
            if (claim == claim.CurrentExercisedClaim) return VisibleValidity.InvalidHide;
            if (!actor.IsAlive() || !actor.IsAdult() || actor.Get<CharacterHealth>().IsIll || claim.CurrentExerciser == null) return VisibleValidity.InvalidHide;
            if (actor == claim.CurrentExerciser || (actor.IsHead() && actor.House == claim.CurrentExerciser.House)) return VisibleValidity.InvalidHide;
            if (targetCharacter != claim.ClaimantController && claim.WasRecentlyChampionedBy(targetCharacter))
            {
                if (invalidReason != null) invalidReason.Append(actor, " has recently championed this claim");
                return VisibleValidity.InvalidShow;
            }
            var arrest = claim.ClaimantController.Get<CharacterArrest>();
            if (arrest != null && arrest.IsUnderArrest)
            {
                if (invalidReason != null) invalidReason.Append(claim.ClaimantController, " is under arrest");
                return VisibleValidity.InvalidShow;
            }

            // Reached only after the visible guards pass, so the reason given here is the generic
            // one about the target's lack of a mechanism.
            if (!CanDemand(claim, actor, targetCharacter))
            {
                if (invalidReason != null) invalidReason.Append(targetCharacter, " has no mechanism to press this claim");
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Yields lazily in a fixed order: the actor's master, then the other league leaders when
        /// the actor leads a master faction, then leaders of nearby factions it can war with. There
        /// is no deduplication, so a leader reached by both the league and the proximity route is
        /// yielded twice. Callers that enumerate more than once repeat all the CanPress work.
        /// </summary>
        public IEnumerable<Character> GetDemandTargets(Claim claim, Character actor)
        {
            if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug("GetDemandTargets(claim = " + claim + ", actor = " + actor + ")");

            if (CanDemand(claim, actor))
            {
                var master = CoreDom.Traversal.GetMaster(actor);
                // This is the only candidate checked with escalation and war routes enabled; the
                // league and nearby candidates are checked with both off.
                if (master != null && CanPress(claim, master, actor, true, true))
                {
                    if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug(" - Demand Target: " + master);
                    yield return master;
                }

                if (actor.IsLeader())
                {
                    var faction = actor.GetFaction();
                    if (faction.IsMasterFaction())
                    {
                        foreach (Faction otherFaction in faction.League.FactionList.Where(f => f != faction))
                        {
                            var otherfactionLeader = otherFaction.GetCurrentLeader();
                            if (CanPress(claim, otherfactionLeader, actor, false, false))
                            {
                                if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug(" - Demand Target: " + otherfactionLeader);
                                yield return otherfactionLeader;
                            }
                        }
                    }
                    // Unlike CanPress, this loop does not depend on an includingThroughWar flag;
                    // it always runs for leaders.
                    foreach (var nearbyFaction in faction.Get<FactionPoliticalProximity>().NearbyFactions)
                    {
                        if (WarDom.DeclareWar.CanDeclareWar(actor, nearbyFaction) || faction.Get<FactionWars>().IsExplicitlyAtWarWith(nearbyFaction))
                        {
                            var nearbyFactionLeader = nearbyFaction.GetCurrentLeader();
                            if (CanPress(claim, nearbyFactionLeader, actor, false, false))
                            {
                                if (IsTraceDebugLogging && Log.IsDebugEnabled) Log.Debug(" - Demand Target: " + nearbyFactionLeader);
                                yield return nearbyFactionLeader;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries the same routes as GetDemandTargets against one known target and returns the loser
        /// from the first route whose CanPress succeeds. It returns null if none succeeds or the
        /// actor is not a leader and the master route fails.
        /// </summary>
        public Character GetUltimateLoserIfPressedSuccessfully(Claim claim, Character demandTarget, Character actor)
        {
            Character loser;
            if (CoreDom.Traversal.IsMaster(demandTarget, actor) && CanPress(claim, demandTarget, actor, true, true, out loser)) return loser;

            if (actor.IsLeader())
            {
                var actorFaction = actor.GetFaction();
                // The league route needs the actor to lead a master faction and the traversal to
                // report IsMaster(actor, demandTarget).
                if (actorFaction.IsMasterFaction() && CoreDom.Traversal.IsMaster(actor, demandTarget) && CanPress(claim, demandTarget, actor, false, false, out loser)) return loser;

                var demandTargetFaction = demandTarget.GetFaction();
                if (WarDom.DeclareWar.CanDeclareWar(actor, demandTargetFaction) || actorFaction.Get<FactionWars>().IsExplicitlyAtWarWith(demandTargetFaction))
                {
                    if (CanPress(claim, demandTarget, actor, false, false, out loser)) return loser;
                }
            }
            return null;
        }

        /// <summary>
        /// Yields each claim that the actor could press for someone it represents. Heads of the
        /// current house cover living house members. Leaders cover the legal rulers of their
        /// faction's non-capital systems. Archons cover the legal leaders of non-master league
        /// factions, together with those factions' own claims. The claim holder is passed as
        /// askingCharacter, so CanPress never routes back to them. A character with several roles
        /// can get the same claim more than once.
        /// </summary>
        public IEnumerable<Claim> GetChampionableClaims(Character actor)
        {
            if (actor.IsHead() && actor.IsCurrent())
            {
                foreach (var charact in actor.House.LivingMemberList)
                {
                    foreach (var charactClaim in charact.Get<CharacterClaims>().AllClaimList)
                    {
                        if (CanPress(charactClaim, actor, charact, true, true)) yield return charactClaim;
                    }
                }
            }
            if (actor.IsLeader())
            {
                foreach (var charact in actor.GetFaction().SystemList.Where(s => !s.IsCapitalSystem()).Select(s => s.GetLegalRuler()))
                {
                    // A system with no legal ruler is skipped.
                    if (charact == null) continue;
                    foreach (var charactClaim in charact.Get<CharacterClaims>().AllClaimList)
                    {
                        if (CanPress(charactClaim, actor, charact, true, true)) yield return charactClaim;
                    }
                }
            }
            if (actor.IsArchon())
            {
                foreach (var faction in actor.GetLeague().FactionList.Where(f => !f.IsMasterFaction()))
                {
                    var leader = faction.GetLegalLeader();
                    // A faction with no legal leader is skipped, and so are its own faction
                    // claims, because the leader is needed as the asking character.
                    if (leader == null) continue;
                    foreach (var charactClaim in leader.Get<CharacterClaims>().AllClaimList)
                    {
                        if (CanPress(charactClaim, actor, leader, true, true)) yield return charactClaim;
                    }
                    foreach (var factionClaim in faction.Get<FactionClaims>().AllClaims)
                    {
                        if (CanPress(factionClaim, actor, leader, true, true)) yield return factionClaim;
                    }
                }
            }
        }
    }
}
