/*
 * Action in which the actor, as the head's spouse, asks to have more children. It costs a small
 * amount of action points and is tutorial-locked. Both its validity and its effect go through
 * ChildrenDom's RequestToHaveMoreChildrenAsHeadSpouse, and the AI request branch in
 * ConsiderNextChildRequest tries it after the permit request.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Marriage;
using Telmetra.StarDynasties.Engine.Text;


namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    class RequestToHaveMoreChildrenAction : CharacterAction
    {
        public RequestToHaveMoreChildrenAction(Game game, Character actor)
            : base(game, actor)
        {
            this.TutorialLock = TutorialLock.MarriageChildren;
        }

        public override string Name
        {
            get { return "Children.RequestToHaveMoreChildrenAction"; }
        }

        public override Cost Cost
        {
            get { return Cost.AP_Small; }
        }

        /// <summary>
        /// Validity depends on the actor alone, and no refusal reason is produced.
        /// </summary>
        protected override bool IsValidSimple()
        {
            return this.Game.Domains.Get<ChildrenDom>().RequestToHaveMoreChildrenAsHeadSpouse.IsValid(this.Actor);
        }

        /// <summary>
        /// Do uses the same object as IsValidSimple, so the two cannot disagree about which rule
        /// applies.
        /// </summary>
        public override void Do()
        {
            this.Game.Domains.Get<ChildrenDom>().RequestToHaveMoreChildrenAsHeadSpouse.Do(this.Actor);
        }
    }
}
