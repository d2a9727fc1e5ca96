/*
 * Picks one of a list of outcomes at random, each with a chance proportional to its weight, using
 * the Random passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine
{
	public class Distribution<T>
	{
		readonly System.Random Random;
		/// <summary>
		/// WeightList and OutcomeList stay parallel, because AddOutcome appends to both, so index i
		/// in one matches index i in the other.
		/// </summary>
		readonly System.Collections.Generic.List<float> WeightList = new System.Collections.Generic.List<float>();
		readonly System.Collections.Generic.List<T> OutcomeList = new System.Collections.Generic.List<T>();
		
		
		public Distribution(Random random)
		{
			Random = random;
		}
		
		public void AddOutcome(float weight, T outcome)
		{
			if (weight < 0f)
				throw new System.ArgumentOutOfRangeException("weight", "An outcome cannot have a negative weight");
			WeightList.Add(weight);
			OutcomeList.Add(outcome);
		}
		
		public T GetRandomly()
		{
			if (WeightList.Count == 0)
				throw new System.ArgumentNullException("No outcomes defined");
			float totalChance = WeightList.Sum();
			// When every weight is zero, the first outcome is returned without a draw.
			if (totalChance == 0f)
				return OutcomeList[0];

			float pick = (float) Random.NextDouble() * totalChance;
			// Example with weights 1 and 3 and a pick of 2.5: 2.5 is not below 1, so it drops to
			// 1.5, the loop ends and the last outcome is returned.
			for (int i = 0; i < WeightList.Count - 1; i++)
			{
				if (pick < WeightList[i])
					return OutcomeList[i];
				pick -= WeightList[i];
			}
			return OutcomeList[OutcomeList.Count - 1];
		}
	}
}
