/*
 * Personal action in which the actor resolves to stop having children. It mirrors
 * ResolveToHaveMoreChildrenAction: it costs trivial action points, is tutorial-locked and uses the
 * same help topic. Validity comes from ChildrenDom with a reason for refusal, and the effect goes
 * through PermitEventLogic.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Text;


namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    class ResolveToStopHavingChildrenAction : CharacterAction
    {
        public ResolveToStopHavingChildrenAction(Game game, Character actor)
            : base(game, actor)
        {
            this.TutorialLock = TutorialLock.MarriageChildren;
        }

        public override string Name
        {
            get { return "Children.ResolveToStopHavingChildrenAction"; }
        }

        public override Cost Cost
        {
            get { return Cost.AP_Trivial; }
        }

        public override string HelpTopic
        {
            get { return "housesizelimit"; }
        }

        public override string[] GetHierarchy()
        {
            return new string[] { "Personal" };
        }

        /// <summary>
        /// Uses its own ChildrenDom check, not the one for resolving to have more children, so the
        /// two resolutions can be allowed independently.
        /// </summary>
        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return this.Game.Domains.Get<ChildrenDom>().CanResolveToStopHavingChildren(this.Actor, invalidReason);
        }

        /// <summary>
        /// Only the actor is affected, because no target character is involved.
        /// </summary>
        public override void Do()
        {
            this.Game.Domains.Get<ChildrenDom>().PermitEventLogic.ResolveToStopHavingChildren(this.Actor);
        }
    }
}
