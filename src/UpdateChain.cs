using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine
{
	/// <summary>
	/// This class is persistable and is associated with a single visible update
	/// </summary>
    class UpdateChain : IPersistable, IEventUpdateReference
    {
        private XList<EventUpdate> _UpdateList;

		public IList<EventUpdate> UpdateList
		{
			get
			{
				if (_UpdateList != null)
				{
					// The wrapper is read-only, so callers cannot bypass AddUpdate and leave
					// references or back-links out of step.
					return _UpdateList.AsReadOnlyReuse();
				}
				else
				{
					return null;
				}
			}
		}

		[PersistableProperty]
		private IEnumerable<EventUpdate> UpdateListPersistence
		{
			get { return _UpdateList; }
			// Rebuilds the list on load; update references and back-links are not restored here,
			// only the contents.
			set { _UpdateList = new XList<EventUpdate>(value); }
		}

		/// <summary>
		/// One scratch list per thread, so concurrent trims on different threads do not share it;
		/// it is never reentrant on one thread.
		/// </summary>
		[ThreadStatic]
		private static XList<EventUpdate> VisibleSubtreeList;

        public void AddUpdate(EventUpdate update)
        {
            if(update != null)
            {
                if(_UpdateList == null)
                {
                    _UpdateList = new XList<EventUpdate>();
                }
                // Adding the reference before the list entry means the update never sees itself
                // with zero references while joining the chain.
                update.AddReference(this);//Do this first so the update doesn't consider itself dead upon being added to the chain
                _UpdateList.Add(update);
                update.SetUpdateChainLocal(this);
            }
        }

		/// <summary>
		/// This requires a SubjectIndex player character!
		/// The update chain will be trimmed so that it only references sub-trees to which
		/// the player character is completely visible (regardless of other characters,
		/// or more complicated scenarios - if it can see the event at all it can see the
		/// whole event).  Candidly that means that either all of an event chain is there,
		/// or none of it.
		/// </summary>
		public void TrimToPlayerCharacter()
		{
			if (VisibleSubtreeList == null)
			{
				VisibleSubtreeList = new XList<EventUpdate>();
			}

			VisibleSubtreeList.Clear();

			// Assumes the chain already holds updates; a chain never added to has a null list and
			// this throws.
			for(int i = 0; i < _UpdateList.Count; i++)
			{
				_UpdateList[i].ChopIntoFullyVisibleSubtrees(VisibleSubtreeList);
			}

			// Clear must run after chopping, because releasing references first could let the
			// original updates treat themselves as dead.
			Clear();

			for (int i = 0; i < VisibleSubtreeList.Count; i++)
			{
				// Each surviving subtree goes back through AddUpdate so it gains this chain's
				// reference and back-link.
				AddUpdate(VisibleSubtreeList[i]);
			}
		}

		private void Clear()
		{
			if (_UpdateList != null)
			{
				for (int i = 0; i < _UpdateList.Count; i++)
				{
					// Releases the reference and back-link per update so each one tracks only the
					// chains that still hold it.
					_UpdateList[i].RemoveReference(this);
					_UpdateList[i].SetUpdateChainLocal(null);
				}
				_UpdateList.Clear();
			}
		}

		public bool IsAlive()
		{
			// A chain is alive only while it holds at least one update; an empty list after
			// trimming means nothing was visible.
			return _UpdateList.Count > 0;
		}
    }
}
