/*
 * Holds the tutorials a story depends on and decides whether they have all been shown. The
 * tutorial domain is looked up from the game whenever refs are updated.
 * HasCompletedTutorialDependencies checks each listed tutorial type against that domain, but only
 * while the game is showing tutorials.
 */
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Creator.Story.TutorialDependency
{
    internal class TutorialDependencyCollection : StoryCollectionNode<TutorialDependencyNode>
    {
        private static TutorialDependencyNodeFactory ChildFactory = new TutorialDependencyNodeFactory();

        /// <summary>
        /// Cached on each refs update and null when there is no game.
        /// HasCompletedTutorialDependencies needs it when tutorials are showing.
        /// </summary>
        private Simulation.AdvisorTutorial.TutorialDom TutorialDom;   

        public TutorialDependencyCollection() : base()
        {
            this.Name = "Tutorial Dependencies";
            this.HelpInfo = "If the player is playing a game with both the advisor tutorial and slow start enabled, \r\nthis story will not trigger unless these tutorials have already been shown";
            this.Serialization.DynamicChildFactory = ChildFactory;
            this.Serialization.DynamicChildName = "TutorialDependency";
        }

        protected override void OnRefsUpdated()
        {
            // Base refs handling runs first, then the domain is looked up.
            base.OnRefsUpdated();
            this.TutorialDom = this.Game == null ? null : this.Game.Domains.Get<Simulation.AdvisorTutorial.TutorialDom>();
        }

        /// <summary>
        /// Returns true without checking when Game.IsShowingTutorial is false. It also returns true
        /// when the list is empty. Otherwise it returns false at the first tutorial type not yet
        /// shown.
        /// </summary>
        public bool HasCompletedTutorialDependencies()
        {
            if (Game.IsShowingTutorial)
            {
                for (int i = 0; i < this.NumDynamicChildren; i++)
                {
                    TutorialDependencyNode node = this.GetDynamicChild(i) as TutorialDependencyNode;
                    if (!this.TutorialDom.WasShown(node.TutorialType)) { return false; }
                }
             }
             return true;
        }
    }
}
