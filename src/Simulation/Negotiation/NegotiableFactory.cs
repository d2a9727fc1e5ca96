/*
 * Base for builders that produce candidate negotiables of one kind. The constructor turns on asks
 * and responses, turns off offers, favour requests and threats, and sets the general-actions
 * tutorial lock; subclasses change these through protected setters. AppendPlayerRequests walks the
 * player's known characters. For each, it asks AppendNegotiables for a Request with that character
 * as actor and the player as target, and for an Offer with the player as actor, each only if its
 * flag is on.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    abstract class NegotiableFactory
    {
        protected readonly Game Game;
        protected readonly MoralityDom MoralityDom;

        public TutorialLock TutorialLock { get; protected set; }

        public bool GeneratesAsks { get; protected set; }
        public bool GeneratesOffers { get; protected set; }
        /// <summary>
        /// Derived rather than stored: true when asks or offers are on. Favour requests and threats
        /// do not count.
        /// </summary>
        public bool GeneratesRequests { get { return GeneratesAsks || GeneratesOffers; } }
        public bool GeneratesFavourRequests { get; protected set; }
        public bool GeneratesThreats { get; protected set; }
        public bool GeneratesResponses { get; protected set; }

        public NegotiableFactory(Game game)
        {
            Game = game;
            MoralityDom = Game.Domains.Get<MoralityDom>();

            GeneratesAsks = true;
            GeneratesOffers = false;
            GeneratesFavourRequests = false;
            GeneratesResponses = true;
            GeneratesThreats = false;
            TutorialLock = TutorialLock.GeneralActions;
        }

        public virtual void AppendPlayerRequests(IList<Negotiable> requestList)
        {
            IList<Character> characterList = Game.PlayerCharacter.KnownCharacterList;

            for (int i = 0; i < characterList.Count; ++i)
            {
                AppendPlayerRequests(characterList[i], requestList);
            }
        }

        public virtual void AppendPlayerRequests(Entity focusedEntity, IList<Negotiable> requestList)
        {
            // Entities that are not characters add nothing to the list.
            Character focusedCharacter = focusedEntity as Character;
            if (focusedCharacter != null)
            {
                if (GeneratesAsks)
                {
                    AppendNegotiables(focusedCharacter, Game.PlayerCharacter, NegotiableType.Request, requestList);
                }
                if (GeneratesOffers)
                {
                    AppendNegotiables(Game.PlayerCharacter, focusedCharacter, NegotiableType.Offer, requestList);
                }
            }
        }

        public abstract void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, IList<Negotiable> negotiableList);
    }
}
