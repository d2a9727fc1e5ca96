/*
 * Adapts a story calculation picker into a leaf node of the AI calculation tree, so the value
 * authored on a decision choice can serve as that choice's AI weight, never going below zero.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions
{
	[HideFromEditor]
	class AICalculation : CalculationPicker, ICalculationNode
	{
		public IEnumerable<ICalculationParam> Params
		{
			get
			{
				return Enumerable.Empty<ICalculationParam>();
			}
		}

		public override bool IsValid 
		{
			get { return true; }
		}
		
		public AICalculation()
			: base(null, "If not defined, a decision choice will have a default weight of 1f", null, 1f, false)
		{
			Name = "AI Weight";
		}

		public IEnumerable<ICalculationNode> GetChildren()
		{
			return Enumerable.Empty<ICalculationNode>();
		}
	
		public LazyText GetName(Dictionary<string, object> context)
		{
			return LazyText.Get("AI Calculation Wrapper for Story Calculation");
		}
	
		/// <summary>
		/// Ignores the context and returns the picker's value floored at zero, so an authored -2
		/// yields 0 and 0.5 stays 0.5.
		/// </summary>
		public float GetValue(Dictionary<string, object> context)
		{
			return System.Math.Max(0f, GetValue());
		}
	}
}
