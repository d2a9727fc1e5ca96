/*
 * Story effect that sends the character in its Ambassador link to the house in its Target House
 * link, but only if the diplomacy domain accepts both the character and the pairing of that
 * character's own house with the target. Failed checks or empty links leave game state unchanged
 * and raise nothing.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Creator
{
    internal class DoSendAmbassadorEffect : Telmetra.StarDynasties.Engine.Creator.Story.Effects.StoryNodeEffect
    {
        private Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom DiplomacyDom;
        private Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<Character> AmbassadorLink;
        private Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<House> TargetHouseLink;
        public DoSendAmbassadorEffect() : base(null, null)
        {
            AddFixedChild(AmbassadorLink = new Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<Character>("Ambassador", false));
            AddFixedChild(TargetHouseLink = new Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<House>("Target House", false));
        }
        protected override void OnRefsUpdated()
        {
            DiplomacyDom = this.Game == null ? null : this.Game.Domains.Get<Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom>();
        }
        public override void Do(EventUpdate update, Decision decision)
        {
            Character ambassador = AmbassadorLink.Get();
            // The target link is not read at all unless the character first qualifies as an
            // ambassador.
            if (ambassador != null && DiplomacyDom.CanBeAmbassador(ambassador))
            {
                House targetHouse = TargetHouseLink.Get();
                // The sending house is taken from the ambassador, so this check depends on which
                // house that character belongs to when the effect runs.
                if (targetHouse != null && DiplomacyDom.CanSendAmbassador(ambassador.House, targetHouse))
                {
                    DiplomacyDom.SendAmbassador(ambassador, targetHouse);
                }
            }
        }
        public override string GetDescriptionScript()
        {
            // Both links must be set; otherwise null is returned and no partial text is built.
            if (AmbassadorLink.HasValue && TargetHouseLink.HasValue)
            {
                return AmbassadorLink.GetDescriptionScript() + " is sent to " + TargetHouseLink.GetDescriptionScript();
            }
            return null;
        }
    }
}
