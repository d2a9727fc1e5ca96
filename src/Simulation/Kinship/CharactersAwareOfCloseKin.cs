using Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
	/// <summary>
	/// Makes characters aware of their close kin.
	/// </summary>
	internal class CharactersAwareOfCloseKin : VisibilityRule
	{
		private readonly KinshipDom KinshipDom;

		public CharactersAwareOfCloseKin(Game game) : base(game)
		{
			this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
		}

		public override void EnsureCorrect()
		{
			for (int i = 0; i < this.Game.Galaxy.CharacterList.Count; i++)
				this.VisibilityDom.EnsureAwarenessOf(this.Game.Galaxy.CharacterList[i], this.KinshipDom.GetAllCloseKin(this.Game.Galaxy.CharacterList[i]));
		}

		/// <summary>
		/// The character and each of its close kin become aware of each other both ways.
		/// </summary>
		public void EnsureCorrect(Character character)
		{
			this.VisibilityDom.EnsureMutualAwareness(character, this.KinshipDom.GetAllCloseKin(character));
		}
	}
}
