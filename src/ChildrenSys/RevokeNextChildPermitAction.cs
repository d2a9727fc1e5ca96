/*
 * Action in which the actor takes back a target character's permission to have a next child. It
 * uses the same menu path and the same "Subject" category as PermitNextChildAction. Both its
 * validity and its effect go through ChildrenDom's RevokeNextChildPermit object. ShrinkLargeHouse
 * builds this action when the AI thins out permits in a crowded house.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Text;


namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    class RevokeNextChildPermitAction : CharacterActionOnTargetCharacter
    {
        public RevokeNextChildPermitAction(Game game, Character actor, Character targetCharacter)
            : base(game, actor, targetCharacter)
        {
            this.TutorialLock = TutorialLock.MarriageChildren;
        }

        public override string Name
        {
            get { return "Children.RevokeNextChildPermitAction"; }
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
        /// On a character the action is listed as "Subject", matching PermitNextChildAction.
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
        /// The check receives both actor and target and fills in invalidReason when it refuses.
        /// </summary>
        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return this.Game.Domains.Get<ChildrenDom>().RevokeNextChildPermit.CanRevokeNextChildPermit(this.Actor, this.TargetCharacter, invalidReason);
        }

        /// <summary>
        /// RevokeByHead is given only the target, and the actor's identity is not passed on.
        /// </summary>
        public override void Do()
        {
            this.Game.Domains.Get<ChildrenDom>().RevokeNextChildPermit.RevokeByHead(this.TargetCharacter);
        }
    }
}
