/*
 * Collects a piece of display text from mixed values without rendering it right away. Rich pieces,
 * meaning those carrying an image, a context object or nested sub-text, are kept as separate
 * elements. Plain text is buffered in a pooled TextBuilder and only becomes a pooled element when
 * a rich element must follow it or when the element list or string is requested. Instances are
 * leased from a shared pool through Get and go back through Dispose, which also gives back this
 * instance's references on the pooled elements it holds. Appending another LazyText shares its
 * rich elements by raising their reference counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Text
{
    public class LazyText : IDisposable
    {
        /// <summary>
        /// Shared pool every instance is leased from; the private constructor is reached only
        /// through this factory.
        /// </summary>
        private static SimpleSafePool<LazyText> Pool = new SimpleSafePool<LazyText>(() => new LazyText(), 128, true);

        /// <summary>
        /// Hands out one shared empty instance, replacing it with a fresh lease once it has been
        /// disposed or appended to, so text a caller wrote into it does not reach later callers.
        /// The replaced instance is not disposed here.
        /// </summary>
        public static LazyText Empty {
            get {
                if (_Empty.IsInPool || !_Empty.IsEmpty) {
                    _Empty = Get();
                }

                return _Empty;
            }
        }

        /// <summary>
        /// Initialized by calling Get, which uses Pool; static field initializers run in the order
        /// written, so Pool has to stay declared above this field.
        /// </summary>
        private static LazyText _Empty = Get();

        /// <summary>
        /// Leases an instance and gives it a fresh element list, since Dispose releases and nulls
        /// the previous one. It then appends the arguments through the nine-argument Append, so
        /// appending stops at the first null after arg0. Example: Get("a", null, "b") holds only
        /// "a", while Get(null, "b") holds "b".
        /// </summary>
        public static LazyText Get(object arg0 = null,
            object arg1 = null,
            object arg2 = null,
            object arg3 = null,
            object arg4 = null,
            object arg5 = null,
            object arg6 = null,
            object arg7 = null,
            object arg8 = null)
        {
            var returnVal = Pool.Get();
            // Cleared so that the next Dispose actually releases this lease.
            returnVal.IsInPool = false;

            returnVal.TextElementList = PooledList<ITextElement>.Get(4);
            return returnVal.Append(arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8);
        }

        /// <summary>
        /// Flushed elements in display order; null while the instance sits in the pool.
        /// </summary>
        private PooledList<ITextElement> TextElementList;
        /// <summary>
        /// Pending plain text not yet turned into an element, created on the first plain append and
        /// reused after each flush.
        /// </summary>
        private TextBuilder CurrentTextElement;

        /// <summary>
        /// Flushes first so that pending text appears as the last element; callers get a read-only
        /// view and cannot change the list.
        /// </summary>
        public IList<ITextElement> ElementList {
            get {
                FlushCurrentTextElement();
                return TextElementList.AsReadOnly();
            }
        }

        /// <summary>
        /// Checks both places text can live; a buffer that was flushed and cleared counts as empty.
        /// </summary>
        public bool IsEmpty {
            get {
                return TextElementList.Count == 0 && (CurrentTextElement == null || CurrentTextElement.Length == 0);
            }
        }

        /// <summary>
        /// Guards Dispose against running twice on the same lease.
        /// </summary>
        private bool IsInPool;

        private LazyText()
        {
        }

        /// <summary>
        /// Flattens to a string by concatenating only each element's Text, so images, context
        /// objects and sub-text add nothing beyond that text. The flush changes the element list as
        /// a side effect. On a disposed instance the buffer is null, so nothing is flushed, and the
        /// null check makes the result an empty string.
        /// </summary>
        public override string ToString()
        {
            FlushCurrentTextElement();

            using (var output = TextBuilder.Get()) {
                if (TextElementList != null) {
                    for (int i = 0; i < TextElementList.Count; i++) {
                        output.Append(TextElementList[i].Text);
                    }
                }

                return output.ToString();
            }
        }

        /// <summary>
        /// Gives back the reference each pooled element received when it entered this list, so
        /// elements shared with other instances survive until their last holder lets go. Elements
        /// of other ITextElement types are simply dropped. The list and buffer then go back to
        /// their pools, and this instance goes back to its own.
        /// </summary>
        public void Dispose()
        {
            if (!IsInPool) {
                IsInPool = true;

                for (int i = 0; i < TextElementList.Count; i++) {
                    var disposable = TextElementList[i] as PooledTextElement;
                    if (disposable != null) {
                        disposable.DecrementReferencesAndDispose();
                    }
                }

                // Nulled after release so this instance keeps no reference to a list the pool may
                // lease again.
                TextElementList.Dispose();
                TextElementList = null;

                if (CurrentTextElement != null) {
                    CurrentTextElement.Dispose();
                    CurrentTextElement = null;
                }

                Pool.Release(this);
            }
        }

        /// <summary>
        /// Each primitive overload creates the buffer on first use and writes straight into it, so
        /// the value stays plain text.
        /// </summary>
        public LazyText Append(char value)
        {
            if (CurrentTextElement == null) {
                CurrentTextElement = TextBuilder.Get();
            }

            CurrentTextElement.Append(value);

            return this;
        }

        public LazyText Append(int value)
        {
            if (CurrentTextElement == null) {
                CurrentTextElement = TextBuilder.Get();
            }

            CurrentTextElement.Append(value);
            return this;
        }

        /// <summary>
        /// maxDecimalPlaces defaults to 5 here, whereas the formatted extension methods default it
        /// to 0.
        /// </summary>
        public LazyText Append(float value, int maxDecimalPlaces = 5)
        {
            if (CurrentTextElement == null) {
                CurrentTextElement = TextBuilder.Get();
            }

            CurrentTextElement.Append(value, maxDecimalPlaces);
            return this;
        }

        public LazyText Append(float value, int maxDecimalPlaces, int padToSize)
        {
            if (CurrentTextElement == null) {
                CurrentTextElement = TextBuilder.Get();
            }

            CurrentTextElement.Append(value, maxDecimalPlaces, padToSize);
            return this;
        }

        /// <summary>
        /// Null or empty strings return early without allocating a buffer.
        /// </summary>
        public LazyText Append(string value)
        {
            if (value != null && value.Length > 0) {
                if (CurrentTextElement == null) {
                    CurrentTextElement = TextBuilder.Get();
                }

                CurrentTextElement.Append(value);
            }


            return this;
        }

        public LazyText Append(TextBuilder value)
        {
            if (value != null && value.Length > 0) {
                if (CurrentTextElement == null) {
                    CurrentTextElement = TextBuilder.Get();
                }

                CurrentTextElement.Append(value);
            }

            return this;
        }

        /// <summary>
        /// Rich elements of the other instance are shared through Append(ITextElement), which
        /// raises their reference counts. Its plain elements and its pending buffer are copied as
        /// text into this buffer. The other instance is read but not flushed or changed, and it
        /// stays owned by the caller.
        /// </summary>
        public LazyText Append(LazyText otherLazyText)
        {
            if (otherLazyText != null) {
                for (int i = 0; i < otherLazyText.TextElementList.Count; i++) {
                    this.Append(otherLazyText.TextElementList[i]);
                }

                if (otherLazyText.CurrentTextElement != null && otherLazyText.CurrentTextElement.Length > 0) {
                    if (CurrentTextElement == null) {
                        CurrentTextElement = TextBuilder.Get();
                    }

                    CurrentTextElement.Append(otherLazyText.CurrentTextElement);
                }
            }

            return this;
        }

        public LazyText Append(ITextAppendable appendable, TextContext textContext)
        {
            if (appendable != null) {
                appendable.AppendTo(this, textContext);
            }

            return this;
        }

        public LazyText Append(ITextAppendable appendable)
        {
            return this.Append(appendable, TextContext.Default);
        }

        /// <summary>
        /// Elements with no sub-text, context object or image are reduced to their text and merged
        /// into the buffer, so adjacent plain text ends up as one element. Other elements flush the
        /// buffer first to keep order and are stored as they are. Example: appending "a", then a
        /// tooltip element, then "c" leaves ["a", tooltip] in the list and "c" in the buffer.
        /// </summary>
        public LazyText Append(ITextElement value)
        {
            if (value != null) {
                if (value.SubText == null && value.ContextObject == null && value.Image == null) {
                    if (CurrentTextElement == null) {
                        CurrentTextElement = TextBuilder.Get();
                    }

                    CurrentTextElement.Append(value.Text);
                } else {
                    FlushCurrentTextElement();
                    TextElementList.Add(value);

                    var disposable = value as PooledTextElement;
                    if (disposable != null) {
                        // This instance now co-owns the element, and Dispose gives the reference
                        // back.
                        disposable.IncrementReferences();
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Each item goes through Append(object) with the default context.
        /// </summary>
        public LazyText Append(IList value)
        {
            if (value != null) {
                for (int i = 0; i < value.Count; i++) {
                    this.Append(value[i]);
                }
            }

            return this;
        }

        /// <summary>
        /// Lists take the indexed path; other sequences are enumerated once.
        /// </summary>
        public LazyText Append(IEnumerable value)
        {
            if (value != null) {
                IList valueList = value as IList;
                if (valueList != null) {
                    this.Append(valueList);
                } else {
                    foreach (var valueItem in value) {
                        if (valueItem != null) {
                            this.Append(valueItem);
                        }
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Checks run from the most specific type to the least. Strings are caught before the
        /// IEnumerable check so they are not appended character by character. An object that is
        /// both ITextAppendable and ITextElement is appended through AppendTo. List and sequence
        /// items are appended with the default context rather than textContext. Anything unmatched,
        /// such as a boxed double, falls back to its ToString().
        /// </summary>
        public LazyText Append(object value, TextContext textContext)
        {
            if (value != null) {
                if (value is char) {
                    return this.Append((char)value);
                }

                if (value is int) {
                    return this.Append((int)value);
                }

                if (value is float) {
                    return this.Append((float)value);
                }

                string valueString = value as string;
                if (valueString != null) {
                    return this.Append(valueString);
                }

                TextBuilder valueTextBuilder = value as TextBuilder;
                if (valueTextBuilder != null) {
                    return this.Append(valueTextBuilder);
                }

                LazyText valueLazyText = value as LazyText;
                if (valueLazyText != null) {
                    return this.Append(valueLazyText);
                }

                ITextAppendable valueITextAppendable = value as ITextAppendable;
                if (valueITextAppendable != null) {
                    return this.Append(valueITextAppendable, textContext);
                }

                ITextElement valueITextElement = value as ITextElement;
                if (valueITextElement != null) {
                    return this.Append(valueITextElement);
                }

                IList valueIList = value as IList;
                if (valueIList != null) {
                    return this.Append(valueIList);
                }

                IEnumerable valueIEnumerable = value as IEnumerable;
                if (valueIEnumerable != null) {
                    return this.Append(valueIEnumerable);
                }

                return this.Append(value.ToString());
            }

            return this;
        }

        public LazyText Append(object value)
        {
            return this.Append(value, TextContext.Default);
        }

        /// <summary>
        /// Appends arg0, then each following argument up to the first null; everything after that
        /// null is dropped, even if it is non-null. Example: Append("x", null, "y") adds only "x".
        /// </summary>
        public LazyText Append(object arg0, object arg1, object arg2 = null, object arg3 = null,
            object arg4 = null, object arg5 = null, object arg6 = null, object arg7 = null, object arg8 = null)
        {
            this.Append(arg0);

            if (arg1 != null) {
                this.Append(arg1);

                if (arg2 != null) {
                    this.Append(arg2);

                    if (arg3 != null) {
                        this.Append(arg3);

                        if (arg4 != null) {
                            this.Append(arg4);

                            if (arg5 != null) {
                                this.Append(arg5);

                                if (arg6 != null) {
                                    this.Append(arg6);

                                    if (arg7 != null) {
                                        this.Append(arg7);

                                        if (arg8 != null) {
                                            this.Append(arg8);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Uses the same null-stopping chain as the overload above and passes textContext to every
        /// appended value.
        /// </summary>
        public LazyText Append(TextContext textContext, object arg0, object arg1, object arg2 = null,
            object arg3 = null, object arg4 = null, object arg5 = null, object arg6 = null, object arg7 = null,
            object arg8 = null)
        {
            this.Append(arg0, textContext);

            if (arg1 != null) {
                this.Append(arg1, textContext);

                if (arg2 != null) {
                    this.Append(arg2, textContext);

                    if (arg3 != null) {
                        this.Append(arg3, textContext);

                        if (arg4 != null) {
                            this.Append(arg4, textContext);

                            if (arg5 != null) {
                                this.Append(arg5, textContext);

                                if (arg6 != null) {
                                    this.Append(arg6, textContext);

                                    if (arg7 != null) {
                                        this.Append(arg7, textContext);

                                        if (arg8 != null) {
                                            this.Append(arg8, textContext);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Only the first element is capitalized: the buffer when nothing has been flushed yet,
        /// otherwise the first flushed element, leaving the buffer alone. A flushed element is not
        /// edited in place. It is replaced by a new pooled element with the changed text and the
        /// same image, context object and sub-text. The new element gets this instance's reference,
        /// and the old one, if pooled, loses it.
        /// </summary>
        public LazyText UpperFirst()
        {
            if (TextElementList.Count == 0) {
                if (CurrentTextElement != null) {
                    CurrentTextElement.UpperFirst();
                }
            } else if (TextElementList.Count > 0) {
                // Reads the first character directly, so a first element with empty text is left
                // as it is.
                if (TextElementList[0].Text.Length > 0 && !Char.IsUpper(TextElementList[0].Text[0])) {
                    var oldItem = TextElementList[0] as PooledTextElement;
                    var newItem = PooledTextElement.Get(TextElementList[0].Text.UpperFirst(),
                        TextElementList[0].Image, TextElementList[0].ContextObject, TextElementList[0].SubText);
                    newItem.IncrementReferences();
                    TextElementList[0] = newItem;

                    if (oldItem != null) {
                        oldItem.DecrementReferencesAndDispose();
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Mirrors UpperFirst using lowercase, with the same replacement and reference handling.
        /// </summary>
        public LazyText LowerFirst()
        {
            if (TextElementList.Count == 0) {
                if (CurrentTextElement != null) {
                    CurrentTextElement.LowerFirst();
                }
            } else if (TextElementList.Count > 0) {
                if (TextElementList[0].Text.Length > 0 && !Char.IsLower(TextElementList[0].Text[0])) {
                    var oldItem = TextElementList[0] as PooledTextElement;
                    var newItem = PooledTextElement.Get(TextElementList[0].Text.LowerFirst(),
                        TextElementList[0].Image, TextElementList[0].ContextObject, TextElementList[0].SubText);
                    newItem.IncrementReferences();
                    TextElementList[0] = newItem;

                    if (oldItem != null) {
                        oldItem.DecrementReferencesAndDispose();
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Turns non-empty buffered text into a pooled element holding one reference owned by this
        /// instance. It then clears the buffer so the builder is reused rather than released.
        /// </summary>
        private void FlushCurrentTextElement()
        {
            if (CurrentTextElement != null && CurrentTextElement.Length > 0) {
                var simpleTextElement = PooledTextElement.Get(CurrentTextElement.ToString());
                simpleTextElement.IncrementReferences();
                TextElementList.Add(simpleTextElement);
                CurrentTextElement.Clear();
            }
        }
    }
}
