/*
 * Action in which the actor asks for permission to have another child. It costs a small amount of
 * action points and is tutorial-locked. Its simple validity check and its effect both go to the
 * same RequestNextChildPermit object on ChildrenDom, which keeps the check and the effect in
 * agreement.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Text;


namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    class RequestNextChildPermitAction : CharacterAction
    {
        public RequestNextChildPermitAction(Game game, Character actor)
            : base(game, actor)
        {
            this.TutorialLock = TutorialLock.MarriageChildren;
        }

        public override string Name
        {
            get { return "Children.RequestNextChildPermitAction"; }
        }

        public override Cost Cost
        {
            get { return Cost.AP_Small; }
        }

        /// <summary>
        /// Only the actor is checked, because no target character is involved in this action.
        /// </summary>
        protected override bool IsValidSimple()
        {
            return this.Game.Domains.Get<ChildrenDom>().RequestNextChildPermit.IsValid(this.Actor);
        }

        /// <summary>
        /// Do delegates to the same object that IsValidSimple asked.
        /// </summary>
        public override void Do()
        {
            this.Game.Domains.Get<ChildrenDom>().RequestNextChildPermit.Do(this.Actor);
        }
    }
}
