/*
 * Base for story effects that need the core domain, which it looks up again each time the node's
 * references are refreshed.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Effects {
    internal abstract class CoreDomStoryNodeEffect : StoryNodeEffect {
        protected CoreDom CoreDom { get; private set; }

        protected override void OnRefsUpdated() {
            base.OnRefsUpdated();
            // This stays null when no game is attached, so subclasses may only use CoreDom after
            // the references have been updated with a game present.
            CoreDom = Game?.Domains.Get<CoreDom>();
        }
    }
}
