/*
 * Turns a filter into a number: the linked entity is tested by the wrapped filter, and one of two
 * configured values is returned. The filter's own child nodes are adopted as fixed children, so
 * they are edited and saved alongside the link and the value pair. When references change, they
 * are forwarded to the filter so it can resolve them.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Utility;
using System;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation {
  internal class FilterCalculation<T> : StoryParentCalcNode where T : class {
    public static string GetReadableName(Type type) {
      return "Value If - " + typeof(T).Name.AddSpacesToSentence() + " - " + CreatorHelper.GetReadableName(type, typeof(IFilter<>), "Filter");
    }
    public static string GetBlueprintName(Type type) {
      return "FilterCalculation|" + type.Name + "|" + typeof(T).Name;
    }

    private Link<T> Link;
    private StoryNumberPairNode ReturnedValues;
    private IFilter<T> Filter;

    public FilterCalculation(IFilter<T> filter) : base(null, null) {
      Filter = filter;
      Serialization.BlueprintName = GetBlueprintName(filter.GetType());
      Name = GetReadableName(filter.GetType());
      HelpInfo = (Filter as StoryNode).HelpInfo;

      AddFixedChild(Link = new Link<T>(typeof(T).Name));
      StoryParentNode parentNode = Filter as StoryParentNode;
      if (parentNode != null) {
        // Flattening works only for filters whose settings are plain fixed children, so collection
        // filters are rejected here.
        if (parentNode is Editor.IEditorCollectionNode)
          throw new Exception("Collection filters not supported");
        for (int i = 0; i < parentNode.NumChildren; i++)
          AddFixedChild(parentNode.GetChild(i) as StoryNode);
      }
      AddFixedChild(ReturnedValues = new StoryNumberPairNode("Value","If True","If False",1f));
    }

    protected override void OnRefsUpdated() {
      (Filter as StoryNode).SetRefs(Story, Game);
    }

    public override float GetValue() {
      T link = Link.Get();
      // A missing link counts as failing the filter and yields the "If False" value.
      if (link != null && Filter.PassesFilter(link))
        return ReturnedValues.GetValueX();
      return ReturnedValues.GetValueY();
    }


  }
}
