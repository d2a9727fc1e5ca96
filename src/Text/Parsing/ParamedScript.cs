/*
 * Pairs raw script text, rather than a key, with positional values and appends its parsed form,
 * exposing the values as parameters "0", "1" and so on. Unlike ParamedKeyedScript, null values are
 * kept, so later values stay at their own positions.
 */
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Text.Parsing {
    /// <summary>
    /// Structure that associates the text of a script with the parameters needed to parse it.
    /// </summary>
    internal class ParamedScript : IPersistableTextAppendable, IInitializable {
        [PersistableField]
        private string Script;

        private Game Game;
        private List<object> ValueList;

        [PersistableProperty]
        private IEnumerable<object> ValuePersistence {
            get { return ValueList; }
            set { ValueList = new List<object>(value); }
        }

        public ParamedScript(Game game, string script, params object[] values) {
            Game = game;
            Script = script;
            ValueList = values.ToList();
        }

        /// <summary>
        /// Game is not persisted and must be set here after loading, before appending.
        /// </summary>
        public void Initialize(Game game) {
            Game = game;
        }

        void ITextAppendable.AppendTo(LazyText text, TextContext context) {
            using (PooledDictionary<string, object> pd = PooledDictionary<string, object>.Get()) {
                for (int i = 0; i < ValueList.Count; i++) {
                    // Keys are indices as strings, matching sections such as {0}.
                    pd[i.ToString()] = ValueList[i];
                }
                Game.ParsingManager.AppendParsedText(Script, pd, context, text);
            }
        }
    }
}
