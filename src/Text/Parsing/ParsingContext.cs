using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Text.Parsing {

    /// <summary>
    /// Struct that holds data to be fed to all text-parsing functions. Should not be saved, as the CompiledScript
    /// also holds a reference to the Parameter Dictionary, and that will quickly become outdated if this is held for
    /// any appreciable length of time.
    /// </summary>
    internal struct ParsingContext {
        /// <summary>
        /// The script whose current run owns any LazyText this context hands out.
        /// </summary>
        private readonly CompiledScript CompiledScript;

        public readonly Dictionary<string, object> ParameterDictionary;
        public readonly TextContext TextContext;

        public bool ForceVisibility {
            get { return TextContext.ForceVisibility; }
        }

        public WorldTime AtTime {
            get { return TextContext.AtTime; }
        }

        /// <summary>
        /// Built afresh for each AppendParsed call. Being a struct, it is copied into every
        /// function that takes it.
        /// </summary>
        public ParsingContext(CompiledScript compiledScript, Dictionary<string, object> parameterDictionary, TextContext textContext) {
            CompiledScript = compiledScript;
            ParameterDictionary = parameterDictionary;
            TextContext = textContext;
        }

        /// <summary>
        /// Gets a <code>LazyText</code> that will be released when the containing <code>ParsingContext</code> is released.
        /// </summary>
        public LazyText GetLazyText() {
            return CompiledScript.GetLazyText();
        }
    }
}
