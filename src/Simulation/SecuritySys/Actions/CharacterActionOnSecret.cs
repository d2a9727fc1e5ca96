/*
 * Defines character actions aimed at one secret, plus the concrete cover-up action.
 * CharacterActionOnSecret adds the persisted Secret to equality, hashing, subset tests and text
 * parameters. CoverUpSecretActionType fixes its cost and hands validity checks and execution to
 * SecurityDom's CoverUp component.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	internal abstract class CharacterActionOnSecret : CharacterAction
	{
		[PersistableProperty]
		protected Secret Secret { get; private set; }

		public CharacterActionOnSecret(Game game, Character actor, Secret secret)
			: base(game, actor)
		{
			this.Secret = secret;
		}

		/// <summary>
		/// Two actions are equal only when the base comparison holds and the other is also an
		/// action on a secret whose Secret compares equal under ==.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (base.Equals(obj))
			{
				var other = obj as CharacterActionOnSecret;
				return other != null && this.Secret == other.Secret;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// The unchecked block lets result * 23 wrap on overflow instead of throwing. A null
			// Secret leaves the base hash unchanged.
			unchecked
			{
				var result = base.GetHashCode();

				if (Secret != null)
					result = ((result * 23) + Secret.GetHashCode());

				return result;
			}
		}

		public override bool IsSubsetOf(ICharacterAction otherAction)
		{
			if (base.IsSubsetOf(otherAction))
			{
				var cAction = otherAction as CharacterActionOnSecret;
				// A null Secret acts as a wildcard, so this action counts as a subset of the other
				// whatever secret that one targets.
				return Secret == null || Secret == cAction.Secret;
			}
			return false;
		}

		protected override Dictionary<string, object> GetTextParameterDictionary()
		{
			var dict = base.GetTextParameterDictionary();
			dict["Secret"] = Secret;
			return dict;
		}
	}

	internal class CoverUpSecretActionType : CharacterActionOnSecret
	{
		public static readonly Cost MoneyCost = Cost.Money_Small;
		/// <summary>
		/// The total cost adds a small action-point charge to MoneyCost. MoneyCost on its own is
		/// also read by the AI's affordability check and its money prudency calculation.
		/// </summary>
		public static readonly Cost FixedCost = Cost.AP_Small + CoverUpSecretActionType.MoneyCost;

		public CoverUpSecretActionType(Game game, Character actor, Secret secret)
			: base(game, actor, secret)
		{
		}

		public override string Name
		{
			get { return "Security.CoverUpSecretAction"; }
		}

		public override Cost Cost
		{
			get { return FixedCost; }
		}

		public override string HelpTopic
		{
			get { return "secret"; }
		}

		public override string[] GetHierarchy()
		{
			return new[] { "Intrigue", "Cover Up Secret" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			return Game.Domains.Get<SecurityDom>().CoverUp.CanCoverUp(this.Actor, this.Secret, invalidReason);
		}

		public override void Do()
		{
			Game.Domains.Get<SecurityDom>().CoverUp.CoverUp(this.Actor, this.Secret);
		}
	}
}
