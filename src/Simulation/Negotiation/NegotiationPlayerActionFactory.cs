/*
 * Turns negotiation requests into actions offered to the player. Each GetActions overload walks
 * the negotiation domain's factory list. Every factory that generates requests and whose tutorial
 * lock is open appends its requests into one pooled list. Then one NegotiationOpenerAction is
 * yielded per request, in the order appended. The overloads differ only in the scope passed to
 * AppendPlayerRequests: none, a character, a star system or a house.
 */
#region Imports


using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory.Collections;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation {
    internal class NegotiationPlayerActionFactory : PlayerActionFactory {
        #region Member data

        /// <summary>
        /// Looked up once in the constructor and reused by every overload, so the domain must
        /// already be in Game.Domains when this factory is built.
        /// </summary>
        private NegotiationDom NegotiationDom;

        #endregion

        #region Constructors

        public NegotiationPlayerActionFactory (Game game) : base(game) {
            this.NegotiationDom = this.Game.Domains.Get<NegotiationDom>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs lazily: nothing is collected until the caller first advances the enumerator, and
        /// then all eligible factories append before the first action is yielded. The using block
        /// inside the iterator returns the pooled list when enumeration finishes or the enumerator
        /// is disposed.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions () {
            using (PooledList<Negotiable> requests = PooledList<Negotiable>.Get(10000)) {
                for (int n = 0; n < this.NegotiationDom.NegotiableFactoryList.Count; n++) {
                    // A factory is skipped if it does not generate requests or its tutorial lock
                    // is not yet unlocked, so tutorial progress changes which requests appear.
                    if (this.NegotiationDom.NegotiableFactoryList[n].GeneratesRequests && this.Game.TutorialStateManager.IsUnlocked(this.NegotiationDom.NegotiableFactoryList[n].TutorialLock)) {
                        this.NegotiationDom.NegotiableFactoryList[n].AppendPlayerRequests(requests);
                    }
                }
                // An empty list yields no actions.
                for (int n = 0; n < requests.Count; n++) {
                    yield return new NegotiationOpenerAction(this.Game, requests[n]);
                }
            }
        }

        /// <summary>
        /// Same flow as the parameterless overload, but each factory appends only what it offers
        /// for this character.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions (Character character) {
            using (PooledList<Negotiable> requests = PooledList<Negotiable>.Get(10000)) {
                for (int n = 0; n < this.NegotiationDom.NegotiableFactoryList.Count; n++) {
                    if (this.NegotiationDom.NegotiableFactoryList[n].GeneratesRequests && this.Game.TutorialStateManager.IsUnlocked(this.NegotiationDom.NegotiableFactoryList[n].TutorialLock)) {
                        this.NegotiationDom.NegotiableFactoryList[n].AppendPlayerRequests(character, requests);
                    }
                }
                for (int n = 0; n < requests.Count; n++) {
                    yield return new NegotiationOpenerAction(this.Game, requests[n]);
                }
            }
        }

        /// <summary>
        /// Same flow, scoped to the given star system.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions (StarSystem starSystem) {
            using (PooledList<Negotiable> requests = PooledList<Negotiable>.Get(10000)) {
                for (int n = 0; n < this.NegotiationDom.NegotiableFactoryList.Count; n++) {
                    if (this.NegotiationDom.NegotiableFactoryList[n].GeneratesRequests && this.Game.TutorialStateManager.IsUnlocked(this.NegotiationDom.NegotiableFactoryList[n].TutorialLock)) {
                        this.NegotiationDom.NegotiableFactoryList[n].AppendPlayerRequests(starSystem, requests);
                    }
                }
                for (int n = 0; n < requests.Count; n++) {
                    yield return new NegotiationOpenerAction(this.Game, requests[n]);
                }
            }
        }

        /// <summary>
        /// Same flow, scoped to the given house.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions (House house) {
            using (PooledList<Negotiable> requests = PooledList<Negotiable>.Get(10000)) {
                for (int n = 0; n < this.NegotiationDom.NegotiableFactoryList.Count; n++) {
                    if (this.NegotiationDom.NegotiableFactoryList[n].GeneratesRequests && this.Game.TutorialStateManager.IsUnlocked(this.NegotiationDom.NegotiableFactoryList[n].TutorialLock)) {
                        this.NegotiationDom.NegotiableFactoryList[n].AppendPlayerRequests(house, requests);
                    }
                }
                for (int n = 0; n < requests.Count; n++) {
                    yield return new NegotiationOpenerAction(this.Game, requests[n]);
                }
            }
        }

        #endregion
    }
}
