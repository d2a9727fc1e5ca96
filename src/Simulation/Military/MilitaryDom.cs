/*
 * Sets up the military systems and answers strength questions about houses, leagues and factions.
 * Awake caches the economy and roles domains, creates the heuristics, the utility and the
 * fleet-abandonment crime factory, and registers role lines, text tags, a map mode and assignment
 * factories. When a new game is made, each ruled star system seeds its ruler's strength. The
 * strength getters and setters work on the HouseMilitary component of a house. The projection
 * methods build a Fleet toward a target system and copy out its strength, maximum and explanation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Simulation.Military.Assignments;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Simulation.Military.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.Military {
    [After(typeof (InitialisationDom))]
    [After(typeof (EconomyDom))]
    internal class MilitaryDom : Domain {
        /// <summary>
        /// Number of values in the Vessel enum, read once by reflection.
        /// </summary>
        public static int NumVesselType = typeof (Vessel).GetEnumValues().Length;

        public MilitaryHeuristics Heuristics { get; private set; }
        public MoralActFactory AbandonFleetCrime { get; private set; }
        public MilitaryUtility Utility { get; private set; }

        private EconomyDom Economy;
        private RolesDom Roles;
        
        public static readonly RGBColor BomberColor = ColorLibrary.Cyan2;
        public static readonly RGBColor InterceptorColor = ColorLibrary.Red2;
        public static readonly RGBColor FrigateColor = ColorLibrary.Yellow2;

        public static readonly SimpleImageRef BomberIcon = new SimpleImageRef("vessel_bomber", BomberColor);
        public static readonly SimpleImageRef InterceptorIcon = new SimpleImageRef("vessel_interceptor",
            ColorLibrary.Red2);
        public static readonly SimpleImageRef FrigateIcon = new SimpleImageRef("vessel_frigate",
            ColorLibrary.Yellow2);

        /// <summary>
        /// Read-only wrappers set in the static constructor. The help text list holds the versions
        /// without a title line, while each element carries the titled text.
        /// </summary>
        public static IList<LazyText> VesselHelpTextList { get; private set; }
        public static IList<SimpleTextElement> VesselElementList { get; private set; }

        /// <summary>
        /// Each help text uses the icons of the other two types, so the icon fields must stay
        /// declared above these initializers, which run in text order.
        /// </summary>
        private static LazyText UntitledBomberHelpText =
            LazyText.Get("Bombers deal <pv>200%</pv> damage against ")
                .AppendIcon(FrigateIcon, 1f, 0)
                .Append(" Frigates, and <nv>50%</nv> damage against ")
                .AppendIcon(InterceptorIcon, 1f, 0)
                .Append(" Interceptors");

        private static LazyText UntitledInterceptorHelpText =
            LazyText.Get("Interceptors deal <pv>200%</pv> damage against ")
                .AppendIcon(BomberIcon, 1f, 0)
                .Append(" Bombers, and <nv>50%</nv> damage against ")
                .AppendIcon(FrigateIcon, 1f, 0)
                .Append(" Frigates");

        private static LazyText UntitledFrigateHelpText =
            LazyText.Get("Frigates deal <pv>200%</pv> damage against ")
                .AppendIcon(InterceptorIcon, 1f, 0)
                .Append(" Interceptors, and <nv>50%</nv> damage against ")
                .AppendIcon(BomberIcon, 1f, 0)
                .Append(" Bombers");

        /// <summary>
        /// Puts the type name and a blank line in front of the matching untitled text.
        /// </summary>
        private static LazyText BomberHelpText =
            LazyText.Get("Bombers" + Environment.NewLine + Environment.NewLine, UntitledBomberHelpText);

        private static LazyText InterceptorHelpText =
            LazyText.Get("Interceptors" + Environment.NewLine + Environment.NewLine, UntitledInterceptorHelpText);

        private static LazyText FrigateHelpText =
            LazyText.Get("Frigates" + Environment.NewLine + Environment.NewLine, UntitledFrigateHelpText);

        public static readonly SimpleTextElement BomberElement = new SimpleTextElement(
            "Bomber", BomberIcon, null, BomberHelpText);

        public static readonly SimpleTextElement InterceptorElement = new SimpleTextElement(
            "Interceptor", InterceptorIcon, null, InterceptorHelpText);

        public static readonly SimpleTextElement FrigateElement = new SimpleTextElement(
            "Frigate", FrigateIcon, null, FrigateHelpText);

        private static readonly List<LazyText> _VesselHelpTextList = new List<LazyText> {
            UntitledBomberHelpText, UntitledInterceptorHelpText, UntitledFrigateHelpText
        };

        private static readonly List<SimpleTextElement> _VesselElementList = new List<SimpleTextElement> {
            BomberElement, InterceptorElement, FrigateElement
        };

        internal static readonly float MilitaryDecayPerHop = Parameters.GetFloat("Simulation.MilitaryDecayPerHop");

        /// <summary>
        /// Runs after all static field initializers, so both backing lists already exist when they
        /// are wrapped.
        /// </summary>
        static MilitaryDom() {
            VesselHelpTextList = _VesselHelpTextList.AsReadOnly();
            VesselElementList = _VesselElementList.AsReadOnly();
        }

        private static readonly float HouseMilitaryDecayPerStepDistance = Parameters.GetFloat("Faction.HouseMilitaryDecayPerStepDistance");
        private static readonly float MinHouseMilitaryContribution = Parameters.GetFloat("Faction.MinHouseMilitaryContribution");
        private static readonly float HouseMilitaryDecayRemote = Parameters.GetFloat("Faction.HouseMilitaryDecayRemote");
        /// <summary>
        /// These are fixed rates. A Military role score of 25 gives 25 × 0.008 = 0.2, a 20% house
        /// bonus, and 25 × 0.002 = 0.05, a 5% bonus when leading the fleet.
        /// </summary>
        private static readonly float HouseMilitaryAbilityToBonusConversion = 0.008f;
        private static readonly float FleetLeadingHouseMilitaryBonusMultiplier = 0.002f;

        private static readonly float StarEconomySizeToMilitaryConversionRate =
            Parameters.GetFloat("Military.StarEconomySizeToMilitaryConversionRate");

        public override void Awake() {
            Economy = Game.Domains.Get<EconomyDom>();
            Roles = Game.Domains.Get<RolesDom>();

            Heuristics = new MilitaryHeuristics(Game);

            AbandonFleetCrime = new SimpleMoralActFactory(Game, "Military.AbandonFleetCrime",
                MoralActType.Crime,
                new MoralRuleFactory(Game, "Military.AbandonFleetMoralRule", -2),
                new Simulation.Kinship.KinshipMoralRuleFactory(Game, -2));

            // Both role lines show the same rates as the bonus methods below, multiplied by 100
            // and formatted with no decimals. They yield null for any role other than Military.
            Roles.AddHouseRoleLine((h, r, s) =>
                r == HouseRole.Military
                    ? "<cv>+" + (s*HouseMilitaryAbilityToBonusConversion*100).ToString("n0") +
                      "%</cv> House Military Strength Bonus (Skill)"
                    : null);
            Roles.AddHouseRoleLine((h, r, s) =>
                r == HouseRole.Military
                    ? "<cv>+" + (s*FleetLeadingHouseMilitaryBonusMultiplier*100).ToString("n0") +
                      "%</cv> Total Fleet Military Strength Bonus (When Leading)"
                    : null);

            Utility = new MilitaryUtility(Game);

            // Lets parsed text refer to each vessel type by tag; each tag returns the shared
            // static element.
            Game.ParsingManager.AddDelegate("bomber", () => BomberElement);
            Game.ParsingManager.AddDelegate("interceptor", () => InterceptorElement);
            Game.ParsingManager.AddDelegate("frigate", () => FrigateElement);
            
            Game.Domains.Get<MapDom>().AddMapMode(new FleetStrengthMapMode(Game));
            
            Game.Domains.Get<AssignmentDom>().RegisterFactory(new ImproveDefenseAssignmentFactory(Game));
            Game.Domains.Get<AssignmentDom>().RegisterFactory(new RebuildFleetAssignmentFactory(Game));
            Game.Domains.Get<AssignmentDom>().RegisterFactory(new AdaptShipbuildingAssignmentFactory(Game));
            Game.Domains.Get<AssignmentDom>().RegisterFactory(new ImproveAttackAssignmentFactory(Game));
            Game.Domains.Get<AssignmentDom>().RegisterFactory(new HideFleetAssignmentFactory(Game));
        }

        /// <summary>
        /// Seeds starting strength. For each system with a ruling house, its StarMilitary pre-tick
        /// change is added to the ruler's strength over several rounds.
        /// </summary>
        public override void NewGameGenerated() {
            for (int i = 0; i < Game.Galaxy.AllStarSystemList.Count; i++) {
                StarSystem system = Game.Galaxy.AllStarSystemList[i];
                if (system.RulingHouse != null) {
                    StarMilitary military = system.Get<StarMilitary>();
                    // Gives 5 to 9 rounds when Next(5) returns 0 to 4.
                    int iterations = Game.Random.Next(5) + 5;
                    for (int j = 0; j < iterations; j++) {
                        SetStrength(system.RulingHouse, GetStrength(system.RulingHouse) + military.CalculatePreTickChange());
                    }
                }
            }
        }

        /// <summary>
        /// The sum is read before the source is zeroed. If both arguments are the same house, the
        /// second call leaves it at zero.
        /// </summary>
        internal void Transfer(House sourceHouse, House destinationHouse) {
            SetStrength(destinationHouse, GetStrength(sourceHouse) + GetStrength(destinationHouse));
            SetStrength(sourceHouse, FleetStrength.Zero);
        }

        internal void SetStrength(House house, FleetStrength strength) {
            house.Get<HouseMilitary>().SetStrength(strength);
        }

        public FleetStrength GetStrength(House house) {
            return house.Get<HouseMilitary>().Strength;
        }

        /// <summary>
        /// Only a ruling house has a maximum, taken from what its home system's StarMilitary
        /// supports; any other house gets zero.
        /// </summary>
        public FleetStrength GetMaxStrength(House house) {
            if (house.IsRuling()) {
                return house.HomeSystem.Get<StarMilitary>().CalculateMaxSupported();
            }
            return FleetStrength.Zero;
        }

        /// <summary>
        /// A house without a HouseAreaScores component gets no bonus.
        /// </summary>
        internal float GetStrengthBonusFromMilAbility(House house) {
            HouseAreaScores scores = house.Get<HouseAreaScores>();
            if (scores != null)
                return scores.GetRoleScore(HouseRole.Military)*HouseMilitaryAbilityToBonusConversion;
            return 0;
        }

        internal float GetStrengthBonusFromFleetLeadingHouseMilAbility(House house) {
            HouseAreaScores scores = house.Get<HouseAreaScores>();
            if (scores != null)
                return scores.GetRoleScore(HouseRole.Military)*FleetLeadingHouseMilitaryBonusMultiplier;
            return 0;
        }

        /// <summary>
        /// A null or disabled character, or one without a CharacterMilitary component, gives no
        /// bonus.
        /// </summary>
        internal float GetStrengthBonusFromCommand(Character character) {
            if (character == null || !character.IsEnabled) {
                return 0;
            }
            CharacterMilitary military = character.Get<CharacterMilitary>();
            if (military != null) {
                return military.GetStrengthBonusFromCommand();
            }
            return 0;
        }

        /// <summary>
        /// When no fleet can be formed from the league toward the target, the outputs are zero
        /// strengths and an empty text, so callers get usable values without a null check.
        /// </summary>
        public void CalculateMilitaryProjection(League league, StarSystem targetStarSystem, out FleetStrength strength,
            out FleetStrength maxStrength, out LazyText breakdown) {
            Fleet fleet = FleetHelper.FromLeague(Game, league, targetStarSystem);
            if (fleet == null) {
                strength = maxStrength = FleetStrength.Zero;
                breakdown = LazyText.Get();
                return;
            }
            strength = fleet.ProjectedStrength;
            maxStrength = fleet.MaxProjectedStrength;
            breakdown = fleet.ExplainStrength(false);
        }

        /// <summary>
        /// Works like the league overload, but builds the fleet from the faction and uses
        /// ExplainStrength's default argument.
        /// </summary>
        public void CalculateMilitaryProjection(Faction faction, StarSystem targetStarSystem,
            out FleetStrength strength, out FleetStrength maxStrength, out LazyText breakdown) {
            Fleet fleet = FleetHelper.FromFaction(Game, faction, targetStarSystem);
            if (fleet == null) {
                strength = maxStrength = FleetStrength.Zero;
                breakdown = LazyText.Get();
                return;
            }
            strength = fleet.ProjectedStrength;
            maxStrength = fleet.MaxProjectedStrength;
            breakdown = fleet.ExplainStrength();
        }
        
        /// <summary>
        /// Builds a fleet directly for one house, so there is no empty case. The last constructor
        /// argument is true exactly when the house does not rule the target system.
        /// </summary>
        public void CalculateMilitaryProjection(House house, StarSystem targetStarSystem, out FleetStrength strength,
            out FleetStrength maxStrength, out LazyText breakdown) {
            Fleet fleet = new Fleet(Game, house, null, targetStarSystem, house != targetStarSystem.RulingHouse);
            strength = fleet.ProjectedStrength;
            maxStrength = fleet.MaxProjectedStrength;
            breakdown = fleet.ExplainStrength(true);
        }
    }
}
