/*
 * Keeps UI settings that are saved with the game: a quickbar of entity slots and a string-keyed
 * set of boolean flags. The constructor fills the quickbar with NumQuickbarSlots nulls and creates
 * an empty flag dictionary. Initialize restores the Game reference and recreates the flag
 * dictionary if it is null. Slots store the Entity behind an EntityView, and the game's
 * ViewManager turns it back into a view when the slot is read.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Views.Views;

namespace Telmetra.StarDynasties.Engine
{
    public class PersistentUISettings : IInitializable, IPersistable
    {
        public int NumQuickbarSlots = 8;
        Game Game;

        List<Entity> QuickbarList;

        [PersistableField("0.9.16.0d2")]
        PersistableDictionary<string, bool> PersistedFlags;

        [PersistableProperty]
        IEnumerable<Entity> QuickbarList_Persistence
        {
            get { return this.QuickbarList; }
            set { this.QuickbarList = new List<Entity>(value); }
        }

        public PersistentUISettings(Game game)
        {
            this.Game = game;

            this.PersistedFlags = new PersistableDictionary<string, bool>();

            this.QuickbarList = new List<Entity>();
            // Pre-filling with nulls makes each index from 0 to NumQuickbarSlots - 1 assignable,
            // since SetQuickbarSlot writes by index and never appends.
            for (int i = 0; i < NumQuickbarSlots; i++)
                this.QuickbarList.Add(null);
        }

        void IInitializable.Initialize(Game game)
        {
            this.Game = game;

            if(this.PersistedFlags == null)
                this.PersistedFlags = new PersistableDictionary<string, bool>();
        }

        public void SetQuickbarSlot(int slot, EntityView entityView)
        {
            if(entityView == null)
            {
                this.QuickbarList[slot] = null;
                return;
            }
            this.QuickbarList[slot] = entityView.Entity;
        }

        public EntityView GetQuickbarSlot(int slot)
        {
            return this.Game.ViewManager.GetEntityView(this.QuickbarList[slot]);
        }

        public bool IsTrue(string key)
        {
            bool flag;
            // An absent key leaves flag at false, so keys that were never set read as false.
            this.PersistedFlags.TryGetValue(key, out flag);

            return flag;
        }

        public void Set(string key, bool value)
        {
            this.PersistedFlags[key] = value;
        }
    }
}
