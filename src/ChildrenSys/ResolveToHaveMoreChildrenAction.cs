/*
 * Personal action in which the actor resolves to have more children. It costs trivial action
 * points and is tutorial-locked. Its validity is checked by ChildrenDom, which can give a reason
 * for refusal, and its effect is applied through ChildrenDom's PermitEventLogic. Because it sits
 * under the "Personal" menu, it is not offered in the house management menus.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Text;


namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    class ResolveToHaveMoreChildrenAction : CharacterAction
    {
        public ResolveToHaveMoreChildrenAction(Game game, Character actor)
            : base(game, actor)
        {
            this.TutorialLock = TutorialLock.MarriageChildren;
        }

        public override string Name
        {
            get { return "Children.ResolveToHaveMoreChildrenAction"; }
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
        /// ChildrenDom both decides whether the action is allowed and fills in invalidReason for
        /// display.
        /// </summary>
        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return this.Game.Domains.Get<ChildrenDom>().CanResolveToHaveMoreChildren(this.Actor, invalidReason);
        }

        /// <summary>
        /// Validity is checked on ChildrenDom itself, but the effect is applied through its
        /// PermitEventLogic.
        /// </summary>
        public override void Do()
        {
            this.Game.Domains.Get<ChildrenDom>().PermitEventLogic.ResolveToHaveMoreChildren(this.Actor);
        }
    }
}
