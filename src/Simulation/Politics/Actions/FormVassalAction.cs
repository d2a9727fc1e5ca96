/*
 * Represents an action by which a character turns a target star system into a new vassal faction,
 * for a small action-point cost. The politics domain's form-vassal component decides whether the
 * action is valid and fills in the reason when it is not. Do hands the target system to that same
 * component. The name key, help topic, menu path, category and suggested panels for the system's
 * claims and current ruler are used to present the action.
 */
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class FormVassalAction : CharacterActionOnTargetSystem
    {
        public FormVassalAction(Game game, Character actor, StarSystem targetSystem)
            : base(game, actor, targetSystem)
        {
            TutorialLock = TutorialLock.FormVassalAndGive;
        }

        public override string Name
        {
            get { return "Politics.FormVassalAction"; }
        }

        public override Cost Cost
        {
            get { return Cost.AP_Small; }
        }

        public override string HelpTopic
        {
            get { return "formvassal"; }
        }

        public override string[] GetHierarchy()
        {
            string[] path = { "Politics - Internal", "Form Vassal Faction" };
            return path;
        }

        public override string GetCategory(Entity context)
        {
            // When the action is listed for a specific entity, it is grouped under "Subject". With
            // no context, the base class chooses the category.
            if (context != null)
            {
                return "Subject";
            }
            return base.GetCategory(context);
        }


        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            // Validity depends on both the actor and the target. The same LazyText receives any
            // explanation for why the action is unavailable.
            return Game.Domains.Get<PoliticsDom>().FormVassal.CanFormNewVassal(Actor, TargetSystem, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            List<SuggestedInfo> suggestedInfo = new List<SuggestedInfo>();
            // The claims panel on the target system comes first, followed by the system's current
            // ruler.
            suggestedInfo.Add(new SuggestedInfo<SystemClaimsPanel>(TargetSystem));
            suggestedInfo.Add(new SuggestedInfo(TargetSystem.GetCurrentRuler()));
            return suggestedInfo;
        }

        public override void Do()
        {
            // Only the target system is passed, so the actor plays no part in the change itself,
            // and Do does not recheck validity before acting.
            Game.Domains.Get<PoliticsDom>().FormVassal.FormNewVassal(TargetSystem);
        }
    }
}
