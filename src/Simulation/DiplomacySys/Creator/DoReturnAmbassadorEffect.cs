/*
 * Story effect that reports an ambassador's return home to the diplomacy domain, passing along a
 * second character as the one to blame. It reads both links when run, caches the domain on
 * reference refresh, and produces a description only once the ambassador link has a value.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Creator
{
    internal class DoReturnAmbassadorEffect : Telmetra.StarDynasties.Engine.Creator.Story.Effects.StoryNodeEffect
    {
        private Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<Character> AmbassadorLink;
        private Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<Character> BlamedCharacterLink;
        private Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom DiplomacyDom;
        public DoReturnAmbassadorEffect() : base(null, null)
        {
            AddFixedChild(AmbassadorLink = new Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<Character>("Ambassador", false));
            AddFixedChild(BlamedCharacterLink = new Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<Character>("Blamed Character", false));
        }
        protected override void OnRefsUpdated()
        {
            // Resolved whenever references change; null when the effect is not attached to a game.
            DiplomacyDom = this.Game == null ? null : this.Game.Domains.Get<Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom>();
        }
        public override void Do(EventUpdate update, Decision decision)
        {
            Character ambassador = AmbassadorLink.Get();
            // Only the ambassador is required; the blamed link is read afterwards and passed on as
            // is, so it may be null when that link resolves to nothing.
            if (ambassador != null)
            {
                Character blamedCharacter = BlamedCharacterLink.Get();
                DiplomacyDom.AmbassadorReturned(ambassador, blamedCharacter);
            }
        }
        public override string GetDescriptionScript()
        {
            // Returning null when the ambassador link is unset yields no description; the blamed
            // character never appears in the text.
            if (AmbassadorLink.HasValue)
            {
                return AmbassadorLink.GetDescriptionScript() + " returns home";
            }
            return null;
        }
    }
}
