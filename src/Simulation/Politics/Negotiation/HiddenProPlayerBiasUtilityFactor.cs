/*
 * Hidden negotiation utility factor whose value is a bias supplied through AddTo, doubled on Easy
 * difficulty. AddTo stores the bias on this instance and adds the instance itself to the list.
 * Passing one instance to several lists therefore shares the latest bias among all of them.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
	class HiddenProPlayerBiasUtilityFactor : UtilityFactor
	{
		private readonly CoreDom CoreDom;
		private float Bias;

		public HiddenProPlayerBiasUtilityFactor(Game game)
			: base(game, null)
		{
			CoreDom = Game.Domains.Get<CoreDom>();
		}

		public override void AppendName(Character character, LazyText text, TextContext context)
		{
			text.Append("Pro Player Bias");
		}

		public override float GetValue(Character character)
		{
			// On Easy the bias is doubled. For example, a bias of 10 gives 20.
			if (Game.Difficulty == Difficulty.Easy)
				return Bias * 2;
			return Bias;
		}

		public void AddTo(IList<IUtilityFactor> factorList, float bias)
		{
			Bias = bias;
			factorList.Add(this);
		}
	}
}
