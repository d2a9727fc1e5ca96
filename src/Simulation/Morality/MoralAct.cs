/*
 * Models one moral act by an actor, optionally against a target character, as a list of moral
 * rules whose summed strength, clamped toward the act's direction, gives the act's strength. Rules
 * arrive through AddMoralRule or the persistence setter, and conspirators through AddConspirator,
 * which admits only crime accomplices. MaxAdditionalReciprocalStrength follows the live strength
 * until a value is set explicitly. Persisted state goes through the PersistableProperty members,
 * including a private rule-list property that rebuilds the backing list on load.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    internal class MoralAct : IPersistable
    {
        /// <summary>
        /// Once true, MaxAdditionalReciprocalStrength stops tracking Strength and returns
        /// _MaxAdditionalReciprocalStrength instead.
        /// </summary>
        private bool IsMaxAdditionalReciprocalStrengthOverriden;
        private int _MaxAdditionalReciprocalStrength;
        private XList<MoralRule> _RuleList;
        /// <summary>
        /// Stays null until the first conspirator is accepted or the persistence setter runs;
        /// readers treat null as an empty list.
        /// </summary>
        private List<Character> ConspiratorList;

        [PersistableProperty]
        public string Name { get; set; }
        [PersistableProperty]
        public Character Actor { get; private set; }
        [PersistableProperty]
        public Character TargetCharacter { get; private set; }
        [PersistableProperty]
        public WorldTime CreatedTime { get; private set; }
        [PersistableProperty]
        public MoralActType ActType { get; private set; }
        /// <summary>
        /// Read-only view of the rules, so callers must add rules through AddMoralRule.
        /// </summary>
        public IList<MoralRule> RuleList
        {
            get
            {
                return _RuleList.AsReadOnlyReuseSafe();
            }
        }
        [PersistableProperty]
        public IEnumerable<Character> Conspirators
        {
            get
            {
                return ConspiratorList ?? Enumerable.Empty<Character>();
            }
            set
            {
                ConspiratorList = new List<Character>(value);
            }
        }
        /// <summary>
        /// Recomputed from the rules on every read, so it reflects rules added after construction.
        /// </summary>
        public int Strength
        {
            get
            {
                return GetStrength();
            }
        }
        public int MaxAdditionalReciprocalStrength
        {
            get
            {
                // Without an override this equals Strength, e.g. an act of strength 4 allows 4.
                return IsMaxAdditionalReciprocalStrengthOverriden ? _MaxAdditionalReciprocalStrength : Strength;
            }
            set
            {
                IsMaxAdditionalReciprocalStrengthOverriden = true;
                _MaxAdditionalReciprocalStrength = value;
            }
        }

        /// <summary>
        /// Lets the persistence layer read and restore the mutable rule list that RuleList only
        /// exposes read-only.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<MoralRule> RuleList_Persistence
        {
            get
            {
                return _RuleList;
            }
            set
            {
                _RuleList = new XList<MoralRule>(value);
            }
        }

        /// <summary>
        /// Crime and Favour acts need a target; other types accept a null target. The creation time
        /// is taken from the galaxy clock, so game must not be null.
        /// </summary>
        internal MoralAct(Game game, string name, MoralActType actType, Character actor, Character targetCharacter, bool isMaxAdditionalReciprocalStrengthOverriden, int maxAdditionalReciprocalStrength)
        {
            if (actor == null)
                throw new ArgumentNullException(nameof(actor));

            if (actType == MoralActType.Crime || actType == MoralActType.Favour)
            {
                if (targetCharacter == null)
                    throw new ArgumentNullException(nameof(targetCharacter));
            }

            Name = name;
            ActType = actType;
            Actor = actor;
            TargetCharacter = targetCharacter;
            IsMaxAdditionalReciprocalStrengthOverriden = isMaxAdditionalReciprocalStrengthOverriden;
            _MaxAdditionalReciprocalStrength = maxAdditionalReciprocalStrength;
            CreatedTime = game.Galaxy.CurrentTime;
        }
        /// <summary>
        /// Supplies an explicit cap, which turns the override on.
        /// </summary>
        public MoralAct(Game game, string name, MoralActType actType, Character actor, Character targetCharacter, int maxAdditionalReciprocalStrength) : this(game, name, actType, actor, targetCharacter, true, maxAdditionalReciprocalStrength)
        {
        }
        /// <summary>
        /// No explicit cap: MaxAdditionalReciprocalStrength will follow Strength.
        /// </summary>
        public MoralAct(Game game, string name, MoralActType actType, Character actor, Character targetCharacter = null) : this(game, name, actType, actor, targetCharacter, false, 0)
        {
        }

        public override string ToString()
        {
            return Name + "({" + Actor?.ToString() +"}->{" + TargetCharacter?.ToString() + "}, " + ActType + ", " + RuleList.Count + " rules, " + Strength + " strength)";
        }
        public string Dump()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(Name).Append(Environment.NewLine);
            builder.Append("Actor: ").Append(Actor?.ToString()).Append(Environment.NewLine);
            builder.Append("Target: ").Append(TargetCharacter?.ToString()).Append(Environment.NewLine);
            builder.Append("Type: ").Append(ActType).Append(Environment.NewLine);
            builder.Append("Strength: ").Append(Strength).Append(Environment.NewLine);

            builder.Append("Rules");
            // Rules are listed one per line after the header, or "(None)" when the list is missing
            // or empty.
            if (_RuleList == null || _RuleList.Count == 0)
                builder.Append(" (None)");
            else
            {
                for (int i = 0; i < _RuleList.Count; i++)
                    builder.Append(Environment.NewLine).Append(" - ").Append(_RuleList[i]);
            }
            return builder.ToString();
        }

        public void AddMoralRule(MoralRule rule)
        {
            // The list is created lazily because an act may have no rules at all.
            if (_RuleList == null)
                _RuleList = new XList<MoralRule>();

            _RuleList.Add(rule);
        }

        /// <summary>
        /// Ignores non-crime acts, the actor, the target and anyone already listed, so the list
        /// holds only distinct accomplices.
        /// </summary>
        public void AddConspirator(Character character)
        {
            if (ActType != MoralActType.Crime)
                return;
            if (ReferenceEquals(character, Actor))
                return;
            if (ReferenceEquals(character, TargetCharacter))
                return;

            if (ConspiratorList == null)
                ConspiratorList = new List<Character>();
            else if (ConspiratorList.Contains(character))
                return;

            ConspiratorList.Add(character);
        }
        /// <summary>
        /// Each character goes through the same filtering as AddConspirator.
        /// </summary>
        public void AddConspirators(IEnumerable<Character> characters)
        {
            foreach (Character character in characters)
                AddConspirator(character);
        }
        public bool IsConspirator(Character character)
        {
            return ConspiratorList != null && ConspiratorList.Contains(character);
        }
        /// <summary>
        /// The actor is matched by reference; conspirators by the list's equality check.
        /// </summary>
        public bool IsActorOrConspirator(Character character)
        {
            return ReferenceEquals(Actor, character) || (ConspiratorList != null && ConspiratorList.Contains(character));
        }

        /// <summary>
        /// Sums rule strengths, then clamps: ThouShaltNot and Crime acts are never positive, all
        /// other types never negative. Example: a Crime with rules -3 and +1 gives -2, but with +4
        /// and -1 the sum 3 is clamped to 0. No rule list gives 0.
        /// </summary>
        private int GetStrength()
        {
            int strength = 0;
            if (_RuleList != null)
            {
                strength = MemoryHelper.SumList(_RuleList, r => r.Strength);
                if (ActType == MoralActType.ThouShaltNot || ActType == MoralActType.Crime)
                    strength = Math.Min(0, strength);
                else
                    strength = Math.Max(0, strength);
            }

            return strength;
        }
    }
}
