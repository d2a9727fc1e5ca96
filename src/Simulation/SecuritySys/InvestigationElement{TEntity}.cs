/*
 * Adapts the untyped investigation calls to one entity type. Each public method casts the subject
 * to TEntity. On success it calls the matching protected overload. When the cast fails it returns
 * a neutral answer instead: false, InvestigationDifficulty.None or null. Subclasses supply the
 * typed discoverability check, the difficulty and the discovery.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys
{
    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.Evaluator;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using System.Collections.Generic;

    internal abstract class InvestigationElement<TEntity> : InvestigationElement
        where TEntity : Entity
    {
        /// <summary>
        /// The core and visibility domains are looked up once here, so the game's Domains must
        /// already hold CoreDom and VisibilityDom when a subclass is built.
        /// </summary>
        public InvestigationElement(Game game)
        {
            Game = game;
            CoreDom = Game.Domains.Get<CoreDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
        }
        public bool CanBeDiscovered(Entity subject)
        {
            // The as cast also yields null for a null subject, so a null input takes the same
            // neutral path as a subject of another type.
            var typedSubjet = subject as TEntity;
            if (typedSubjet == null)
            {
                return false;
            }
            return CanBeDiscovered(typedSubjet);
        }
        public InvestigationDifficulty GetDifficulty(Character investigator, Entity subject)
        {
            var typedSubjet = subject as TEntity;
            if (typedSubjet == null)
            {
                return InvestigationDifficulty.None;
            }
            return GetDifficulty(investigator, typedSubjet);
        }
        public StarSystem GetDiscoveryLocation(Entity subject)
        {
            var typedSubjet = subject as TEntity;
            if (typedSubjet == null)
            {
                return null;
            }
            return GetDiscoveryLocation(typedSubjet);
        }
        public EventUpdateChangeRecord Discover(Entity subject, IList<Character> appendInfoChars)
        {
            var typedSubjet = subject as TEntity;
            if (typedSubjet == null)
            {
                return null;
            }
            return Discover(typedSubjet, appendInfoChars);
        }

        protected abstract bool CanBeDiscovered(TEntity subject);
        protected abstract InvestigationDifficulty GetDifficulty(Character investigator, TEntity subject);
        /// <summary>
        /// By default the discovery is located in the subject's own star system; subclasses
        /// override this when it happens elsewhere.
        /// </summary>
        protected virtual StarSystem GetDiscoveryLocation(TEntity subject)
        {
            return subject.GetStarSystem();
        }
        protected abstract EventUpdateChangeRecord Discover(TEntity subject, IList<Character> appendInfoChars);

        protected readonly Game Game;
        protected readonly CoreDom CoreDom;
        protected readonly VisibilityDom VisibilityDom;
    }
}
