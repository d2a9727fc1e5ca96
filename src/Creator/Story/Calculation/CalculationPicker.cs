/*
 * Holds at most one editor-chosen calculation and returns its value. If nothing usable is present,
 * it falls back to a stored default.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation {
  [HideFromEditor()]
  internal class CalculationPicker : StoryCollectionCalcNode, IEditorLimitedCollectionNode {
    private float DefaultValue;
    /// <summary>
    /// The picker still evaluates when empty, but it only counts as valid once exactly one
    /// calculation has been chosen, on top of the base checks.
    /// </summary>
    public override bool IsValid { get { return base.IsValid && NumDynamicChildren == 1; } }
    public int MaxChildren { get { return 1; } }

    public CalculationPicker() : this(null,null, null,0f, false) { }


    /// <summary>
    /// A null name shows as "Calculation" and is not written as the serialization identifier.
    /// </summary>
    public CalculationPicker(string name, string helpInfo = null, StoryCalculationFactory useFactory = null, float defaultValue = 0f, bool useConstantCalculation = false) : base(name==null?"Calculation":name, helpInfo) {
      if (name != null)
        Serialization.IdentifierName = Name;
      DefaultValue = defaultValue;
      if (useFactory != null)
        Serialization.DynamicChildFactory = useFactory;
      if (useConstantCalculation)
        AddDynamicChild(new ConstantValue("Constant", null, DefaultValue));
    }

    public CalculationPicker(StoryCalculationFactory useFactory) : this(null, null, useFactory, 0f, false) { }


    public override float GetValue() {
      if (NumDynamicChildren > 0) {
        // Only the first child is read. A child that is not an IStoryCalculation also yields
        // DefaultValue, which is 0 for the parameterless constructor.
        IStoryCalculation calc = GetDynamicChild(0) as IStoryCalculation;
        if (calc != null)
          return calc.GetValue();
      }
      return DefaultValue;
    }
  }
}
