/*
 * Maps a fleet, house, faction or league to the characters, star systems or houses tied to it, as
 * story-context derivations. Each class overrides Derive, which hands its results to AddDerived,
 * and GetLogicalMultiplesScriptPrefix, which gives the phrase put before the source's description.
 * The complex derivations register Link children in their constructors with AddFixedChild and read
 * them back in Derive through Get(). Their prefixes check HasValue on those links to pick the
 * wording.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator.Derivations
{
    class FleetCommanderOf : Derivation<Character, Fleet>
    {
        protected override void Derive(Fleet fleet)
        {
            // The commander is looked up for the fleet's own leading house. HouseCommandTeamOf and
            // HouseMilitaryCommanderOf pass a house chosen by the story instead.
            AddDerived(fleet.GetCommander(fleet.FleetLeadingHouse));
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the commander of ";
        }
    }

    class FleetLocationOf : Derivation<StarSystem, Fleet>
    {
        protected override void Derive(Fleet fleet)
        {
            AddDerived(fleet.Location);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the location of ";
        }
    }

    class FleetMasterOf : Derivation<Character, Fleet>
    {
        protected override void Derive(Fleet fleet)
        {
            AddDerived(fleet.FleetLeader);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the master of ";
        }
    }

    class FleetParticipantHousesOf : Derivation<House, Fleet>
    {
        protected override void Derive(Fleet fleet)
        {
            // The whole participant list goes to AddDerived, so this derivation can yield several
            // houses for one fleet.
            AddDerived(fleet.ParticipantHouseList);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the houses participating in ";
        }
    }

    class HouseCommandTeamOf : ComplexDerivation<Character, House>
    {
        public HouseCommandTeamOf()
        {
            // The field is assigned inside the AddFixedChild call, so the registered child and the
            // link that Derive reads are the same instance.
            AddFixedChild(FleetLink = new Link<Fleet>("Fleet", false));
        }

        protected override void Derive(House house)
        {
            Fleet fleet = FleetLink.Get();
            // An empty Fleet link gives no result at all. No default fleet is tried.
            if (fleet != null)
                AddDerived(fleet.GetCommander(house));
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the current command team of ";
        }

        /// <summary>
        /// Set only in the constructor. It holds the fleet whose commander for the given house is
        /// derived.
        /// </summary>
        private Link<Fleet> FleetLink;
    }

    class HouseMilitaryCommanderOf : ComplexDerivation<Character, House>
    {
        public HouseMilitaryCommanderOf()
        {
            AddFixedChild(FleetLink = new Link<Fleet>("Fleet", false));
        }

        /// <summary>
        /// Derive matches HouseCommandTeamOf exactly. Only the prefix text differs between the two
        /// classes.
        /// </summary>
        protected override void Derive(House house)
        {
            Fleet fleet = FleetLink.Get();
            if (fleet != null)
                AddDerived(fleet.GetCommander(house));
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the current military commander of ";
        }

        private Link<Fleet> FleetLink;
    }

    class LeastDefendableSystemOfFaction : ComplexDerivation<StarSystem, Faction>
    {
        public LeastDefendableSystemOfFaction()
        {
            this.HelpInfo = "WARNING: This component has a high performance cost and should be used sparingly";
            AddFixedChild(AttackingFactionLink = new Link<Faction>("Attacking Faction",
                "Can be empty, in which case the derivation will return the least defendable system overall" + System.Environment.NewLine + System.Environment.NewLine +
                "Use the master faction of a league to determine the least defendable system if attacked by that league's archon", true));
        }

        protected override void Derive(Faction faction)
        {
            // A faction with no CombatMap component yields nothing, so the costly prediction is
            // skipped.
            var combatMap = faction.Get<CombatMap>();
            if (combatMap == null)
                return;
            // The attacker may be null when the link is empty, which per its help text means the
            // least defendable system overall. The faction being derived is passed as the side
            // whose systems are searched.
            var prediction = combatMap.GetLeastFavourableAttackFrom(AttackingFactionLink.Get(), faction, null);
            AddDerived(prediction.StarSystem);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            // The wording changes only with the attacker link. The faction itself is described by
            // the caller after this prefix.
            if (AttackingFactionLink.HasValue)
                return "the least defendable system from an attack by " + AttackingFactionLink.GetDescriptionScript();
            else
                return "the least defendable system";
        }

        /// <summary>
        /// Optional attacker, read at derive time. An empty link is passed on as null.
        /// </summary>
        private readonly Link<Faction> AttackingFactionLink;
    }

    class LeastDefendableSystemOfLeague : ComplexDerivation<StarSystem, League>
    {
        public LeastDefendableSystemOfLeague()
        {
            this.HelpInfo = "WARNING: This component has a high performance cost and should be used sparingly";
            AddFixedChild(AttackingFactionLink = new Link<Faction>("Attacking Faction",
                "Can be empty, in which case the derivation will return the least defendable system overall" + System.Environment.NewLine + System.Environment.NewLine +
                "Use the master faction of a league to determine the least defendable system if attacked by that league's archon", true));
            AddFixedChild(SubFactionLink = new Link<Faction>("Member Faction",
                "Use this if you want to restrict the search to the systems of one faction in the league." + System.Environment.NewLine +
                "Otherwise leave blank.", true));
        }

        protected override void Derive(League league)
        {
            // Here the CombatMap comes from the league rather than from a single faction.
            var combatMap = league.Get<CombatMap>();
            if (combatMap == null)
                return;
            // The member faction takes the slot the faction version fills with itself. If it is
            // empty, the search is not limited to one member.
            var prediction = combatMap.GetLeastFavourableAttackFrom(AttackingFactionLink.Get(), SubFactionLink.Get(), null);
            AddDerived(prediction.StarSystem);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            // Four cases come from the two optional links. For example, with both set to X
            // (member) and Y (attacker), the result is "the least defendable system of X from an
            // attack by Y".
            if (!AttackingFactionLink.HasValue)
            {
                if (SubFactionLink.HasValue)
                    return "the least defendable system of " + SubFactionLink.GetDescriptionScript();
                else
                    return "the least defendable system";
            }
            else
            {
                if (SubFactionLink.HasValue)
                    return "the least defendable system of " + SubFactionLink.GetDescriptionScript() +
                        " from an attack by " + AttackingFactionLink.GetDescriptionScript();
                else
                    return "the least defendable system from an attack by " + AttackingFactionLink.GetDescriptionScript();
            }
        }

        private readonly Link<Faction> AttackingFactionLink;
        /// <summary>
        /// Optional member faction that narrows the search to that faction's systems within the
        /// league.
        /// </summary>
        private readonly Link<Faction> SubFactionLink;
    }
}
