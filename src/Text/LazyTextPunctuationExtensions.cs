/*
 * Joins a list of items into a coordinated phrase inside a LazyText. Separators and the
 * coordinator are written here, and the items themselves are written by a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Text
{
    public static class LazyTextPunctuationExtensions
    {
        /// <summary>
        /// The callback must append to this same LazyText, because only separators are written
        /// here. Examples with the defaults: [a] gives "a", [a, b] gives "a and b", and [a, b, c]
        /// gives "a, b, and c", with the separator also placed before the coordinator. An empty
        /// list writes nothing.
        /// </summary>
        public static LazyText AppendCoordinateStructure<T>(
            this LazyText text, IList<T> conjunctList, Action<T> appendConjunctDelegate,
            string coordinator = "and", string conjunctSeperator = ",")
        {
            if (conjunctList.Count == 1) {
                appendConjunctDelegate(conjunctList[0]);
            } else if (conjunctList.Count == 2) {
                appendConjunctDelegate(conjunctList[0]);
                text.Append(" ", coordinator, " ");
                appendConjunctDelegate(conjunctList[1]);
            } else if (conjunctList.Count > 2) {
                for (int i = 0; i < conjunctList.Count - 1; ++i) {
                    appendConjunctDelegate(conjunctList[i]);
                    text.Append(conjunctSeperator, " ");
                }

                text.Append(coordinator, " ");
                appendConjunctDelegate(conjunctList[conjunctList.Count - 1]);
            }

            return text;
        }

        /// <summary>
        /// T is unconstrained, so each item goes through Append(object) and value types are boxed.
        /// </summary>
        public static LazyText AppendCoordinateStructure<T>(
            this LazyText text, IList<T> conjunctList,
            string coordinator = "and", string conjunctSeperator = ",")
        {
            return text.AppendCoordinateStructure(
                conjunctList, (T t) => text.Append(t), coordinator, conjunctSeperator);
        }


        public static LazyText AppendCoordinateStructure<T>(
            this LazyText text, IList<T> conjunctList, TextContext context,
            string coordinator = "and", string conjunctSeperator = ",")
        {
            return text.AppendCoordinateStructure(
                conjunctList, (T t) => text.Append(t, context), coordinator, conjunctSeperator);
        }
    }
}
