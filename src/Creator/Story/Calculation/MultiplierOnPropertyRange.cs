/*
 * Wraps a numeric property node so it acts as a conditional multiplier on a linked entity. The
 * name and blueprint are derived from the property's type. The property's help text is appended to
 * this node's own help text. The property's child nodes become fixed children after the link,
 * range and multiplier, so they are edited and stored together. When references change, they are
 * forwarded to the property so it can evaluate.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Utility;
using System;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation {
  /// <summary>
  /// If the given INumericProperty is within the range [Min,Max] (by default, it's based on the range in the property node) then applies the multiplier, otherwise returns 1 (effectively ignoring this calculation)
  /// </summary>
  internal class MultiplierOnPropertyRange<T> : StoryParentCalcNode where T : class {
    public static string GetReadableName(Type type) {
      return "Multiplier If In Range - " + typeof(T).Name.AddSpacesToSentence() + " - " + CreatorHelper.GetReadableName(type, typeof(INumericProperty<>), "Property");
    }
    public static string GetBlueprintName(Type type) {
      return "MultiplierOnPropertyRange|" + type.Name + "|" + typeof(T).Name;
    }
    static string _helpInfo = "If the property is within the given range, this calculation returns the \r\ngiven multiplier, otherwise it returns 1";

    Link<T> Link;
    INumericProperty<T> Property;
    StoryNumberPairNode Between;
    StoryNumberNode Multiplier;

    public MultiplierOnPropertyRange(INumericProperty<T> property) : base(GetReadableName(property.GetType()), _helpInfo) {
      Property = property;
      string helpInfo = (Property as StoryNode).HelpInfo;
      // The blank-line separator is added only when both texts are non-empty, so the combined help
      // never starts with a gap.
      if (!string.IsNullOrEmpty(helpInfo)) {
        if (!string.IsNullOrEmpty(HelpInfo))
          HelpInfo += Environment.NewLine + Environment.NewLine;
        HelpInfo += helpInfo;
      }

      Serialization.BlueprintName = GetBlueprintName(property.GetType());
      AddFixedChild(Link = new Link<T>(typeof(T).Name));
      // Both bounds of the range, and the limits passed with them, are taken from the property's
      // MinRange and MaxRange.
      AddFixedChild(Between = new StoryNumberPairNode("Range", "Min", "Max", property.MinRange, property.MinRange, property.MaxRange,property.MaxRange, property.MinRange, property.MaxRange));
      AddFixedChild(Multiplier = new StoryNumberNode("Multiplier", 1f));
      StoryParentNode parentNode = Property as StoryParentNode;
      if (parentNode != null)
        for (int i = 0; i < parentNode.NumChildren; i++)
          AddFixedChild(parentNode.GetChild(i) as StoryNode);
    }

    protected override void OnRefsUpdated() {
      (Property as StoryNode).SetRefs(Story, Game);
    }

    public override float GetValue() {
      T entity = Link.Get();
      // A missing entity skips the test entirely and returns the neutral 1.
      if (entity != null) {
        float value = Property.GetValue(entity);
        // Both ends are inclusive. With Min 2 and Max 5, values 2 and 5 apply the multiplier,
        // while 5.1 or 1.9 returns 1.
        if (value >= Between.GetValueX() && value <= Between.GetValueY())
          return Multiplier.GetValue();
      }
      return 1f;
    }
  }
}
