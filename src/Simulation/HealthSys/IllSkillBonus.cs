/*
 * Defines a pooled skill bonus that lowers a house role's skill by a fixed 50 percent and
 * describes itself as "Ill". Instances come from the static Get, which takes one from the pool and
 * assigns the role. Only the role is persisted. The amount, the percentage flag and the
 * role-sensitive flag are constants.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys
{
    internal class IllSkillBonus : DisposablePooledObject, ISkillBonus, IPersistable
    {
        #region Properties (4)

        /// <summary>
        /// The only persisted member; the amount and flags below are computed properties, so there
        /// is nothing more to save.
        /// </summary>
        [PersistableProperty]
        public HouseRole Role { get; private set; }
        public bool IsRoleSensitive { get { return true; } } 
        public bool IsPercentage { get { return true; } }
        public float Amount { get { return -50; } }
        #endregion Properties
        #region Constructors (2)

        /// <summary>
        /// Use this instead of a constructor, because the constructor is private so that every
        /// instance goes through the pool.
        /// </summary>
        public static IllSkillBonus Get(HouseRole role)
        {
            // A pooled instance may be reused from an earlier role, so Role has to be set on every
            // fetch, which the next line does.
            var bonus = Get(() => new IllSkillBonus(), 128);
            bonus.Role = role;
            return bonus;
        }

        private IllSkillBonus()
        {
        }

        #endregion Constructors
        #region Methods (1)

        // Public Methods (1) 

        public LazyText GetReasonDescription()
        {
            // With Amount at -50 this builds a colour-coded "-50%" compared against 0, followed by
            // " Ill".
            return LazyText.Get().AppendColorCoded(Amount, 0, "%").Append(" Ill");
        }

        #endregion Methods
    }
}
