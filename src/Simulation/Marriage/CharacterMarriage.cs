/*
 * Character component that refreshes the spouse's living-together and apart emotions when this
 * character is disabled, and that offers a debug action to marry a target.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage
{
	[AttachOnCreate(typeof(Character))]
	class CharacterMarriage : CharacterComponent, IDebugActionWithTargetFactory
	{
		private PersonalDom PersonalDom;
		private EmotionDom EmotionDom;
		/// <summary>
		/// The cached domains are needed by OnDisable and by the debug actions, so both rely on
		/// OnStart having run first.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();
			PersonalDom = Game.Domains.Get<PersonalDom>();
			EmotionDom = Game.Domains.Get<EmotionDom>();
		}

		public override void OnDisable()
		{
			base.OnDisable();

			// Only the spouse's emotions whose Spouse is this character are updated. The pooled
			// lists are released by the using blocks.
			Character spouse = PersonalDom.GetSpouse(Character);
			if (spouse != null)
			{
				using (var livingWithEmotions = EmotionDom.GetEmotionsPooled<LivingWithPartnerEmotion>(spouse))
				{
					for (int i = 0; i < livingWithEmotions.Count; i++)
					{
						if (livingWithEmotions[i].Spouse == Character)
						{
							livingWithEmotions[i].UpdateStateExceptional();
						}
					}
				}
				using (var apartFromEmotions = EmotionDom.GetEmotionsPooled<ApartFromPartnerEmotion>(spouse))
				{
					for (int j = 0; j < apartFromEmotions.Count; j++)
					{
						if (apartFromEmotions[j].Spouse == Character)
						{
							apartFromEmotions[j].UpdateStateExceptional();
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields at most one action, and only when the target is a character who can marry this
		/// one.
		/// </summary>
		IEnumerable<DebugAction> IDebugActionWithTargetFactory.GetDebugActions(Entity targetEntity)
		{
			var targetCharacter = targetEntity.GetCharacter();
			if (targetCharacter != null && PersonalDom.CanBeMarriedToEachOther(Character, targetCharacter))
			{
				yield return new DebugAction("Marriage: Marry to " + targetCharacter, () => PersonalDom.Marry(Character, targetCharacter));
			}
		}

		private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CharacterMarriage));
	}
}
