/*
 * Keeps, per entity, the list of opinion flag effects attached to it, plus a second list of those
 * that also need a pre-turn update. Effects enter through AddOpinionFlagEffect, or through the
 * persisted property when a save is loaded, and leave through RemoveOpinionFlagEffect; each path
 * keeps both lists in step. Readers such as the approval manager see the effects only through the
 * read-only OpinionFlagEffectList that OnAttach builds. PreTurn passes the turn start on to the
 * pre-turn subset.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Components
{
    [AttachOnEnable(typeof(Character), false)]
    [AttachOnEnable(typeof(House), false)]
    [AttachOnEnable(typeof(StarSystem), false)]
    [AttachOnEnable(typeof(Faction), false)]
    [AttachOnEnable(typeof(League), false)]
    [DetachOnDisable(true)]
    internal class OpinionFlagEffectsComponent :
        Component,
        IPersistable,
        IPreTurnHandler,
        ISimulationTriggerHandler,
        IIdentifiesIfEnabled
    {
        private List<IOpinionFlagEffect> _OpinionFlagEffectList;


        /// <summary>
        /// A read-only view over whichever list _OpinionFlagEffectList holds when OnAttach runs.
        /// </summary>
        public IList<IOpinionFlagEffect> OpinionFlagEffectList { get; private set; }

        [PersistableProperty]
        private IEnumerable<IOpinionFlagEffect> OpinionFlagEffectPersistence
        {
            get { return _OpinionFlagEffectList; }
            set
            {
                // Loading replaces the list with a copy of the saved effects and rebuilds the
                // pre-turn entries from it, since the pre-turn list is not persisted itself.
                _OpinionFlagEffectList = new XList<IOpinionFlagEffect>(value);

                for (int i = 0; i < _OpinionFlagEffectList.Count; i++)
                {
                    IPreTurnUpdateableOpinionFlagEffect preTurnHandler =
                        _OpinionFlagEffectList[i] as IPreTurnUpdateableOpinionFlagEffect;

                    if (preTurnHandler != null)
                        _PreTurnHandlerList.Add(preTurnHandler);
                }
            }
        }

        public override void OnAttach()
        {
            if (_OpinionFlagEffectList == null)
                _OpinionFlagEffectList = new List<IOpinionFlagEffect>();

            OpinionFlagEffectList = _OpinionFlagEffectList.AsReadOnly();
        }

        public void AddOpinionFlagEffect(IOpinionFlagEffect effect)
        {
            _OpinionFlagEffectList.Add(effect);

            IPreTurnUpdateableOpinionFlagEffect preTurnHandler =
                effect as IPreTurnUpdateableOpinionFlagEffect;

            if (preTurnHandler != null)
                _PreTurnHandlerList.Add(preTurnHandler);
        }

        public void RemoveOpinionFlagEffect(IOpinionFlagEffect effect)
        {
            // The pre-turn list is touched only when the effect was actually in the main list, so
            // removing an unknown effect does nothing.
            if (_OpinionFlagEffectList.Remove(effect))
            {
                IPreTurnUpdateableOpinionFlagEffect preTurnHandler =
                    effect as IPreTurnUpdateableOpinionFlagEffect;

                if (preTurnHandler != null)
                    _PreTurnHandlerList.Remove(preTurnHandler);
            }
        }

        private List<IPreTurnUpdateableOpinionFlagEffect> _PreTurnHandlerList =
            new List<IPreTurnUpdateableOpinionFlagEffect>();

        public void PreTurn()
        {
            // Walking from the end means that if a handler removes itself during its PreTurn, the
            // entries not yet visited keep their indices.
            for (int i = _PreTurnHandlerList.Count - 1; i >= 0; i--)
                _PreTurnHandlerList[i].PreTurn();
        }
    }
}
