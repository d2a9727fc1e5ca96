/*
 * Turns a script string into alternating literal text and brace-delimited function sections,
 * compiles it once on first use, and replays it on each call to AppendParsed. BuildCache splits
 * the string with a brace regex into FixedElementList and DynamicElementList. Build turns each
 * section into an Expression tree whose leaves are delegates registered with ParsingManager,
 * quoted literals, or parameter lookups. AppendParsed interleaves the two lists into the target
 * text, evaluating each Expression against a ParsingContext. It then disposes the LazyText objects
 * that delegates obtained through GetLazyText during that run.
 */
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Telmetra.StarDynasties.Engine.Text.Parsing {
    /// <summary>
    /// Object that stores precomputed structures for the script
    /// </summary>
    internal class CompiledScript {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CompiledScript));
        /// <summary>
        /// The match is non-greedy and does not nest, so in "a {x} b {y}" it matches "{x}" and
        /// "{y}" separately, with group 1 holding the inner text; a closing brace inside a section
        /// ends the match at that brace.
        /// </summary>
        private static readonly Regex FunctionSectionRegex = new Regex(@"{(.*?)}", RegexOptions.Singleline);
        /// <summary>
        /// Substituted when AppendParsed receives null parameters, so GetParameter always has a
        /// dictionary to read; nothing in this class writes to it.
        /// </summary>
        private static readonly Dictionary<string, object> EmptyParameterDictionary = new Dictionary<string, object>(0);
        private const int NumDefaultFixedElements = 8;
        private const int NumDefaultDynamicElements = 8;
        private const int NumDefaultIntermediateLazyTexts = 16;

        private readonly ParsingManager ParsingManager;
        private readonly string ScriptString;
        /// <summary>
        /// True for the duration of AppendParsed. A reentrant call on this same script returns at
        /// once and appends nothing, so the shared lists and the argument buffers of each
        /// Expression are not overwritten mid-run.
        /// </summary>
        private bool IsExecuting;
        private bool IsCacheValid;
        /// <summary>
        /// Entry i is the literal text before section i, or null when section i starts right where
        /// the previous one ended. One extra trailing entry may hold the text after the last
        /// section, so the count equals DynamicElementList.Count or exceeds it by one.
        /// </summary>
        private List<SimpleTextElement> FixedElementList = new List<SimpleTextElement>(NumDefaultFixedElements);
        private List<Expression> DynamicElementList = new List<Expression>(NumDefaultDynamicElements);
        private List<LazyText> IntermediateLazyTexts = new List<LazyText>(NumDefaultIntermediateLazyTexts);

        public CompiledScript(ParsingManager parsingManager, string scriptString) {
            ParsingManager = parsingManager;
            ScriptString = scriptString;
        }

        public void AppendParsed(LazyText text, Dictionary<string, object> parameterDictionary, TextContext textContext) {
            // An empty script appends nothing and never builds the cache.
            if (IsExecuting || string.IsNullOrEmpty(ScriptString)) {
                return;
            }
            IsExecuting = true;

            // The cache is built lazily on the first call and reused afterwards, since
            // ScriptString cannot change.
            if (!IsCacheValid) {
                BuildCache();
            }
            if (parameterDictionary == null) {
                parameterDictionary = EmptyParameterDictionary;
            }

            ParsingContext parsingContext = new ParsingContext(this, parameterDictionary, textContext);
            // Dynamic element i is emitted right after fixed element i. Example: "Hi {name}!"
            // gives fixed ["Hi ", "!"] and dynamic [name], producing "Hi ", then the value, then
            // "!".
            for (int i = 0; i < FixedElementList.Count; i++) {
                if (FixedElementList[i] != null) {
                    text.Append(FixedElementList[i]);
                }
                if (i < DynamicElementList.Count) {
                    try {
                        // Each section has its own try, so one failing section writes its error
                        // message and stack trace inline and the remaining sections still render.
                        object result = DynamicElementList[i].Invoke(parsingContext);
                        if (result == null) {
                            // A null result shows as a visible marker; wrapping a section in the
                            // registered SilentNull function turns null into an empty string
                            // instead.
                            text.Append("[NULL]");
                        }
                        else {
                            text.Append(result, textContext);
                        }
                    } catch (Exception e) {
                        text.Append("[Parse Error: ").Append(e.Message).Append(Environment.NewLine).Append(e.StackTrace).Append("]");
                    }
                }
            }
            // Disposal waits until every section has been appended, because results from delegates
            // such as concat or Up are these same LazyText objects.
            ReleaseIntermediateLazyTexts();

            IsExecuting = false;
        }

        /// <summary>
        /// Gets a <code>LazyText</code> that will be released when the containing <code>ParsingContext</code> is released.
        /// </summary>
        public LazyText GetLazyText() {
            LazyText lt = LazyText.Get();
            // Tracked so the object is disposed at the end of the current AppendParsed run;
            // callers must not keep it past that run.
            IntermediateLazyTexts.Add(lt);
            return lt;
        }

        /// <summary>
        /// Builds up a compact structure of delegates to be implemented.
        /// 
        /// The basics of the structure constructed is as follows:
        /// We go through the script, acquiring chunks of text with no parameters.
        /// The lazy-texted version of that text is a FixedElement.
        /// We then parse the script's "abstraction function," obtaining an Expression.
        /// 
        /// Parsing of the Expression is complicated. For now, we imagine that the user wishes to place a literal string at
        /// that point in the script. We construct the expression with the proper delegate.
        /// 
        /// If the user wishes to pass an argument, then the structure of the Expression will reflect that as well.
        /// </summary>
        private void BuildCache() {
            int prevIndex = 0;
            MatchCollection funcMatches = FunctionSectionRegex.Matches(ScriptString);
            for (int i = 0; i < funcMatches.Count; i++) {
                Match match = funcMatches[i];
                // A null placeholder keeps FixedElementList index-aligned with DynamicElementList
                // when a section starts the script or follows another directly, e.g. "{a}{b}"
                // gives fixed [null, null] and dynamic [a, b].
                if (match.Index > prevIndex) {
                    FixedElementList.Add(new SimpleTextElement(ScriptString.Substring(prevIndex, match.Index - prevIndex)));
                }
                else {
                    FixedElementList.Add(null);
                }
                prevIndex = match.Index + match.Length;

                DynamicElementList.Add(Build(match.Groups[1].Value));
            }
            if (prevIndex < ScriptString.Length) {
                FixedElementList.Add(new SimpleTextElement(ScriptString.Substring(prevIndex)));
            }

            IsCacheValid = true;
        }

        /// <summary>
        /// Constructs an expression from the text of a single script function section.
        /// </summary>
        private Expression Build(string tokenString) {
            Expression expression = new Expression();
            tokenString = tokenString.Trim();
            bool isQuotedLiteral = tokenString.Length >= 2 && tokenString[0] == '\"' && tokenString[tokenString.Length - 1] == '\"';
            // Quoted tokens skip the parenthesis search, so a literal such as "\"(x)\"" is not
            // taken as a call.
            int argListStart = isQuotedLiteral ? -1 : tokenString.IndexOf('(');
            if (argListStart == -1) {
                // Without an argument list, resolution order is: a registered delegate of that
                // exact name, then empty → null, then quoted → the unquoted constant, and
                // otherwise a parameter lookup by name, e.g. "0" reads the value stored under key
                // "0".
                expression.FunctionDelegate = ParsingManager.GetDelegate(tokenString);
                if (expression.FunctionDelegate == null) {
                    if (tokenString.Length == 0) {
                        expression.FunctionDelegate = new Func<object>(() => null);
                    }
                    else if (tokenString.Length >= 2 && tokenString[0] == '\"' && tokenString[tokenString.Length - 1] == '\"') {
                        string finalTokenString = tokenString.Substring(1, tokenString.Length - 2);
                        expression.FunctionDelegate = new Func<string>(() => finalTokenString);
                    }
                    else {
                        // The lookup runs on every invocation against that run's dictionary; a
                        // missing key yields null, which AppendParsed renders as "[NULL]".
                        expression.FunctionDelegate = new Func<ParsingContext, object>((pc) => GetParameter(pc, tokenString));
                    }
                }
            } else {
                string functionName = tokenString.Substring(0, argListStart);
                expression.FunctionDelegate = ParsingManager.GetDelegate(functionName);
                if (expression.FunctionDelegate == null) {
                    // With an unknown function name the whole call evaluates to null and its
                    // arguments are never parsed.
                    expression.FunctionDelegate = new Func<object>(() => null);
                } else {
                    // "name(a, b, c)" -> ["a", "b", "c"] 
                    int parenDepth = 0;
                    int subExpStart = argListStart + 1;
                    bool inString = false;
                    // Splits arguments at top-level commas, skipping anything inside quotes.
                    // Example: "if(x, f(a, b), \"c, d\")" yields "x", " f(a, b)" and " \"c, d\"",
                    // each trimmed and built recursively. Text after the matching ')' is ignored,
                    // and if no ')' is found the last argument is not added.
                    for (int i = subExpStart; i < tokenString.Length; i++) {
                        // Ignore everything inside quotes.
                        if (tokenString[i] == '"') {
                            inString = !inString;
                            continue;
                        }
                        if (inString) {
                            continue;
                        }

                        // Increment paren depth on new paren
                        if (tokenString[i] == '(') {
                            parenDepth++;
                        }
                        // A comma at the top level ends an argument
                        if (tokenString[i] == ',' && parenDepth == 0) {
                            expression.AddSubExpression(Build(tokenString.Substring(subExpStart, i - subExpStart)));
                            subExpStart = i + 1;
                        }
                        // If we hit a close paren before balanced
                        if (tokenString[i] == ')') {
                            parenDepth--;
                            if (parenDepth < 0) {
                                // An empty list such as "f()" adds no sub-expression.
                                if (i - subExpStart > 0) {
                                    expression.AddSubExpression(Build(tokenString.Substring(subExpStart, i - subExpStart)));
                                }
                                break;
                            }
                        }
                    }
                }
            }
            ParameterInfo[] argTypes = expression.FunctionDelegate.Method.GetParameters();
            expression.NumParameters = argTypes.Length;
            // A leading ParsingContext parameter is supplied by Invoke rather than by script
            // arguments, so in "concat(a, b)" a and b fill the second and third parameters.
            expression.FirstParamIsContext = argTypes.Length > 0 && argTypes[0].ParameterType == typeof(ParsingContext);

            return expression;
        }

        /// <summary>
        /// Retrieve a parameter
        /// </summary>
        private object GetParameter(ParsingContext context, string name) {
            object result = null;
            if (context.ParameterDictionary != null) {
                context.ParameterDictionary.TryGetValue(name, out result);
            }
            return result;
        }

        /// <summary>
        /// Release of intermediate lazy texts used to construct dynamic calls to other text files.
        /// </summary>
        private void ReleaseIntermediateLazyTexts() {
            for (int i = 0; i < IntermediateLazyTexts.Count; i++) {
                IntermediateLazyTexts[i].Dispose();
            }
            IntermediateLazyTexts.Clear();
        }

        /// <summary>
        /// One node of a compiled call: the delegate plus the sub-expressions that produce its
        /// arguments.
        /// </summary>
        private class Expression {
            /// <summary>
            /// Allocated once per node and reused on every invocation.
            /// </summary>
            private object[] ArgumentArr;

            public int NumParameters;
            public Delegate FunctionDelegate;

            public List<Expression> SubExpressionList;
            public bool FirstParamIsContext;

            public void AddSubExpression(Expression exp) {
                SubExpressionList = SubExpressionList ?? new List<Expression>();
                SubExpressionList.Add(exp);
            }

            public object Invoke(ParsingContext parsingContext) {
                if (ArgumentArr == null) {
                    ArgumentArr = new object[NumParameters];
                }

                if (FirstParamIsContext) {
                    ArgumentArr[0] = parsingContext;
                }

                if (SubExpressionList != null) {
                    int offset = FirstParamIsContext ? 1 : 0;
                    // The upper bound is the smaller of the parameter count and the number of
                    // supplied slots. Extra script arguments are ignored and missing trailing ones
                    // stay null: with NumParameters 4, a context and 2 sub-expressions fill slots
                    // 1 and 2, leaving slot 3 null.
                    for (int i = Math.Min(NumParameters, SubExpressionList.Count + (FirstParamIsContext ? 1 : 0)), j = offset; j < i; j++) {
                        ArgumentArr[j] = SubExpressionList[j - offset].Invoke(parsingContext);
                    }
                }
                
                // Arguments bind by position; a type mismatch throws, and AppendParsed catches it.
                object result = FunctionDelegate.DynamicInvoke(ArgumentArr);
                // Cleared so the buffer holds no references between runs.
                Array.Clear(ArgumentArr, 0, ArgumentArr.Length);
                return result;
            }
        }
    }
}
