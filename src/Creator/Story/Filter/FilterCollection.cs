/*
 * Holds a list of child filters and treats them as one combined test: a candidate passes only if
 * it is non-null and every child passes it. Filter copies the passing candidates into a caller's
 * list. FirstOrDefault collects the passing ones in a reused scratch list, sorts them with a
 * comparer and returns the first. Description and explanation text is built by asking each child
 * for its script. New children are created from serialized data by a factory that wraps numeric
 * properties of T as range filters.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Ordering;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal class FilterCollection<T> : StoryCollectionNode<IFilter<T>>
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FilterCollection<T>));

        /// <summary>
        /// One factory is shared by every collection of the same T and is handed to serialization
        /// as the dynamic-child factory.
        /// </summary>
        private static FilterFactory<T> FilterFactory = new FilterFactory<T>();

        /// <summary>
        /// Colour tags used by GetExplanationScript to mark each child filter as passed or failed.
        /// </summary>
        internal static readonly RGBColor FailedColor = ColorLibrary.Negative;

        internal static readonly RGBColor SuccessColor = ColorLibrary.Positive;

        /// <summary>
        /// Reused buffer for FirstOrDefault. It is emptied before every non-empty return, so each
        /// call starts with an empty list.
        /// </summary>
        private List<T> ScratchList;

        public FilterCollection() : this(null) { }

        public FilterCollection(string helpInfo) : base("Filters", helpInfo)
        {
            // Children are written inside the parent's element under the name "Filter" and rebuilt
            // through the shared factory.
            this.Serialization.Mode = SerializationMode.AppendToParent;
            this.Serialization.DynamicChildName = "Filter";
            this.Serialization.DynamicChildFactory = FilterCollection<T>.FilterFactory;

            this.ScratchList = new List<T>();
        }

        /// <summary>
        /// Appends to filteredList without clearing it first and keeps the candidates' original
        /// order.
        /// </summary>
        public void Filter(IList<T> candidateList, IList<T> filteredList)
        {
            for (int i = 0; i < candidateList.Count; i++) { if (this.PassesFilters(candidateList[i])) { filteredList.Add(candidateList[i]); } }
        }

        /// <summary>
        /// Returns the smallest passing candidate by the comparer, or default(T) if none pass.
        /// Example: A=5, B=3 and C=7 all pass under an ascending comparer, the sort gives B, A, C,
        /// and B is returned.
        /// </summary>
        public T FirstOrDefault(IList<T> candidateList, System.Collections.Generic.IComparer<T> comparer)
        {
            for (int i = 0; i < candidateList.Count; i++) { if (this.PassesFilters(candidateList[i])) { this.ScratchList.Add(candidateList[i]); } }

            if (this.ScratchList.Count == 0) { return default(T); }
            // With one passing candidate the sort is skipped.
            if (this.ScratchList.Count == 1)
            {
                T filteredCandidate = this.ScratchList[0];
                this.ScratchList.Clear();                
                return filteredCandidate;
            }

            // List.Sort is not stable, so with tied candidates any one of them may come first.
            this.ScratchList.Sort(comparer);
            T result = this.ScratchList[0];
            this.ScratchList.Clear();            
            return result;
        }

        public bool IsEmpty { get { return this.NumDynamicChildren == 0; } }

        public bool PassesFilters(T candidate)
        {
            // A null candidate always fails, even when there are no children.
            if (candidate == null) { return false; }
            // With no children, any non-null candidate passes.
            for (int i = 0; i < this.NumDynamicChildren; i++) { if (!(this.GetDynamicChild(i) as IFilter<T>).PassesFilter(candidate)) { return false; } }
            return true;
        }

        public virtual string GetDescriptionScript()
        {
            // Returns null when there are no children, or when every child's description is empty.
            if (this.NumDynamicChildren == 0) { return null; }

            List<string> individualScript = new List<string>();
            for (int i = 0; i < this.NumDynamicChildren; i++) 
            { 
                string scriptSegment = (this.GetDynamicChild(i) as IFilter<T>).GetDescriptionScript();
                if (!string.IsNullOrEmpty(scriptSegment)) { individualScript.Add(scriptSegment); }
            }

            if (individualScript.Count == 0) { return null; }

            // The non-empty child segments are joined by ExtraText.CreateSeriesSentencePart and
            // prefixed with " which are ".
            return " which are " + ExtraText.CreateSeriesSentencePart(individualScript);
        }

        /// <summary>
        /// Lists each described child, coloured by whether the candidate passes it. When isInverted
        /// is set, the colours swap and "NOT " is inserted.
        /// </summary>
        public string GetExplanationScript(T candidate, bool isInverted = false)
        {
            string description = null;
            for (int i = 0; i < this.NumDynamicChildren; i++)
            {
                IFilter<T> filter = this.GetDynamicChild(i) as IFilter<T>;
                string scriptSegment = filter.GetDescriptionScript();
                if (!string.IsNullOrEmpty(scriptSegment))
                {
                    // A null candidate is treated as failing every child.
                    if (candidate != null && filter.PassesFilter(candidate)) { description += "<" + (isInverted ? FilterCollection<T>.FailedColor : FilterCollection<T>.SuccessColor) + ">"; }
                    else { description += "<" + (isInverted ? FilterCollection<T>.SuccessColor : FilterCollection<T>.FailedColor) + ">"; }

                    if (!string.IsNullOrEmpty(description)) 
                    { 
                        // The colour tag has just been appended, so each entry starts on a new
                        // line as "- Is ..." inside its colour tag.
                        description += Environment.NewLine + "- ";
                        description += "Is " + (isInverted ? "NOT " : "") + scriptSegment;
                    }
                    else { description += "is " + (isInverted ? "NOT " : "") + scriptSegment; }

                    description += "</color>";
                }
            }

            return description.UpperFirst();
        }
    }

    internal class FilterFactory<T> : StoryChildNodeFactory<IFilter<T>>
    {
        public FilterFactory()
            : base(true)
        {
            // Numeric properties of T become choosable as filters, each wrapped in a
            // NumericPropertyBetweenFilter that uses that class's blueprint and readable-name
            // functions.
            this.AddWrapperBlueprints<INumericProperty<T>>(NumericPropertyBetweenFilter<T>.GetBlueprintName, NumericPropertyBetweenFilter<T>.GetReadableName, p => new NumericPropertyBetweenFilter<T>(p));
        }
    }
}
