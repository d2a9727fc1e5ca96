/*
 * Story effect that, when run, recalls the character bound to its Ambassador link through the
 * diplomacy domain. The domain is looked up each time references are refreshed, and Do relies on
 * that lookup having found a game.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Creator
{
    internal class DoRecallAmbassadorEffect : Telmetra.StarDynasties.Engine.Creator.Story.Effects.StoryNodeEffect
    {
        private Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom DiplomacyDom;
        private Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<Character> AmbassadorLink;
        public DoRecallAmbassadorEffect() : base(null, null)
        {
            HelpInfo = "The given ambassador is recalled by their house head";
            AddFixedChild(AmbassadorLink = new Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<Character>("Ambassador", false));
        }
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // Calls the base first, then resolves the domain; with no game attached the field is
            // set to null rather than keeping a domain from an earlier lookup.
            DiplomacyDom = this.Game == null ? null : this.Game.Domains.Get<Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom>();
        }
        public override void Do(EventUpdate update, Decision decision)
        {
            Character ambassador = AmbassadorLink.Get();
            // An empty link is skipped silently, so the effect can run even when no ambassador was
            // bound.
            if (ambassador != null)
            {
                DiplomacyDom.RecallAmbassador(ambassador);
            }
        }
        public override string GetDescriptionScript()
        {
            return "Recalls " + AmbassadorLink.GetDescriptionScript();
        }
    }
}
