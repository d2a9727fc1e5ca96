/*
 * Keeps, for one character, the houses that character is investigating. The list lives in a
 * private XList: saving and loading reach it through a persistable enumerable property, and other
 * code gets a read-only view. StartInvestigation and EndInvestigation change only this side of the
 * link, while each house's HouseInvestigation component holds the other side. The integrity check
 * reports any house on this list that does not also list the character. When the component is
 * disabled, every investigation is ended through the house's HouseInvestigation.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components
{
    /// <summary>
    /// Records who a character is investigating
    /// </summary>
    [AttachOnEnable(typeof(Character), false)]
    [DetachOnDisable(true)]
    internal class CharacterInvestigation
        : Engine.DomainComponentModel.CharacterComponent, IPersistable, Diagnostics.IIntegrityChecker
    {

        #region Saving/Loading

        /// <summary>
        /// The houses this characters is investigating on
        /// </summary>
        public System.Collections.Generic.IList<House> InvestigatingHouseList
        {
            get
            {
                // Callers get a read-only wrapper, so the list can change only through
                // StartInvestigation, EndInvestigation and loading.
                return _InvestigatingHouseList.AsReadOnlyReuse();
            }
        }
        [PersistableProperty]
        private System.Collections.Generic.IEnumerable<House> InvestigatingHouseListPersistence
        {
            get
            {
                return _InvestigatingHouseList;
            }
            set
            {
                // Loading appends to the current list instead of replacing it, so houses already
                // present stay ahead of the loaded ones.
                _InvestigatingHouseList.AddRange(value);
            }
        }

        #endregion

        public override void OnDisable()
        {
            // Index 0 is always re-read, so the loop ends only when EndInvestigationOn causes this
            // house to be removed from this list, by way of EndInvestigation.
            while (_InvestigatingHouseList.Count > 0)
                _InvestigatingHouseList[0].Get<HouseInvestigation>().EndInvestigationOn(this.Character);
        }

        void Diagnostics.IIntegrityChecker.IntegrityCheck(Diagnostics.IntegrityReport report)
        {
            for (int i = 0; i < _InvestigatingHouseList.Count; i++)
            {
                var house = _InvestigatingHouseList[i];
                // Each house on this list must also see this character as investigated; one
                // failure is added per house that does not.
                if (!house.Get<HouseInvestigation>().IsBeingInvestigated(this.Character))
                    report.AddFailure(this.Character + " tracks themselves as being investigated by " + house + " but the latter does not track the same");
            }
        }

        /// <summary>
        /// Starts investigating the given house
        /// </summary>
        public void StartInvestigation(House investigatingHouse)
        {
            // A repeated start for the same house is ignored, so this method never adds a house
            // twice.
            if (!_InvestigatingHouseList.Contains(investigatingHouse))
                _InvestigatingHouseList.Add(investigatingHouse);
        }

        /// <summary>
        /// Stop investigating the given house (if we are)
        /// </summary>
        public void EndInvestigation(House investigatingHouse)
        {
            // Removing a house that is not on the list leaves the list unchanged.
            _InvestigatingHouseList.Remove(investigatingHouse);
        }

        private Utility.XList<House> _InvestigatingHouseList = new Utility.XList<House>();
    }
}
