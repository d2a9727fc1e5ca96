/*
 * Keeps characters aware of their genetic relatives up to NormalKinAtDistanceLE. EnsureCorrect
 * gives each galaxy character one-way awareness of its relatives, while OnCharacterEnabled sets
 * awareness in both directions between one character and each relative.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
	/// <summary>
	/// Makes characters aware of their genetic relatives.
	/// </summary>
	internal class GeneticVisibilityRule : VisibilityRule
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(GeneticVisibilityRule));

		private readonly KinshipDom KinshipDom;

		public GeneticVisibilityRule(Game game) : base(game)
		{
			this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
		}

		public override void EnsureCorrect()
		{
			IList<Character> characterList = this.Game.Galaxy.CharacterList;
			for (int i = 0; i < characterList.Count; i++)
			{
				foreach (Character addTarget in this.KinshipDom.GetAllGeneticallyRelatedCharacters(characterList[i], KinshipDom.NormalKinAtDistanceLE))
					this.VisibilityDom.EnsureAwarenessOf(characterList[i], addTarget);
			}
		}

		public void OnCharacterEnabled(Character character)
		{
			// Mutual awareness here means each relative also learns of the newly enabled
			// character.
			foreach (Character addTarget in this.KinshipDom.GetAllGeneticallyRelatedCharacters(character, KinshipDom.NormalKinAtDistanceLE))
				this.VisibilityDom.EnsureMutualAwareness(character, addTarget);
		}
	}
}
