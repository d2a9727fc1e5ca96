/*
 * Holds a script key and its parameters as a pooled, persistable text fragment. AppendTo has the
 * game's ParsingManager parse the text for that key, with those parameters, into a LazyText. Get
 * takes an instance from the pool, sets Game and the key, and copies in the dictionary's entries.
 * OnRelease clears Game and the parameters before the instance is reused, and because Game is not
 * persisted, Initialize supplies it.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Text.Parsing
{
    class ParamedKeyedScriptNamed : DisposablePooledObject, IInitializable, IPersistable, IPersistableTextAppendable
    {
        [PersistableField]
        string ScriptKey;

        public static ParamedKeyedScriptNamed Get(Game game, string scriptKey, Dictionary<string, object> dict)
        {
            ParamedKeyedScriptNamed paramedKeyedScriptNamed = DisposablePooledObject
                .Get(() => new ParamedKeyedScriptNamed(), 128);
            paramedKeyedScriptNamed.Game = game;
            paramedKeyedScriptNamed.ScriptKey = scriptKey;
            paramedKeyedScriptNamed.Params.AddFromDictionary(dict);
            return paramedKeyedScriptNamed;
        }

        protected Game Game { get; private set; }

        [PersistableField]
        readonly PersistableDictionary<string, object> Params = new PersistableDictionary<string, object>();

        ParamedKeyedScriptNamed()
        {}

        protected override void OnRelease()
        {
            this.Game = null;
            this.Params.Clear();
        }

        void IInitializable.Initialize(Game game)
        {
            this.Game = game;
        }

        public void AppendTo(LazyText text, TextContext context)
        {
            // Needs Game to have been set by Get or Initialize; after OnRelease it is null.
            this.Game.ParsingManager.AppendParsedTextByKey(this.ScriptKey, this.Params, context, text);
        }
    }
}
