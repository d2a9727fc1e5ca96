/*
 * Keeps the persisted list of characters a house holds under arrest. CharacterArrest adds and
 * removes entries as it arrests, transfers and frees. This component frees or hands over its
 * prisoners when the house is disabled, becomes Noble, or is merged into another house. Outside
 * code sees only the read-only ArrestedCharacterList view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components {
    [AttachOnEnable(typeof(House))]
    [Before(typeof(Core.HouseCore))]
    internal class HouseArrest : HouseComponent, IPersistable, 
                                                    IEntityEventSubscriber<HouseTypeChangedEventArgs>,
                                                    IEntityEventSubscriber<HouseMergePreEventArgs> {

        /// <summary>
        /// Persistence goes through this property, and its setter copies the loaded sequence into a
        /// fresh list.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<Character> ArrestedCharacterList_Persistence {
            get { return _ArrestedCharacterList; }
            set { _ArrestedCharacterList = new List<Character>(value); }
        }

        private List<Character> _ArrestedCharacterList;

        public IList<Character> ArrestedCharacterList { get; private set; }

        public override void OnAttach() {
            base.OnAttach();

            // Keeps a list that is already assigned and otherwise starts empty; the read-only view
            // wraps that same list, so later adds and removes show through it.
            if (_ArrestedCharacterList == null) _ArrestedCharacterList = new List<Character>();
            ArrestedCharacterList = _ArrestedCharacterList.AsReadOnly();
        }

        public override void OnStart() {
            House.Get<HouseTypeChangedEvent>().Subscribe(this);
            House.Get<HouseMergePreEvent>().Subscribe(this);
        }

        public override void OnDisable() {
            base.OnDisable();

            // Walks backwards because each Free calls RemoveArrested on this same list.
            for (int i = _ArrestedCharacterList.Count - 1; i >= 0; i--) {
                _ArrestedCharacterList[i].Get<CharacterArrest>().Free(null);
            }
        }

        void IEntityEventSubscriber<HouseTypeChangedEventArgs>.HandleEvent(DomainComponentModel.Entity entity, HouseTypeChangedEventArgs eventArgs) {
            if (eventArgs.NewHouseType == HouseType.Noble) {
                //Free all arrested characters if the house is succesorless.
                for (int i = _ArrestedCharacterList.Count - 1; i >= 0; i--) {
                    _ArrestedCharacterList[i].Get<CharacterArrest>().Free(null);
                }
            }
        }

        void IEntityEventSubscriber<HouseMergePreEventArgs>.HandleEvent(DomainComponentModel.Entity entity, HouseMergePreEventArgs eventArgs) {
            // Acts only when this house is the one merged away. Prisoners belonging to the master
            // house are freed; the rest move to the master house, which Transfer does only if that
            // house is ruling.
            if (eventArgs.OtherHouse == House) {
                for (int i = _ArrestedCharacterList.Count - 1; i >= 0; i--) {
                    if (_ArrestedCharacterList[i].House == eventArgs.MasterHouse) {
                        _ArrestedCharacterList[i].Get<CharacterArrest>().Free(null);
                    //Some characters may be in the house being merged into if it used to be a part of it.
                    } else {
                        _ArrestedCharacterList[i].Get<CharacterArrest>().Transfer(eventArgs.MasterHouse);
                    }
                }
            }
        }
        
        public void AddArrested(Character victim) {
            // Duplicates are ignored, and RemoveArrested below does nothing for a character that
            // is not listed.
            if (!_ArrestedCharacterList.Contains(victim)) {
                _ArrestedCharacterList.Add(victim);
            }
        }

        public void RemoveArrested(Character victim) {
            _ArrestedCharacterList.Remove(victim);
        }
        
    }
}
