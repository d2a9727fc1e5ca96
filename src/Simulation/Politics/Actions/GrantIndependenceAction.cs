/*
 * Offers the player a way to grant independence to a house, as a character action plus a factory
 * that produces it. The action treats its target in two ways: if the house leads its faction, the
 * whole faction is the subject and that faction's claims are shown; otherwise the single house is
 * the subject and its home system's claims are shown. Checks and effects go to the
 * GrantIndependence component of PoliticsDom. The factory builds candidates for the player
 * character from its faction's vassal ruling houses and, when the player is an archon, from the
 * other factions of its league.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Text;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class GrantIndependenceAction : CharacterActionOnTargetHouse
    {
        public GrantIndependenceAction(Game game, Character actor, House targetHouse)
            : base(game, actor, targetHouse)
        {
            TutorialLock = RevisedTutorial.TutorialLock.DeposeRebellionAndIndependence;
        }

        public override string Name
        {
            get { return "Politics.GrantIndependenceAction"; }
        }

        public override Cost Cost
        {
            get { return Cost.AP_Small; }
        }

        public override string HelpTopic
        {
            get { return "vassalage"; }
        }

        public override string[] GetHierarchy()
        {
            // The second menu level is the name of the target house's domain as returned by
            // CoreDom's traversal.
            return new[] { "Politics - Internal", Game.Domains.Get<Simulation.Core.CoreDom>().Traversal.GetName(TargetHouse.GetDomain(), true) };
        }

        public override string GetCategory(Entity context)
        {
            // Any non-null context, whatever its type, files the action under Subject; only a null
            // context falls back to the base category.
            if (context != null)
            {
                return "Subject";
            }
            return base.GetCategory(context);
        }

        protected override string GetDescriptionScriptKey()
        {
            return TargetHouse.IsLeading()
                ? "Politics.GrantIndependenceAction.Leader.Description"
                : "Politics.GrantIndependenceAction.Ruler.Description";
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<PoliticsDom>().GrantIndependence.CanGrant(Actor, TargetHouse, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            if (TargetHouse.IsLeading())
            {
                Faction faction = TargetHouse.GetFaction();
                return new List<SuggestedInfo>
                   {
                       new SuggestedInfo<FactionClaimsPanel>(faction),
                       new SuggestedInfo(TargetHouse.GetCurrentHead())
                   };
            }
            return new List<SuggestedInfo>
               {
                   new SuggestedInfo<SystemClaimsPanel>(TargetHouse.HomeSystem),
                   new SuggestedInfo(TargetHouse.GetCurrentHead())
               };
        }

        public override IEnumerable<Simulation.Morality.MoralAct> GetMoralActs()
        {
            // In both the leading and the non-leading case, moral acts are weighed against the
            // house's legal head.
            return Game.Domains.Get<PoliticsDom>().GrantIndependence.GrantIndependenceFavour.GetMoralActs(Actor,
                                                                                                          TargetHouse.
                                                                                                              LegalHead);
        }

        public override void Do()
        {
            // Mirrors GetSuggestedInfo: a leading house means its whole faction is passed to Do
            // beside the actor's faction; otherwise the house itself is passed.
            if (TargetHouse.IsLeading())
            {
                Game.Domains.Get<PoliticsDom>().GrantIndependence.Do(Actor.GetFaction(), TargetHouse.GetFaction());
                return;
            }
            Game.Domains.Get<PoliticsDom>().GrantIndependence.Do(Actor.GetFaction(), TargetHouse);
        }
    }

    internal class GrantIndependencePlayerActionFactory : PlayerActionFactory
    {
        public GrantIndependencePlayerActionFactory(Game game)
            : base(game)
        {}

        /// <summary>
        /// An iterator, so the player checks run only when the result is enumerated and each yield
        /// builds a fresh action. GetValidityExt is not called here, so candidates that would be
        /// invalid are yielded too.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions()
        {
            foreach (House house in Game.PlayerCharacter.GetFaction().GetVassalRulingHouses())
            {
                yield return new GrantIndependenceAction(Game, Game.PlayerCharacter, house);
            }
            if (Game.PlayerCharacter.IsArchon())
            {
                // The player's own faction is left out; every other faction in the league
                // contributes its leading house.
                foreach (Faction faction in Game.PlayerCharacter.GetLeague().FactionList.Where(f => f != Game.PlayerCharacter.GetFaction())
                    )
                {
                    yield return new GrantIndependenceAction(Game, Game.PlayerCharacter, faction.GetLeadingHouse());
                }
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(StarSystem starSystem)
        {
            if (starSystem.Faction.IsPlayerFaction())
            {
                yield return new GrantIndependenceAction(Game, Game.PlayerCharacter, starSystem.RulingHouse);
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            // Two routes qualify a character: a ruler in the player's faction, or, for an archon
            // player, a leader in the same league. The action then targets the character's house.
            if ((character.IsRuler() && character.GetFaction() == Game.PlayerCharacter.GetFaction()) ||
                (character.IsLeader() && Game.PlayerCharacter.IsArchon() &&
                 character.GetLeague() == Game.PlayerCharacter.GetLeague()))
            {
                yield return new GrantIndependenceAction(Game, Game.PlayerCharacter, character.House);
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(House house)
        {
            // Same two routes for a house picked directly: any house of the player's faction, or
            // any house in the player's league when the player is an archon.
            if (house.GetFaction() == Game.PlayerCharacter.GetFaction() ||
                (Game.PlayerCharacter.IsArchon() &&
                 house.GetLeague() == Game.PlayerCharacter.GetLeague()))
            {
                yield return new GrantIndependenceAction(Game, Game.PlayerCharacter, house);
            }
        }
    }
}
