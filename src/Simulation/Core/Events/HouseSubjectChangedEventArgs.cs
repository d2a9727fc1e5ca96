/*
 * Pooled payload telling a master house that one house became, or stopped being, its subject. Get
 * checks both houses for null before it takes a pooled instance. It then fills the houses and the
 * kind of change. OnRelease runs the base release and clears the two house references.
 */
using Telmetra.StarDynasties.Engine.Memory;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    class HouseSubjectChangedEventArgs : DisposablePooledObject
    {
        public static HouseSubjectChangedEventArgs Get(House house, House subjectHouse, ChangeType change)
        {
            // Both checks run before the pool is touched, so a throwing call takes no instance.
            if (house == null)
                throw new ArgumentNullException("house");
            if (subjectHouse == null)
                throw new ArgumentNullException("subjectHouse");

            HouseSubjectChangedEventArgs eventArgs = Get<HouseSubjectChangedEventArgs>(() => new HouseSubjectChangedEventArgs(), 128);
            eventArgs.House = house;
            eventArgs.SubjectHouse = subjectHouse;
            eventArgs.Change = change;
            return eventArgs;
        }

        public House House { get; private set; }
        public House SubjectHouse { get; private set; }
        public ChangeType Change { get; private set; }

        private HouseSubjectChangedEventArgs()
        {

        }

        /// <summary>
        /// Change is not reset, since every Get sets it again.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();

            House = null;
            SubjectHouse = null;
        }

        /// <summary>
        /// HouseMasterChangedEvent sends BecomeSubject to the new master and NoLongerSubject to the
        /// previous one.
        /// </summary>
        public enum ChangeType
        {
            BecomeSubject,
            NoLongerSubject
        }
    }
}
