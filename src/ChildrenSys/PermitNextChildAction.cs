/*
 * Player or AI action in which the actor grants a target character permission to have their next
 * child. The action costs trivial action points and is hidden behind the marriage and children
 * tutorial lock. Its validity, its moral consequences and its effect are all delegated to
 * ChildrenDom, so this class only wires the action into menus and help.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    class PermitNextChildAction : CharacterActionOnTargetCharacter
    {
        public PermitNextChildAction(Game game, Character actor, Character targetCharacter)
            : base(game, actor, targetCharacter)
        {
            // The action stays locked until the marriage and children tutorial stage unlocks it.
            this.TutorialLock = TutorialLock.MarriageChildren;
        }

        public override string Name
        {
            get { return "Children.PermitNextChildAction"; }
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
            return new string[] { "House Management", "Children" };
        }

        /// <summary>
        /// When the action is shown on a character, it is filed under "Subject"; other contexts use
        /// the base category.
        /// </summary>
        public override string GetCategory(Entity context)
        {
            if (context is Character)
            {
                return "Subject";
            }
            return base.GetCategory(context);
        }

        /// <summary>
        /// ChildrenDom decides validity from both the actor and the target and fills in the reason
        /// when the action is refused.
        /// </summary>
        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return this.Game.Domains.Get<ChildrenDom>().CanPermitNextChild(this.Actor, this.TargetCharacter, invalidReason);
        }

        /// <summary>
        /// Granting a permit is judged against a favoritism rule, and the moral acts are computed
        /// for this actor and target pair.
        /// </summary>
        public override IEnumerable<MoralAct> GetMoralActs()
        {
            return this.Game.Domains.Get<ChildrenDom>().PermitEventLogic.ChildPermissionFavoritismShaltNot.GetMoralActs(this.Actor, this.TargetCharacter);
        }

        public override void Do()
        {
            // Only the target is passed on, so the effect does not depend on which actor granted
            // the permit.
            this.Game.Domains.Get<ChildrenDom>().PermitEventLogic.HeadGrantsNextChildPermit(this.TargetCharacter);
        }
    }
}
