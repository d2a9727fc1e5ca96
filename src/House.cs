/*
 * Models a house: its name, flag, home system, legal and acting heads, members and council seats,
 * along with a timestamped history of those values. Each setter for name, flag, heads, home system
 * or a council seat records a HouseSnapshot at the galaxy's current time, and the AtTime getters
 * read that history back. The member, living-member and head lists are kept in step by the add,
 * remove and head setters, while Loaded builds the unpersisted state. Names are hidden unless the
 * house is visible or visibility is forced.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine
{
	internal class House : Entity,
        IHouseDataAccess,
        IPersistable,
        ITextAppendable
	{
        /// <summary>
        /// Matches the two head slots, legal and acting, that HeadList can hold; AppendHeads
        /// reserves room by the same factor.
        /// </summary>
        public const int MaxHeads = 2;
        public const int MaxExpectedMembers = 512;

        [PersistableProperty]
        public StarSystem HomeSystem { get; private set; }

        [PersistableProperty]
        public WorldTime HomeSystem_LastModifiedTime { get; private set; }

        [PersistableProperty]
        public Character LegalHead { get; private set; }

        [PersistableProperty]
        public WorldTime LegalHead_LastModifiedTime { get; private set; }

        [PersistableProperty]
        public HouseFlag Flag { get; private set; }

        /// <summary>
        /// Resolved in Loaded and not persisted; the name getters depend on it.
        /// </summary>
        VisibilityDom Visibility;

        /// <summary>
        /// Use - SetActingHead()
        /// </summary>
        [PersistableField]
        private Character _ActingHead;
        /// <summary>
        /// The acting head is reachable only through IHouseDataAccess; GetActingHead in
        /// HouseExtensions reads it that way.
        /// </summary>
        Character IHouseDataAccess.ActingHead { get { return _ActingHead; } }

        PooledEnumeratorList<Character> _MemberList;
        public IList<Character> MemberList { get { return _MemberList.AsReadOnly(); } }

        /// <summary>
        /// Not persisted. Loaded builds it from the members who are alive, and AddMember,
        /// RemoveMember and MemberDied then keep it in step.
        /// </summary>
        PooledEnumeratorList<Character> _LivingMemberList;
        public IList<Character> LivingMemberList { get { return _LivingMemberList.AsReadOnly(); } }
        /// <summary>
        /// Holds the non-null legal and acting heads; built in Loaded and updated by the two head
        /// setters.
        /// </summary>
        PooledEnumeratorList<Character> _HeadList;
        public IList<Character> HeadList { get { return _HeadList.AsReadOnly(); } }

        /// <summary>
        /// Save and load go through this property. The setter wraps the loaded members in a new
        /// list, from which Loaded then derives the living list.
        /// </summary>
        [PersistableProperty]
        IEnumerable<Character> MemberList_Persistence { get { return _MemberList; } set { _MemberList = new PooledEnumeratorList<Character>(value); } }

        [PersistableField]
        string Name;

        /// <summary>
        /// Not persisted and reset to empty by Loaded; the null checks below guard against the set
        /// not existing yet.
        /// </summary>
        HashSet<string> ProcessTagSet;

        [PersistableField]
        internal SnapshotCollection<HouseSnapshot> SnapshotCollection;

        /// <summary>
        /// One slot per house role, indexed by the role's integer value.
        /// </summary>
        [PersistableField]
        PersistableList<Character> CouncilMemberList;


        internal House(Game game)
            : base(game)
        {
            Flag = new HouseFlag(game.Random);
            _MemberList = new PooledEnumeratorList<Character>();
            CouncilMemberList = new PersistableList<Character>();
            // Adds one null slot for each role so CouncilMemberList[(int)role] is in range from
            // the start; with four roles, for example, indices 0 to 3 are valid.
            foreach (var role in RolesDom.GetRoles())
            {
                this.CouncilMemberList.Add(null);
            }

            SnapshotCollection = new SnapshotCollection<HouseSnapshot>(true);

            // Gives the history an entry from the moment of creation, holding the still-empty
            // name, heads and home system. The time comes from Game.Galaxy, so the galaxy must
            // exist before a house is built.
            this.TakeHistoricalSnapshot();

            // The unpersisted state is derived once the persisted fields above are in place.
            Loaded();
        }

        public override string ToString()
        {
            // With no name set, the legal head and home system stand in, e.g. "Unnamed House
            // {head},{system}", with empty braces for nulls.
            string name = string.IsNullOrEmpty(Name) ? "Unnamed House {" + LegalHead?.ToString() + "},{" + HomeSystem?.ToString() + "}" : Name;
            return name;
        }

        internal override void Loaded()
        {
            Visibility = Game.Domains.Get<VisibilityDom>();

            ProcessTagSet = new HashSet<string>();

            // Only members alive at this point enter the living list.
            _LivingMemberList = new PooledEnumeratorList<Character>(_MemberList.Where(m => m.IsAlive()));

            _HeadList = new PooledEnumeratorList<Character>();
            // Null heads are skipped, so the list ends with zero, one or two entries.
            if (LegalHead != null) _HeadList.Add(LegalHead);
            if (_ActingHead != null) _HeadList.Add(_ActingHead);
        }

        public string GetName(bool forceVisibility = false)
        {
            if (forceVisibility || Visibility.IsVisible(this))
            {
                return Name;
            }
            else
            {
                return "an unknown house";
            }
        }

        /// <summary>
        /// Visibility is judged on the house as it is now, but the name comes from the snapshot for
        /// atTime, which is passed on unchanged.
        /// </summary>
        public string GetNameAtTime(bool forceVisibility, WorldTime atTime)
        {
            if (forceVisibility || Visibility.IsVisible(this))
            {
                return SnapshotCollection.GetAtTime(atTime).Name;
            }
            else
            {
                return "an unknown house";
            }
        }

        /// <summary>
        /// Only the name change records a snapshot, through SetName; the flag is assigned directly.
        /// </summary>
        public void CopyNameAndFlagFrom(House house)
        {
            Flag = house.Flag;
            ((IHouseDataAccess)this).SetName(house.Name);
        }


        public void SetFlag(HouseFlag flag)
        {
            this.Flag = flag;
            this.TakeHistoricalSnapshot();
        }

        void ITextAppendable.AppendTo(LazyText text, TextContext context)
        {
            // A null AtTime means the present; otherwise the name recorded for that time is shown.
            // Either way, the text links to this house's view.
            if (context.AtTime == null)
            {
                text.Append(PooledTextElement.Get(this.GetName(context.ForceVisibility), Game.ViewManager.GetView<HouseView>(this)));
            }
            else
            {
                text.Append(PooledTextElement.Get(this.GetNameAtTime(context.ForceVisibility, context.AtTime), Game.ViewManager.GetView<HouseView>(this)));
            }
        }

        void IHouseDataAccess.SetName(string name)
        {
            Name = name;
            this.TakeHistoricalSnapshot();
        }

        internal void SetProcessTag(string tag)
        {
            if (ProcessTagSet != null)
            {
                ProcessTagSet.Add(tag);
            }
        }

        internal void ClearProcessTag(string tag)
        {
            if (ProcessTagSet != null)
            {
                ProcessTagSet.Remove(tag);
            }
        }

        internal bool HasProcessTag(string tag)
        {
            return ProcessTagSet != null && ProcessTagSet.Contains(tag);
        }

        /// <summary>
        /// The old legal head leaves HeadList before the new one is added, and a null character
        /// just empties the slot. Both the change time and the snapshot use the galaxy's current
        /// time.
        /// </summary>
        void IHouseDataAccess.SetLegalHead(Character character)
        {
            _HeadList.Remove(LegalHead);
            if (character != null) _HeadList.Add(character);

            LegalHead = character;
            this.LegalHead_LastModifiedTime = Game.Galaxy.CurrentTime;
            this.TakeHistoricalSnapshot();
        }

        internal Character GetLegalHeadAtTime(WorldTime atTime)
        {
            return SnapshotCollection.GetAtTime(atTime).LegalHead;
        }

        /// <summary>
        /// Works like SetLegalHead, but no last-modified time is kept for the acting head.
        /// </summary>
        void IHouseDataAccess.SetActingHead(Character character)
        {
            _HeadList.Remove(_ActingHead);
            if (character != null) _HeadList.Add(character);

            _ActingHead = character;
            this.TakeHistoricalSnapshot();
        }

        internal Character GetActingHeadAtTime(WorldTime atTime)
        {
            return SnapshotCollection.GetAtTime(atTime).ActingHead;
        }

        void IHouseDataAccess.SetHomeSystem(StarSystem starSystem)
        {
            this.HomeSystem = starSystem;
            HomeSystem_LastModifiedTime = Game.Galaxy.CurrentTime;
            this.TakeHistoricalSnapshot();
        }

        internal StarSystem GetHomeSystemAtTime(WorldTime atTime)
        {
            // A null time means the present, so the current home system is returned without
            // consulting the history.
            if (atTime == null) return HomeSystem;
            return SnapshotCollection.GetAtTime(atTime).HomeSystem;
        }

        /// <summary>
        /// A member who is already dead joins MemberList only.
        /// </summary>
        void IHouseDataAccess.AddMember(Character character)
        {
            _MemberList.Add(character);
            if (character.IsAlive())
            {
                _LivingMemberList.Add(character);
            }
        }

        /// <summary>
        /// A dead character is not looked for in the living list; MemberDied is what removes a
        /// member from that list on death.
        /// </summary>
        void IHouseDataAccess.RemoveMember(Character character)
        {
            this._MemberList.Remove(character);
            if (character.IsAlive())
            {
                _LivingMemberList.Remove(character);
            }
        }

        Character IHouseDataAccess.GetCouncilMember(HouseRole role)
        {
            return CouncilMemberList[(int)role];
        }

        void IHouseDataAccess.SetCouncilMember(Character character, HouseRole role)
        {
            this.CouncilMemberList[(int)role] = character;

            this.TakeHistoricalSnapshot();
        }

        /// <summary>
        /// The character stays in MemberList, and no snapshot is taken.
        /// </summary>
        public void MemberDied(Character character)
        {
            _LivingMemberList.Remove(character);
        }

        internal Character GetCouncilMemberAtTime(HouseRole role, WorldTime atTime)
        {
            return SnapshotCollection.GetAtTime(atTime).CouncilMemberList[(int)role];
        }

        private void TakeHistoricalSnapshot()
        {
            this.SnapshotCollection.AddAtTime(this.Game.Galaxy.CurrentTime, new HouseSnapshot(this));
        }

        /// <summary>
        /// Captures name, heads, home system and council seats but not the flag, so SetFlag records
        /// a snapshot that lacks the flag itself.
        /// </summary>
        internal class HouseSnapshot : IPersistable
        {
            [PersistableProperty]
            public StarSystem HomeSystem { get; private set; }

            [PersistableProperty]
            public Character LegalHead { get; private set; }

            [PersistableProperty]
            public Character ActingHead { get; private set; }

            [PersistableProperty]
            public string Name { get; private set; }

            [PersistableProperty]
            public PersistableList<Character> CouncilMemberList { get; private set; }

            public HouseSnapshot(House house)
            {
                HomeSystem = house.HomeSystem;

                LegalHead = house.LegalHead;

                ActingHead = house._ActingHead;

                Name = house.Name;

                // Builds a new list object from the house's seats, so SetCouncilMember, which
                // assigns into the house's own list, does not write into this snapshot's list.
                CouncilMemberList = new PersistableList<Character>(house.CouncilMemberList);
            }

            public override string ToString()
            {
                return "{" + HomeSystem?.ToString() + "},{" + LegalHead?.ToString() + "},{" + ActingHead?.ToString() + "},{"+Name+"}";
            }
        }
    }
}
