/*
 * Lets a character lead a rebellion, as an action with no target beyond the actor. The class sets
 * a medium cost, a menu path and a help topic, and picks a solo name for small leagues; the
 * validity check, the crime's moral weight and the rebellion itself come from the LeaderRebellion
 * component of PoliticsDom.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class LeaderRebellionAction : CharacterAction
    {
        /// <summary>
        /// Static, so the cost is known without an actor; the Cost override returns this value.
        /// </summary>
        public static Cost _Cost
        {
            get { return Cost.AP_Medium; }
        }

        public LeaderRebellionAction(Game game, Character actor)
            : base(game, actor)
        {
            TutorialLock = RevisedTutorial.TutorialLock.DeposeRebellionAndIndependence;
        }

        public override string Name
        {
            get
            {
                // The null check guards the Count read. A league of 2 factions gives the Solo
                // name, one of 3 gives the normal name, and no league gives the normal name.
                if (Actor.GetLeague() != null && Actor.GetLeague().FactionList.Count <= 2)
                {
                    return "Politics.LeaderRebellionAction.Solo";
                }
                return "Politics.LeaderRebellionAction";
            }
        }

        public override Cost Cost
        {
            get { return _Cost; }
        }

        public override string HelpTopic
        {
            get { return "rebellionbetrayal"; }
        }

        public override string[] GetHierarchy()
        {
            return new[] { "Politics - External" };
        }

        public override string GetCategory(Entity context)
        {
            // Only a House context yields Political; any other context, including null, uses the
            // base category.
            if (context is House)
                return "Political";
            return base.GetCategory(context);
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<PoliticsDom>().LeaderRebellion.CanRebel(Actor, invalidReason);
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            // The crime is measured against the actor's legal archon, with the null and false
            // arguments passed as given.
            return Game.Domains.Get<PoliticsDom>().LeaderRebellion.LeaderRebellionCrime.GetMoralActs(Actor,
                                                                                                     Actor.
                                                                                                         GetLegalArchon
                                                                                                         (), null, false);
        }

        public override void Do()
        {
            Game.Domains.Get<PoliticsDom>().LeaderRebellion.Rebel(Actor);
        }
    }
}
