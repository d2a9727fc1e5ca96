/*
 * Holds one pooled, persistable piece of update text: a script key naming a text entry, plus up to
 * five positional parameters stored under the keys "0" to "4". Get takes a record from the pool,
 * binds it to a game and fills the parameters, skipping nulls. AppendTo later resolves the key to
 * text and renders it with those parameters. OnRelease empties the parameters when the record goes
 * back to the pool. Parameters are saved as a position-ordered list with null gaps and rebuilt
 * into the dictionary on load.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator
{

    internal class EventUpdateChangeRecord : DisposablePooledObject, IInitializable, ITextAppendable, IPersistable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EventUpdateChangeRecord));
        private static readonly bool IsTraceDebugLogging = false;

        private Game Game;

        [PersistableField]
        private string ScriptKey;
        /// <summary>
        /// Keyed by the decimal position string, so the persistence property can probe "0", "1" and
        /// so on in order; a position whose argument was null has no entry.
        /// </summary>
        private Dictionary<string, object> Params = new Dictionary<string, object>();

        [ThreadStatic]
        private List<object> ParamsPersistenceList;

        public static EventUpdateChangeRecord Get(
            Game game,
            string scriptKey,
            object param0 = null,
            object param1 = null,
            object param2 = null,
            object param3 = null,
            object param4 = null)
        {
            // Both null and empty keys are rejected, each with ArgumentNullException.
            if (String.IsNullOrEmpty(scriptKey))
            {
                throw new ArgumentNullException("scriptKey");
            }

            var newRecord =
                DisposablePooledObject.Get<EventUpdateChangeRecord>(() => new EventUpdateChangeRecord(), 128);

            ((IInitializable)newRecord).Initialize(game);

            // A recycled record takes the new key and game here, replacing whatever its previous
            // use left behind.
            newRecord.ScriptKey = scriptKey;

            // This is purely a convenience...  If you change the number of 
            //  parameters passed in...update the below code.
            if (param0 != null)
            {
                newRecord.Params["0"] = param0;
            }

            if (param1 != null)
            {
                newRecord.Params["1"] = param1;
            }

            if (param2 != null)
            {
                newRecord.Params["2"] = param2;
            }

            if (param3 != null)
            {
                newRecord.Params["3"] = param3;
            }

            if (param4 != null)
            {
                newRecord.Params["4"] = param4;
            }

            return newRecord;
        }

        private EventUpdateChangeRecord()
        {
        }
        #region ToString
        public override string ToString()
        {
            return
                (IsInPool ? "InPool, " : "InUse, ") +
                ScriptKey + ", {" +
                Params.ToDebugString() + "}";
        }
        #endregion

        [PersistableProperty]
        IEnumerable<object> ParamsPersistence
        {
            get
            {
                if (ParamsPersistenceList == null)
                {
                    ParamsPersistenceList = new List<object>();
                }

                ParamsPersistenceList.Clear();

                int i = 0;
                int found = 0;
                do
                {
                    object returnedUnused;
                    // Reading stops once every parameter has been added; a missing index is
                    // persisted as null so later parameters keep their positions.
                    if (found == Params.Count)
                    {
                        break;
                    }

                    if (Params.TryGetValue(i.ToString(), out returnedUnused))
                    {
                        found++;
                    }

                    // returnedUnused is null when the lookup fails, and that null fills the gap.
                    // Example: Params {"0": a, "2": c} reads as [a, null, c], and the loop stops
                    // at i = 3 once found reaches 2.
                    ParamsPersistenceList.Add(returnedUnused);

                    i++;
                } while (true);

                return ParamsPersistenceList;
            }
            set
            {
                // A fresh dictionary replaces the old one. Nulls are skipped but still advance i,
                // so [a, null, c] loads back as {"0": a, "2": c}, the same shape the getter wrote.
                Params = new Dictionary<string, object>();

                int i = 0;
                foreach (var v in value)
                {
                    if (v != null)
                    {
                        Params[i.ToString()] = v;
                    }
                    i++;
                }
            }
        }

        #region Overloads
        #region Pool
        protected override void OnRelease()
        {
            if (IsTraceDebugLogging)
                Log.Debug("Releasing {" + ToString() + "} to pool");

            // Only the parameters are cleared here; ScriptKey and Game are replaced by the next
            // Get.
            Params.Clear();
        }
        #endregion
        #endregion

        #region Implementations

        #region IInitializable
        void IInitializable.Initialize(Game game)
        {
            Game = game;
        }
        #endregion

        #region ITextAppendable
        void ITextAppendable.AppendTo(LazyText text, TextContext context)
        {
            // The script key selects the text through Parameters.GetString, and Params is handed
            // over as the lookup table for its substitutions, which are written into text under
            // the given context.
            Game.ParsingManager.AppendParsedText(Parameters.GetString(ScriptKey), Params, context, text);
        }
        #endregion

        #endregion
    }
}
