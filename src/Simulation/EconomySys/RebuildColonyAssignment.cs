/*
 * Represents rebuilding an abandoned colony in a target system on behalf of a house's faction.
 * Pooled instances come from Get. Validity adds a check that the system is near the house's
 * domain, while the assignment itself is located at the house's home system. Completion hands the
 * faction and the system to the economy domain's rebuild logic. The nested utility values the job
 * for AI houses by how friendly the factions around the target are.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    internal class RebuildColonyAssignment : AssignmentOnSystem
    {
        public static RebuildColonyAssignment Get(Game game, RebuildColonyAssignmentFactory factory, House house, StarSystem targetSystem)
        {
            var assignment = DisposablePooledObject.Get(() => new RebuildColonyAssignment());
            assignment.InitializeAssignmentOnSystem(game, "Economy.RebuildColonyAssignment", factory, house, targetSystem);
            return assignment;
        }

        private RebuildColonyAssignment() { }

        public override string[] GetPlayerActionHierarchy()
        {
            return new[] { "Economy" };
        }

        public override VisibleValidity IsValid(LazyText invalidReason)
        {
            var result = base.IsValid(invalidReason);
            if (result != VisibleValidity.Valid)
                return result;

            var domain = House.GetDomain();
            // A house without a domain skips the proximity test and passes here.
            if (domain != null && !domain.Get<IProximityChecker>().IsNearbyTo(TargetSystem))
            {
                // invalidReason can be null when a caller only wants the verdict, which is why the
                // append is null-conditional.
                invalidReason?.Append(TargetSystem, " is not directly connected to your territory");
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        public override StarSystem GetTargetLocation()
        {
            // The assignment's location is the house's home system, not the colony being rebuilt.
            return House.HomeSystem;
        }

        protected override IAssignmentUtility GetUtility()
        {
            return new RebuildColonyUtility(this);
        }

        public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
        {
            text.Append("The colony at ", TargetSystem, " will be rebuilt and repopulated as part of ", House.GetFaction() + ". You will appoint a new ruler.");
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.Append("The colony at ", TargetSystem, " will be rebuilt and repopulated as part of ", House.GetFaction() + ". You will appoint a new ruler.");
        }

        protected override void CompleteSpecific()
        {
            base.CompleteSpecific();

            // All rebuild effects are left to RebuildEventLogic, which receives the house's
            // faction and the target system.
            Game.Domains.Get<EconomyDom>().RebuildEventLogic.Rebuild(House.GetFaction(), TargetSystem);
        }

        private class RebuildColonyUtility : AssignmentUtility<RebuildColonyAssignment>
        {
            public RebuildColonyUtility(RebuildColonyAssignment assignment) : base(assignment)
            {
            }

            protected override float GetUtilityAtMaxEffectiveness()
            {
                // Houses that are not leading return DefaultInProgressBias without any scoring of
                // neighbours.
                if (!Assignment.House.IsLeading())
                    return DefaultInProgressBias;

                // Starts at 0.5 and shrinks once for each faction near the target that is neither
                // the house's own faction nor one it is master of.
                float utility = 0.5f;
                var staticDataDom = Assignment.Game.Domains.Get<Core.CoreDom>();
                var faction = Assignment.House.GetFaction();
                if (faction != null)
                {
                    var politicsMap = faction.Get<Politics.AI.FactionPoliticsMap>();
                    if (politicsMap != null)
                    {
                        var targetSystemProximity = Assignment.TargetSystem.Get<StarProximity>();
                        if (targetSystemProximity != null)
                        {
                            for (int i = 0; i < targetSystemProximity.NearbyFactionList.Count; i++)
                            {
                                Faction nearbyFaction = targetSystemProximity.NearbyFactionList[i];
                                if (nearbyFaction != faction && !staticDataDom.Traversal.IsMaster(faction, nearbyFaction))
                                {
                                    // A friend-foe score of -1 maps to 0.5 and +1 maps to 0.75, so
                                    // a neutral neighbour (score 0) multiplies by 0.625. One such
                                    // neighbour gives 0.5 × 0.625 = 0.3125.
                                    utility *= ExtraMath.LinearMap(politicsMap.GetFriendFoeScore(nearbyFaction), -1, 1, 0.5f, 0.75f);
                                    if (nearbyFaction.IsVassalFaction())
                                    {
                                        var nearbyMaster = nearbyFaction.GetMasterFaction();
                                        if (nearbyMaster != null)
                                        {
                                            // A vassal neighbour also brings in its master's
                                            // score, so a master that is itself in the list counts
                                            // again on its own turn.
                                            utility *= ExtraMath.LinearMap(politicsMap.GetFriendFoeScore(nearbyMaster), -1, 1, 0.5f, 0.75f);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return utility;
            }
        }
    }
}
