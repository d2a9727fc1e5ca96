/*
 * Compiles scripts, caches them and appends their output to LazyText. A script is given either as
 * raw text, cached by that text, or as a key resolved through Parameters.GetString, cached by the
 * key. The key cache is cleared on the first keyed call after OnCreatorPackLibraryReloaded. Named
 * delegates are stored here, and ParsingHelper registers its own during construction. The
 * convenience overloads put up to four named arguments into a per-thread reusable dictionary and
 * clear it afterwards. One lock guards both caches and every script run.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Text.Parsing
{
	/// <summary>
	/// Manager class for all available parsers.
	/// </summary>
	internal class ParsingManager
	{
		/// <summary>
		/// One dictionary per thread, reused by the overloads that take named arguments. Each call
		/// clears it in a finally block, so entries don't carry over to the next call on that
		/// thread.
		/// </summary>
		[ThreadStatic]
		private static Dictionary<string, object> ReusableDictionary;
		private readonly Dictionary<string, Delegate> DelegateMap = new Dictionary<string, Delegate>();
		/// <summary>
		/// Compiled scripts keyed by parameter key. The whole map is dropped when the flush flag is
		/// set.
		/// </summary>
		private readonly Dictionary<string, CompiledScript> KeyCompiledScriptMap = new Dictionary<string, CompiledScript>();
		/// <summary>
		/// Compiled scripts keyed by the script text itself. Entries are only ever added, never
		/// removed.
		/// </summary>
		private readonly Dictionary<string, CompiledScript> CompiledScriptMap = new Dictionary<string, CompiledScript>();
		/// <summary>
		/// Shared empty argument set for keyed calls that pass no parameters.
		/// </summary>
		private readonly Dictionary<string, object> EmptyDictionary = new Dictionary<string, object>();
		private object ThreadLock = new object();
		private readonly Game Game;
		public readonly ParsingHelper Helper;
		/// <summary>
		/// Set by OnCreatorPackLibraryReloaded. The next keyed lookup clears KeyCompiledScriptMap
		/// under the lock, so each key is resolved again to its current string.
		/// </summary>
		private bool FlushKeyParserMapBeforeNextUse; 
		public ParsingManager(Game game)
		{
			Game = game;
			FlushKeyParserMapBeforeNextUse = false;

			Helper = new ParsingHelper(Game);
			// Must run after Helper is assigned, because the helper registers its delegates
			// through AddDelegate on this instance.
			Helper.AddDelegates(this);
		}
		public void AddDelegate(string name, Delegate d)
		{
			// Indexer assignment, so registering a name twice replaces the earlier delegate
			// instead of throwing.
			DelegateMap[name] = d;
		}
		public Delegate GetDelegate(string name)
		{
			Delegate result;
			// Leaves result null for an unknown name rather than throwing.
			DelegateMap.TryGetValue(name, out result);

			return result;
		}
		public LazyText AppendParsedText(string script, Dictionary<string, object> parameterDictionary, TextContext context, LazyText text = null)
		{
			if (text == null)
			{
				text = LazyText.Get();
			}

			CompiledScript parser;
			// Lookup, compile and insert happen together under the lock, so two threads cannot
			// both compile the same text and race to store it.
			lock (ThreadLock)
			{
				if (CompiledScriptMap.TryGetValue(script, out parser) == false)
				{
					parser = new CompiledScript(this, script);
					CompiledScriptMap[script] = parser;
				}
			}

			// Runs under the same lock as the caches, so only one script executes at a time on
			// this manager.
			AppendParsedSafe(parser, text, parameterDictionary, context);

			return text;
		}
		public LazyText AppendParsedText(string script, Dictionary<string, object> parameterDictionary, LazyText text = null)
		{
			return AppendParsedText(script, parameterDictionary, TextContext.Default, text);
		}
		public LazyText AppendParsedText(string script, string param, object value, LazyText text = null)
		{
			Dictionary<string, object> dict;
			if (ReusableDictionary != null)
			{
				dict = ReusableDictionary;
			}
			else
			{
				dict = new Dictionary<string, object>();
				ReusableDictionary = dict;
			}

			if (param != null)
			{
				dict[param] = value;
			}

			try
			{
				return AppendParsedText(script, dict, text);
			}
			finally
			{
				// Cleared even when parsing throws, so the next call on this thread starts with an
				// empty dictionary.
				dict.Clear();
			}
		}
		public LazyText AppendParsedText(string script, string paramA, object valueA, string paramB, object valueB, LazyText text = null)
		{
			Dictionary<string, object> dict;
			if (ReusableDictionary != null)
			{
				dict = ReusableDictionary;
			}
			else
			{
				dict = new Dictionary<string, object>();
				ReusableDictionary = dict;
			}

			// A null name drops its value. A repeated name keeps the later one, so ("a", 1, "a",
			// 2) passes a = 2.
			if (paramA != null)
			{
				dict[paramA] = valueA;
			}
			if (paramB != null)
			{
				dict[paramB] = valueB;
			}

			try
			{
				return AppendParsedText(script, dict, text);
			}
			finally
			{
				dict.Clear();
			}
		}
		public LazyText AppendParsedTextByKey(string scriptKey, Dictionary<string, object> parameterDictionary, TextContext context, LazyText text = null)
		{
			if (text == null)
			{
				text = LazyText.Get();
			}

			CompiledScript parser;
			lock (ThreadLock)
			{
				if (FlushKeyParserMapBeforeNextUse)
				{
					FlushKeyParserMapBeforeNextUse = false;
					KeyCompiledScriptMap.Clear();
				}

				if (KeyCompiledScriptMap.TryGetValue(scriptKey, out parser) == false)
				{
					// Resolves the key to script text, with null as the default when the key is
					// not found.
					parser = new CompiledScript(this, Parameters.GetString(scriptKey, null));
					KeyCompiledScriptMap[scriptKey] = parser;
				}
			}

			AppendParsedSafe(parser, text, parameterDictionary, context);

			return text;
		}
		public LazyText AppendParsedTextByKey(string scriptKey, Dictionary<string, object> parameterDictionary, LazyText text = null)
		{
			return AppendParsedTextByKey(scriptKey, parameterDictionary, TextContext.Default, text);
		}
		public LazyText AppendParsedTextByKey(string scriptKey, LazyText text = null)
		{
			return AppendParsedTextByKey(scriptKey, EmptyDictionary, text);
		}
		public LazyText AppendParsedTextByKey(string scriptKey, string param, object value, LazyText text = null)
		{
			Dictionary<string, object> dict;
			if (ReusableDictionary != null)
			{
				dict = ReusableDictionary;
			}
			else
			{
				dict = new Dictionary<string, object>();
				ReusableDictionary = dict;
			}

			if (param != null)
			{
				dict[param] = value;
			}

			try
			{
				return AppendParsedTextByKey(scriptKey, dict, text);
			}
			finally
			{
				dict.Clear();
			}
		}
		public LazyText AppendParsedTextByKey(string scriptKey, string paramA, object valueA, string paramB, object valueB, LazyText text = null)
		{
			Dictionary<string, object> dict;
			if (ReusableDictionary != null)
			{
				dict = ReusableDictionary;
			}
			else
			{
				dict = new Dictionary<string, object>();
				ReusableDictionary = dict;
			}

			if (paramA != null)
			{
				dict[paramA] = valueA;
			}
			if (paramB != null)
			{
				dict[paramB] = valueB;
			}

			try
			{
				return AppendParsedTextByKey(scriptKey, dict, text);
			}
			finally
			{
				dict.Clear();
			}
		}
		public LazyText AppendParsedTextByKey(string scriptKey, string paramA, object valueA, string paramB, object valueB, string paramC, object valueC, LazyText text = null)
		{
			Dictionary<string, object> dict;
			if (ReusableDictionary != null)
			{
				dict = ReusableDictionary;
			}
			else
			{
				dict = new Dictionary<string, object>();
				ReusableDictionary = dict;
			}

			if (paramA != null)
			{
				dict[paramA] = valueA;
			}
			if (paramB != null)
			{
				dict[paramB] = valueB;
			}
			if (paramC != null)
			{
				dict[paramC] = valueC;
			}

			try
			{
				return AppendParsedTextByKey(scriptKey, dict, text);
			}
			finally
			{
				dict.Clear();
			}
		}
		public LazyText AppendParsedTextByKey(string scriptKey, string paramA, object valueA, string paramB, object valueB, string paramC, object valueC, string paramD, object valueD, LazyText text = null)
		{
			Dictionary<string, object> dict;
			if (ReusableDictionary != null)
			{
				dict = ReusableDictionary;
			}
			else
			{
				dict = new Dictionary<string, object>();
				ReusableDictionary = dict;
			}

			if (paramA != null)
			{
				dict[paramA] = valueA;
			}
			if (paramB != null)
			{
				dict[paramB] = valueB;
			}
			if (paramC != null)
			{
				dict[paramC] = valueC;
			}
			if (paramD != null)
			{
				dict[paramD] = valueD;
			}

			try
			{
				return AppendParsedTextByKey(scriptKey, dict, text);
			}
			finally
			{
				dict.Clear();
			}
		}
		public void OnCreatorPackLibraryReloaded()
		{
			// Only sets the flag, and the key cache is emptied on the next keyed call. Scripts
			// cached by text are left in place.
			FlushKeyParserMapBeforeNextUse = true;
		}
		private void AppendParsedSafe(CompiledScript script, LazyText text, Dictionary<string, object> parameterDictionary, TextContext textContext)
		{
			lock (ThreadLock)
			{
				script.AppendParsed(text, parameterDictionary, textContext);
			}
		}
	}
}
