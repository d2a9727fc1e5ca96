/*
 * Caches a character's social rank, which the SocialRankDom calculator computes on demand. The
 * cache starts dirty on attach, and Rank recalculates only when dirty: at the current time for a
 * living character, at the death date otherwise. MarkAsDirty is ignored once the character is
 * dead, so a dead character's rank is recalculated at most once more. GetRankAtTime always
 * recalculates and leaves the cache alone.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components
{
    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.SocialRank;

    [AttachOnCreate(typeof(Character), false)]
    internal class CharacterSocialRank : CharacterComponent
    {
        public Rank Rank
        {
            get
            {
                if (IsDirty)
                {
                    UpdateCache();
                }
                return CachedRank;
            }
        }
        public override void OnAttach()
        {
            IsDirty = true;
            SocialRankDom = Game.Domains.Get<SocialRankDom>();
        }
        private void UpdateCache()
        {
            CachedRank = SocialRankDom.Calculator.Calculate(Character, (Character.IsAlive()) ? Game.Galaxy.CurrentTime : Character.DeathDate);
            IsDirty = false;
        }
        public void MarkAsDirty()
        {
            if (Character.IsAlive())
            {
                IsDirty = true;
            }
        }
        public Rank GetRankAtTime(WorldTime atTime)
        {
            return SocialRankDom.Calculator.Calculate(Character, atTime);
        }

        private SocialRankDom SocialRankDom;
        private Rank CachedRank;
        private bool IsDirty;
    }
}
