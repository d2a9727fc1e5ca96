/*
 * Character component that recomputes action points before each tick. PreTickEvent caches the
 * happiness bonus, vassal penalty, acting-council flag and flag-driven modifiers in persisted
 * fields. It then sets the character's points to base plus those terms, clamped between a floor
 * and a raised cap. GetAPBreakDown and RestoreUsedAP read the same cached terms, so both reflect
 * the last PreTickEvent. A newly generated game runs this computation once so characters start
 * with points.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
    [AttachOnEnable(typeof(Character), false)]
    [DetachOnDisable(true)]
    [After(typeof(CharacterEmotion))]
    internal class ResetActionPointsTrigger : CharacterComponent,
											  IPersistable,
    										  IPreTickEventHandler,
											  ISimulationTriggerHandler,
                                              IIdentifiesIfEnabled,
											  INewGameGeneratedHandler
	{
        /// <summary>
        /// Clamped starting total minus the base, e.g. a clamped total of 12 against a base of 10
        /// gives +2.
        /// </summary>
        public int APModifierThisTurn => GetAPThisTurn() - ActionPointsPerTurn;

        [PersistableField]
        public int UnusedLastTurn;

        #region Fields

        private const int ActingHeadStillCouncilMemberModifier = -8;

        internal static readonly int ActionPointsPerTurn = Parameters.GetInt("Character.ActionPointsPerTurn");

        private static readonly int MaximumActionPoints = Parameters.GetInt("Character.MaxActionPoints");

        internal static readonly float MaxAPHappinessBonus = Parameters.GetFloat("Character.MaxAPHappinessBonus");

        /// <summary>
        /// The floor equals the AP cost of the leader rebellion action, so the starting total never
        /// falls below that cost.
        /// </summary>
        private static readonly int MinimumActionPoints = LeaderRebellionAction._Cost.AP;

        [PersistableField]
        private int HappinessBonus;

        [PersistableField]
        private int TooManyVassalsPenalty;

        [PersistableField]
        private bool WasActingStillCouncilMember;

		[PersistableField("0.9.2.0")]
		private int CustomAPModifierThisTurn;

		// Follows DF precedent: Don't change the regular list to be persistable
		private List<IPersistableTextAppendable> ActionPointsModifierList;

		/// <summary>
		/// Loading copies the persisted rows into a new list. OnAttach creates an empty list only
		/// when nothing was loaded, keeping restored rows.
		/// </summary>
		[PersistableProperty("0.9.2.0")]
		private IEnumerable<IPersistableTextAppendable> ActionPointsModifierList_Persistence
		{
			get { return ActionPointsModifierList; }
			set	{ ActionPointsModifierList = new List<IPersistableTextAppendable>(value);	}
		}

        private PoliticsDom PoliticsDom;

        private CharacterEmotion CharEmotion;

        private RolesDom RolesDom;

        #endregion

        public int HouseEconomyComponent { get; private set; }

        public override void OnAttach()
        {
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            RolesDom = Game.Domains.Get<RolesDom>();
            CharEmotion = Character.Get<CharacterEmotion>();
            if (ActionPointsModifierList == null)
            {
                ActionPointsModifierList = new List<IPersistableTextAppendable>();
            }
        }

        /// <summary>
        /// The cached terms, including CustomAPModifierThisTurn, must be refreshed before
        /// GetAPThisTurn reads them on the final line.
        /// </summary>
        public void PreTickEvent()
        {
            HappinessBonus = GetHappinessBonus();
            TooManyVassalsPenalty = GetTooManyVassalsPenalty();
            WasActingStillCouncilMember = GetWasActingSillCouncilMember();
			CustomAPModifierThisTurn = GetAPModifierThisTurn();

            Character.SetActionPoints(GetAPThisTurn());
        }

		void INewGameGeneratedHandler.NewGameGenerated()
		{
			PreTickEvent();
		}

        public int GetHappinessBonus()
        {
            // Happiness is clamped to [-1, 1], scaled and then rounded to an int with Math.Round's
            // round-half-to-even default. E.g. 0.5 with a max bonus of 5 gives 2.5, which rounds
            // to 2.
            return (int) Math.Round(Math.Max(-1, Math.Min(1, CharEmotion.LastTickHappiness)) * MaxAPHappinessBonus);
        }

        public int GetTooManyVassalsPenalty()
        {
            int penaltyFromVassalMisery = 0;
            if (Character.IsLeader())
            {
                // Only leaders take this penalty. The faction's fixed penalty is negated, so a
                // positive penalty becomes a negative AP term.
                penaltyFromVassalMisery = PoliticsDom.VassalLimit.GetFixedPenalty(Character.GetFaction()) * -1;
            }

            return penaltyFromVassalMisery;
        }

        public int GetUsedThisTurn()
        {
            // Points spent this turn, measured against the clamped starting total; after
            // RestoreUsedAP this is 0.
            return GetAPThisTurn() - Character.ActionPoints;
        }

		private int GetAPModifierThisTurn()
		{
			int modifier = 0;

			// The rows are rebuilt alongside the sum so the breakdown matches the modifier. Each
			// effect amount is rounded on its own before it is added.
			ActionPointsModifierList.Clear();

			using (PooledList<ActionPointsModifierFlagEffectOnCharacter> additionalApEffects = Character.Get<EntityFlags>().GetAllFlagEffects<ActionPointsModifierFlagEffectOnCharacter>())
			{
				for (int i = 0; i < additionalApEffects.Count; i++)
				{
					modifier += (int)Math.Round(additionalApEffects[i].GetAmount());

					ActionPointsModifierList.Add(additionalApEffects[i].GetReportRow());
				}
			}

			return modifier;
		}

        public void RestoreUsedAP()
        {
            Character.SetActionPoints(GetAPThisTurn());
        }

        public LazyText GetAPBreakDown()
        {
            LazyText breakdown = LazyText.Get("Action Points Remaining: <cv>" + Character.ActionPoints.ToString() + "</cv>" + Environment.NewLine + Environment.NewLine + "Most actions have an action point cost, representing how much time they will take to do. You gain action points at the start of each turn." +
											  Environment.NewLine + Environment.NewLine +
											  "Starting Action Points This Turn: <cv>" + GetAPThisTurn() + "</cv>" +
											  Environment.NewLine + "  Base: <cv>+" + ActionPointsPerTurn + "</cv>" +
											  Environment.NewLine + "  Bonus / Penalty: <av>" + APModifierThisTurn + "</av>" +
											  Environment.NewLine + "    Bonus From Happiness Last Turn: <cv>" + (HappinessBonus > 0 ? "+" : "") + HappinessBonus + "</cv>" +
		                              		  (TooManyVassalsPenalty < 0 ? Environment.NewLine + "    Too Many Vassals: <cv>" + TooManyVassalsPenalty + "</cv>" : "") +
											  (WasActingStillCouncilMember ? Environment.NewLine + "    Acting Head Still Council Member: <cv>" + ActingHeadStillCouncilMemberModifier + "</cv>" : "")
											  );

			for (int i = 0; i < ActionPointsModifierList.Count; i++)
			{
				breakdown.Append(Environment.NewLine, "    ", ActionPointsModifierList[i]);
			}

			// The notes appear only when clamping changed the total. Above the cap they show the
			// max bonus including custom modifiers; below the floor they show the max penalty.
			breakdown.Append(GetUnclampedAPThisTurn() > GetAPThisTurn() ? Environment.NewLine + "    (Max Bonus <av>" + (MaximumActionPoints - ActionPointsPerTurn + CustomAPModifierThisTurn) + "</av>)" : "",
							 GetUnclampedAPThisTurn() < GetAPThisTurn() ? Environment.NewLine + "    (Max Penalty <av>" + (MinimumActionPoints - ActionPointsPerTurn) + "</av>)" : "",
							 Environment.NewLine, Environment.NewLine,
							 "Used This Turn: <nv>", GetUsedThisTurn(), "</nv>");

            // The money amount shown is half of UnusedLastTurn, e.g. 5 unused points show 2.5.
            if (UnusedLastTurn > 0)
            {
                breakdown
                    .Append(Environment.NewLine + Environment.NewLine + "<cv>")
                    .Append(UnusedLastTurn).Append("</cv>", Cost.APIconElement, " unused last turn were converted into <v>")
                    .Append((UnusedLastTurn*0.5f), 1).Append(Cost.MoneyIconElement, "<v>");
            }

            return breakdown;
        }

        private int GetAPThisTurn()
        {
            // Custom modifiers raise the cap while the floor stays fixed, and the floor is applied
            // last. E.g. with floor 2, max 15, custom +3 and an unclamped 20, the result is
            // min(18, 20) = 18.
            return Math.Max(MinimumActionPoints, Math.Min(MaximumActionPoints + CustomAPModifierThisTurn, GetUnclampedAPThisTurn()));
        }

        private int GetUnclampedAPThisTurn()
        {
            // Sum of the base and every cached term; the fixed -8 applies only while the acting
            // council member flag is set.
            return ActionPointsPerTurn + HappinessBonus + TooManyVassalsPenalty + CustomAPModifierThisTurn + (WasActingStillCouncilMember ? ActingHeadStillCouncilMemberModifier : 0);
        }

        private bool GetWasActingSillCouncilMember()
        {
            return Character.IsActing() && RolesDom.IsCouncilMember(Character);
        }
    }
}
