/*
 * Exposes a character's SocialStatusDom status as a numeric story property scaled by 100, e.g. a
 * status of 0.25 reads as 25. The constructor passes -100 and 100 to the base. The domain is
 * resolved in OnRefsUpdated and is null without a Game.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.SocialStatus.Creator
{
    using Telmetra.StarDynasties.Engine.Creator.Story.Property;
    using System;

    [Serializable]
    internal class RespectProperty : NumericProperty<Character>
    {
        private SocialStatusDom SocialStatusDom;
        public RespectProperty()
            : base(null, null, -100f, 100f)
        { }
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            SocialStatusDom = Game == null ? null : Game.Domains.Get<SocialStatusDom>();
        }
        public override float GetValue(Character character)
        {
            return SocialStatusDom.GetStatus(character) * 100;
        }
        public override string GetDescriptionScript()
        {
            return "respect";
        }
    }
}
