/*
 * Attaches to each Character a component that counts its ticks in a persisted NumTicked value and
 * offers one internal debug action for making a negotiation request towards another character.
 * OnAttach must run before that action fires, because the action goes through the NegotiationDom
 * cached there.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    [AttachOnEnable(typeof(Character), true)]
    internal class CharacterNegotiation : CharacterComponent, IDebugActionWithTargetFactory, IPersistable
    {
        [PersistableProperty] public int NumTicked { get; private set; }

        private NegotiationDom NegotiationDom;

        /// <inheritdoc />
        public override void OnAttach()
        {
            base.OnAttach();
            NegotiationDom = Game.Domains.Get<NegotiationDom>();
        }

        #region IDebugActionWithTargetFactory

        public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
        {
            // An entity that does not resolve to a character gets no debug actions, so the
            // enumeration is simply empty.
            Character target = targetEntity.GetCharacter();
            if (target != null)
            {
                yield return new DebugAction(
                    "Find and Make Request to " + target, DebugVisibility.Internal,
                    () => { NegotiationDom.AI.FindAndMakeTradeOrDemand(Character, target, true); }
                );
            }
        }

        #endregion

        public void Tick()
        {
            NumTicked++;
        }
    }
}
