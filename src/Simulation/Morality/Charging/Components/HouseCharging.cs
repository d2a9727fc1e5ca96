/*
 * Holds the charges a house is responsible for executing. JusticeCharge drops its entry through
 * RemoveJusticeCharge and reads the list when it cascades not-avenged emotions.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components {

    [AttachOnCreate(typeof(House), false)]
    class HouseCharging : HouseComponent, IPersistable {

        public HouseCharging() {
            JusticeChargeList = new PooledEnumeratorList<JusticeCharge>();
        }

        private PooledEnumeratorList<JusticeCharge> JusticeChargeList;

        #region ChargeResponsibleForList
        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and removals.
        /// </summary>
        public IList<JusticeCharge> ChargeResponsibleForList {
            get { return JusticeChargeList; }
        }

        [PersistableProperty]
        private IEnumerable<JusticeCharge> ChargesResponsibleFor_Persistence {
            get { return JusticeChargeList; }
            // Loading rebuilds the pooled list from the persisted sequence.
            set { JusticeChargeList = new PooledEnumeratorList<JusticeCharge>(value); }
        }
        #endregion

        public void AddJusticeCharge(JusticeCharge charge) {
            JusticeChargeList.Add(charge);
        }

        public void RemoveJusticeCharge(JusticeCharge charge) {
            JusticeChargeList.Remove(charge);
        }
    }

}
