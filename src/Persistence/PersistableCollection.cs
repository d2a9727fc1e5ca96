/*
 * Collections that persist their contents as plain sequences through private marked properties.
 * The dictionary and hash set only store the sequences read, and fill themselves in OnRetrieved
 * once the whole graph is loaded; the list adds its items at once.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Persistence {
    public class
        PersistableDictionary<T, U> : Dictionary<T, U>, IPersistable, IRetrievedHandler
    {
        /// <summary>
        /// Filled by the property setters during reading; used only by OnRetrieved.
        /// </summary>
        IEnumerable<T> _RetrievedKeys;
        IEnumerable<U> _RetrievedValues;

        public PersistableDictionary() : base() { }
        public PersistableDictionary(IDictionary<T, U> dictionary) : base(dictionary) { }
        public PersistableDictionary(int capacity) : base(capacity) { }

        /// <summary>
        /// Keys and values are written as two separate sequences and paired up again by position.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<T> PersistableKeyInterface {
            get { return Keys; }
            set { _RetrievedKeys = value; }
        }

        [PersistableProperty]
        private IEnumerable<U> PersistableValueInterface {
            get { return Values; }
            set { _RetrievedValues = value; }
        }

        public void OnRetrieved() {
            using (IEnumerator<T> keyEnumerator = _RetrievedKeys.GetEnumerator())
            using (IEnumerator<U> valueEnumerator = _RetrievedValues.GetEnumerator()) {
                // Stops at the end of the shorter sequence; a duplicate key makes Add throw.
                while (keyEnumerator.MoveNext() && valueEnumerator.MoveNext()) {
                    Add(keyEnumerator.Current, valueEnumerator.Current);
                }
            }
        }
    }

    public class
        PersistableHashSet<T> : HashSet<T>, IPersistable, IRetrievedHandler
    {
        IEnumerable<T> _RetrievedValues;

        public PersistableHashSet() : base() { }
        public PersistableHashSet(IEnumerable<T> collection) : base(collection) { }

        [PersistableProperty]
        private IEnumerable<T> PersistableValueInterface {
            get { return this; }
            // Items are kept here and added only after all objects are loaded, so items that are
            // persistable objects are hashed with their contents read.
            set { _RetrievedValues = value; }
        }

        public void OnRetrieved() {
            foreach (T v in _RetrievedValues)
                Add(v);
        }
    }

    public class PersistableList<T> : List<T>, IPersistable
    {
        public PersistableList() : base() { }
        public PersistableList(IEnumerable<T> collection) : base(collection) { }

        [PersistableProperty]
        private IEnumerable<T> CollectionPersistence
        {
            get { return this; }
            // The list adds items straight away, since it does not hash them.
            set { AddRange(value); }
        }
    }
}
