/*
 * Holds a text key plus up to five positional values. When appended to text, it parses the script
 * found under that key with those values exposed as parameters "0" to "4". Instances come from a
 * pool via Get and are reset in OnRelease. The key and values are persisted and Game is not, so
 * IInitializable.Initialize must set Game before appending.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Text.Parsing {
    /// <summary>
    /// Structure that associates the key for a text file with the parameters needed to parse it.
    /// </summary>
    internal class ParamedKeyedScript : DisposablePooledObject, IInitializable, IPersistable, IPersistableTextAppendable {
        [PersistableField]
        private string ScriptKey;

        public static ParamedKeyedScript Get(Game game, string scriptKey, object val0, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            if (val0 == null) {
                throw new System.ArgumentNullException("val0");
            }
            // Takes a pooled instance, or creates one through the factory.
            ParamedKeyedScript kScript = Get(() => new ParamedKeyedScript(), 128);
            kScript.InitializeParamedKeyedScript(game, scriptKey, val0, val1, val2, val3, val4);
            return kScript;
        }

        [PersistableProperty]
        private IEnumerable<object> ValuePersistence {
            get { return ValueList; }
            // Replaces the values with a new list copied from the enumerable.
            set { ValueList = new List<object>(value); }
        }

        protected Game Game {
            get;
            private set;
        }
        private List<object> ValueList = new List<object>();

        protected ParamedKeyedScript() {
        }

        public ParamedKeyedScript(Game game, string scriptKey, object val0, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            InitializeParamedKeyedScript(game, scriptKey, val0, val1, val2, val3, val4);
        }

        /// <summary>
        /// Storing stops at the first null, so (a, null, c) keeps only a and a script reading {2}
        /// gets null; with a null val0 the list stays empty.
        /// </summary>
        protected void InitializeParamedKeyedScript(Game game, string scriptKey, object val0, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            Game = game;
            ScriptKey = scriptKey;
            if (val0 == null) {
                return;
            }
            ValueList.Add(val0);
            if (val1 == null) {
                return;
            }
            ValueList.Add(val1);
            if (val2 == null) {
                return;
            }
            ValueList.Add(val2);
            if (val3 == null) {
                return;
            }
            ValueList.Add(val3);
            if (val4 == null) {
                return;
            }
            ValueList.Add(val4);
        }

        public override string ToString() {
            // Without Game nothing can be parsed, so the base text is returned.
            if (Game == null) {
                return base.ToString();
            }
            using (LazyText lt = LazyText.Get(this)) {
                return lt.ToString();
            }
        }

        protected override void OnRelease() {
            base.OnRelease();
            // Cleared because InitializeParamedKeyedScript appends to the list and a reused
            // instance must start empty.
            ValueList.Clear();
            Game = null;
        }

        void IInitializable.Initialize(Game game) {
            Game = game;
        }

        void ITextAppendable.AppendTo(LazyText text, TextContext context) {
            using (PooledDictionary<string, object> pd = PooledDictionary<string, object>.Get()) {
                for (int i = 0; i < ValueList.Count; i++) {
                    // Value i is stored under its index as a string, so a bare section like {1}
                    // resolves to ValueList[1] through GetParameter.
                    pd[i.ToString()] = ValueList[i];
                }
                // The pooled dictionary is disposed as soon as this call returns.
                Game.ParsingManager.AppendParsedTextByKey(ScriptKey, pd, context, text);
            }
        }
    }
}
