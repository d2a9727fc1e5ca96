/*
 * Story effect that asks the diplomacy domain's send-ambassador event to raise a request to send
 * the linked character to the target house, instead of sending them directly. It applies the same
 * two eligibility checks as the direct-send effect before raising the request. The domain is
 * cached when references refresh, after the base refresh has run.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Creator
{
    internal class DoSendAmbassadorRequestEffect : Telmetra.StarDynasties.Engine.Creator.Story.Effects.StoryNodeEffect
    {
        private Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom DiplomacyDom;
        private Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<Character> CharacterLink;
        private Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<House> TargetHouseLink;
        public DoSendAmbassadorRequestEffect() : base(null, null)
        {
            HelpInfo = "Triggers a request by the head of Character to send an ambassador to TargetHouse.\r\nCharacter must be a diplomat in their house.";
            AddFixedChild(CharacterLink = new Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<Character>(null, false));
            AddFixedChild(TargetHouseLink = new Telmetra.StarDynasties.Engine.Creator.Story.Context.Link<House>("Target House", false));
        }
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            DiplomacyDom = this.Game == null ? null : this.Game.Domains.Get<Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom>();
        }
        public override void Do(EventUpdate update, Decision decision)
        {
            Character character = CharacterLink.Get();
            // If the character cannot be an ambassador the request is never raised and the target
            // link is never read.
            if (character != null && DiplomacyDom.CanBeAmbassador(character))
            {
                House targetHouse = TargetHouseLink.Get();
                // The house checked is the character's own, so the request is only raised when
                // that house may send an ambassador to the target.
                if (targetHouse != null && DiplomacyDom.CanSendAmbassador(character.House, targetHouse))
                {
                    // Hands off to the event rather than calling SendAmbassador, so what happens
                    // next is decided by that event, not here.
                    DiplomacyDom.SendAmbassadorEvent.SendAmbassadorRequest(character, targetHouse);
                }
            }
        }
        public override string GetDescriptionScript()
        {
            // This builds text from the links alone, so the description does not depend on live
            // game state and does not need the domain to be resolved.
            if (CharacterLink.HasValue && TargetHouseLink.HasValue)
            {
                // Example: with a character described as X and a target described as Y, the text
                // reads "X is sent as an ambassador to Y".
                return CharacterLink.GetDescriptionScript() + " is sent as an ambassador to " + TargetHouseLink.GetDescriptionScript();
            }
            return null;
        }
    }
}
