/*
 * Story effect that moves a linked character to a linked target house as its hosting house,
 * through the core domain's edge-change API. SetRefs caches the CoreDom when the game is attached,
 * and Do later uses that cached reference.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Effects
{
    internal class DoChangeHostingHouseEffect : StoryNodeEffect
    {
        private readonly Link<Character> CharacterLink;
        private readonly Link<House> HouseLink;
        private CoreDom CoreDom;

        public DoChangeHostingHouseEffect()
            : base(null, null)
        {
            AddFixedChild(CharacterLink = new Link<Character>());
            AddFixedChild(HouseLink = new Link<House> ("Target House"));
        }

        public override void SetRefs(StoryletBase story, Game game)
        {
            base.SetRefs(story, game);
            // Cached here so that Do can reach EdgeChanges. Do relies on SetRefs having run with a
            // game; otherwise CoreDom stays null.
            CoreDom = Game == null ? null : Game.Domains. Get<CoreDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character character = CharacterLink.Get();
            House house = HouseLink.Get();
            // If either link resolves to null, the effect does nothing.
            if ((character != null) && (house != null))
                CoreDom.EdgeChanges.ChangeHostingHouse(character, house);
        }

        public override string GetDescriptionScript()
        {
            // No description is produced until both links have values.
            return ((CharacterLink.HasValue) && (HouseLink.HasValue))
                ? Parameters.Format("Prediction.Effect.DoChangeHostingHouse",
                    "Character", CharacterLink.GetDescriptionScript(),
                    "House", HouseLink.GetDescriptionScript())
                : null;
        }
    }
}
