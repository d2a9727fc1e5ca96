/*
 * Holds per-system rebellion state: a list of named risk change events, saved through a
 * persistable property, plus a turn hook that may start a rebellion. A turn only counts once the
 * unrest tutorial has been shown, the rebellion lock is open and the system is populated. On such
 * a turn, a random roll against SystemRebellionDom.GetProb decides whether SystemRebellionDom.Do
 * runs. OnAttach must run first to fetch the domains and make sure the list exists.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion
{
    [AttachOnCreate(typeof(StarSystem), false)]
    class SystemRebellionComponent : StarSystemComponent, IPreTurnEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IDebugActionFactory, IPersistable, ITrimmable
    {
        [PersistableProperty]
        private IEnumerable<RebellionRiskChangeEvent> ChangeEventPersistence
        {
            get { return _ChangeEventList; }
            // Loading copies the saved events into a fresh list rather than keeping the given
            // sequence.
            set { _ChangeEventList = new XList<RebellionRiskChangeEvent>(value); }
        }
        private XList<RebellionRiskChangeEvent> _ChangeEventList;
        public IList<RebellionRiskChangeEvent> ChangeEventList
        {
            get
            {
                // Callers get a read-only view; changes go through AddEvent, RemoveAllEvents and
                // Trim.
                return _ChangeEventList.AsReadOnlyReuse();
            }
        }

        public const float NeverAt = 0.0005f;

        AdvisorTutorial.TutorialDom TutorialDom;
        SystemRebellionDom SystemRebellionDom;

        public override void OnAttach()
        {
            TutorialDom = Game.Domains.Get<AdvisorTutorial.TutorialDom>();
            SystemRebellionDom = Game.Domains.Get<SystemRebellionDom>();

            // Creates an empty list only if none was set, so events already assigned through the
            // persistence property are kept.
            if (_ChangeEventList == null)
            {
                _ChangeEventList = new XList<RebellionRiskChangeEvent>();
            }
        }

        public void PreTurnEvent()
        {
            if (TutorialDom.WasShown<Unrest.UnrestTutorial>()
                && Game.TutorialStateManager.IsUnlocked(TutorialLock.SystemRebellion)
                && StarSystem.IsPopulated()
                && Game.Random.NextDouble() < SystemRebellionDom.GetProb(StarSystem))
            {
                SystemRebellionDom.Do(StarSystem, true);
            }
        }

        public void Trim()
        {
            for (int i = 0; i < _ChangeEventList.Count; ++i)
            {
                if (_ChangeEventList[i].IsFinished)
                {
                    _ChangeEventList[i].Dispose();
                    _ChangeEventList.RemoveAt(i);
                    // Stepping back keeps the element shifted into slot i from being skipped;
                    // finished events are disposed before removal.
                    --i;
                }
            }
        }

        public IEnumerable<DebugAction> GetDebugActions()
        {
            if (StarSystem.Faction != null)
            {
                yield return new DebugAction(
                        "Politics: Noble Rebellion", () => SystemRebellionDom.Do(StarSystem, true));
            }
        }

        public void AddEvent(string name, float probability, float absDecayPerTick)
        {
            // Formats the change as a signed whole percent: 0.02 becomes "+2", -0.05 becomes "-5"
            // and zero becomes "0".
            var probabilityString = (probability * 100).ToString("+#.;-#.;0");
            Game.Events.AddChangeRecord("Politics.SystemRebellion.AddRiskRecord", StarSystem, probabilityString);
            _ChangeEventList.Add(RebellionRiskChangeEvent.Get(Game, name, StarSystem, probability, absDecayPerTick));
        }

        public void RemoveAllEvents(string name)
        {
            for (int i = 0; i < _ChangeEventList.Count; ++i)
            {
                // Removes every event with a matching name; the index steps back after each
                // removal, as in Trim.
                if (_ChangeEventList[i].Name == name)
                {
                    _ChangeEventList.RemoveAt(i);
                    --i;
                }
            }
        }
    }
}
