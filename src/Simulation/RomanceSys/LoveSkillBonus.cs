/*
 * Pooled skill bonus that gives a -20 percent penalty in a house role while the character's love
 * is unfulfilled. Get takes an instance from a shared pool and sets its character and role.
 * OnRelease clears the character and the cached Love, so a reused instance fetches both again.
 */
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys
{
	internal class LoveSkillBonus : DisposablePooledObject, ISkillBonus, IPersistable
	{
		[PersistableField]

		private Character Character;
		/// <summary>
		/// Cached Love component, fetched lazily by IsFulfilled or GetReasonDescription. Unlike
		/// Character, it carries no persistable attribute.
		/// </summary>
		private Love Love;

		public static LoveSkillBonus Get(Game game, Character character, HouseRole role)
		{
			var result = DisposablePooledObject.Get<LoveSkillBonus>(() => new LoveSkillBonus(), 128);
			result.Character = character;
			result.Role = role;
			return result;
		}

		[PersistableProperty]
		public HouseRole Role { get; private set; }

		public bool IsRoleSensitive
		{
			get
			{
				return true;
			}
		}

		public bool IsPercentage
		{
			get
			{
				return true;
			}
		}

		public float Amount
		{
			get
			{
				if (!IsFulfilled())
				{
					// A character with no Love component also counts as unfulfilled, so it still
					// gets -20.
					return -20f;
				}

				return 0f;
			}
		}

		private LoveSkillBonus()
		{
		}

		protected override void OnRelease()
		{
			base.OnRelease();
			Character = null;
			Love = null;
		}

		public LazyText GetReasonDescription()
		{
			// Only the player character gets a reason line. For anyone else this returns null,
			// even though Amount still applies.
			if (!Character.IsPlayerCharacter())
			{
				return null;
			}

			if (Love == null)
			{
				Love = Character.Get<Love>();
			}

			if (Love == null)
			{
				return null;
			}

			return LazyText.Get().AppendColorCoded(Amount, 0, "%").Append(" Love Unfulfilled");
		}

		private bool IsFulfilled()
		{
			if (Love == null)
			{
				Love = Character.Get<Love>();
			}

			return null != Love && Love.IsLoveFulfilled;
		}
	}
}
