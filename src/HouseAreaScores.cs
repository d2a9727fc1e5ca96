using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine
{
	/// <summary>
	/// Responsible for calculating scores for each
	/// of that houses' roles. This includes their leadership rules
	/// as well as all their councillors.
	/// </summary>
	[DetachOnDisable(true)]
	[AttachOnEnable(typeof(House), false)]
	class HouseAreaScores : EntityEvent<HouseRoleScoresChangedEventArgs>, IPreTurnEventHandler, ISimulationTriggerHandler,
		IIdentifiesIfEnabled,
		IEntityEventSubscriber<CharacterSkillsChangedEventArgs>,
		IEntityEventSubscriber<CouncilMemberChangedEventArgs>,
		IEntityEventSubscriber<LegalHeadChangedEventArgs>,
		IEntityEventSubscriber<ActingHeadChangedEventArgs>
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(HouseAreaScores));

		public const float ExpectedMaxScore = 100f;

		public static float HeadRoleScoreMultiplier = Parameters.GetFloat("Roles.HeadRoleScoreMultiplier");
		public static float RelatedCouncillorRoleScoreMultiplier = Parameters.GetFloat("Roles.RelatedCouncillorRoleScoreMultiplier");
		public static float NonRelatedCouncillorRoleScoreMultiplier = Parameters.GetFloat("Roles.NonRelatedCouncillorRoleScoreMultiplier");
		public static float RelatedWorkerRoleScoreMultiplier = Parameters.GetFloat("Roles.RelatedWorkerRoleScoreMultiplier");
		public static float NonRelatedWorkerRoleScoreMultiplier = Parameters.GetFloat("Roles.NonRelatedWorkerRoleScoreMultiplier");

		public static float GetEmotionMultiplier(Character character)
		{
			CharacterEmotion emotion = character.Get<CharacterEmotion>();
			// A character with no emotion component gets a multiplier of zero rather than the
			// neutral 1.
			if (emotion == null) return 0;

			// Happiness is halved, and positive values are halved again, so gains count for half
			// as much as losses. A happiness of 0.8 gives 1.2, and -0.8 gives 0.6.
			var happinessLastTick = emotion.LastTickHappiness * 0.5f;
			if (happinessLastTick > 0) happinessLastTick *= 0.5f;

			return 1 + happinessLastTick;
		}

		private List<float> CachedRoleScoreList = new List<float>();
		private List<bool> CacheDirtyList = new List<bool>();

		/// <summary>
		/// Don't use this. It's just for persistance. Use ScoreBonusList instead.
		/// </summary>
		[PersistableProperty]
		private IEnumerable<HouseScoreBonusFlagEffect> ScoreBonusPersistence
		{
			get { return ScoreBonusList; }
			// The list is copied on load, so later Add and Remove calls never touch the
			// deserialised sequence.
			set { ScoreBonusList = new List<HouseScoreBonusFlagEffect>(value); }
		}
		private List<HouseScoreBonusFlagEffect> ScoreBonusList;

		RolesDom RolesDom;

		public override void OnAttach()
		{
			// During the attach phase create empty lists so that we definitely have somethign to
			// add to.
			if (ScoreBonusList == null)
			{
				ScoreBonusList = new List<HouseScoreBonusFlagEffect>();
			}

			RolesDom = Game.Domains.Get<RolesDom>();

			// Initialise the cached score lists - one entry for each role
			foreach(var role in RolesDom.GetRoles())
			{
				CachedRoleScoreList.Add(0);
				CacheDirtyList.Add(true);
			}
		}

		private House House { get { return Entity as House; } }

		public override void OnStart()
		{
			House.Get<LegalHeadChangedEvent>().Subscribe(this);
			House.Get<ActingHeadChangedEvent>().Subscribe(this);
			House.Get<CouncilMemberChangedEvent>().Subscribe(this);

			// Subscribe to skill changes of the heads and council members
			if (House.LegalHead != null) House.LegalHead.Get<CharacterRoles>().SubscribeSafe(this);
			if (House.GetActingHead() != null) House.GetActingHead().Get<CharacterRoles>().SubscribeSafe(this);

			var roleList = RolesDom.GetRoles();
			for (int i = 0; i < roleList.Count; i++)
			{
				var character = RolesDom.GetCouncilMember(House, roleList[i]);
				if (character != null) character.Get<CharacterRoles>().SubscribeSafe(this);
			}

			// No event is sent yet. Listeners may not be subscribed during start, and every entry
			// is already dirty.
			MarkCacheAsDirty(false);
		}

		/// <summary>
		/// Happiness and approval from the last tick change every turn without a dedicated event,
		/// so everything is invalidated and listeners are told once per turn.
		/// </summary>
		public void PreTurnEvent()
		{
			// Just in case something odd slipped through. We want to be sure
			// that we are up to date with strongly dynamic values.
			MarkCacheAsDirty(true);
		}

		public void HandleEvent(Entity entity, CharacterSkillsChangedEventArgs eventArgs)
		{
			// If it's a particular role then don't bother clearing all,
			// only that specific role.
			if (eventArgs.IsChangeForSpecificRole)
			{
				// Skill changes mark the cache and tell listeners the scores changed.
				MarkCacheAsDirty(eventArgs.Role, true);
			}
			else
			{
				MarkCacheAsDirty(true);
			}
		}

		public void HandleEvent(Entity entity, CouncilMemberChangedEventArgs eventArgs)
		{
			// Subscribe/unsub to council member changes. We are only interested in the councillors in this case
			// but not the overall head for our purposes.
			// This also only needs to happen once when the character enters/leaves the role, regardless of how
			// many roles the character is doing.
			if (eventArgs.OldCouncilMember != null)
			{
				eventArgs.OldCouncilMember.Get<CharacterRoles>().UnsubscribeSafe(this);
			}
			if (eventArgs.NewCouncilMember != null)
			{
				eventArgs.NewCouncilMember.Get<CharacterRoles>().SubscribeSafe(this);
			}

			// Only the affected role's score depends on that council seat.
			MarkCacheAsDirty(eventArgs.Role, true);
		}

		public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevLegalHead != null) eventArgs.PrevLegalHead.Get<CharacterRoles>().UnsubscribeSafe(this);
			if (eventArgs.NewLegalHead != null) eventArgs.NewLegalHead.Get<CharacterRoles>().SubscribeSafe(this);

			// The head contributes to every role, so all entries are invalidated.
			MarkCacheAsDirty(true);
		}

		public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevActingHead != null) eventArgs.PrevActingHead.Get<CharacterRoles>().UnsubscribeSafe(this);
			if (eventArgs.NewActingHead != null) eventArgs.NewActingHead.Get<CharacterRoles>().SubscribeSafe(this);

			MarkCacheAsDirty(true);
		}
		
		public void AddScoreBonus(HouseScoreBonusFlagEffect scoreBonus)
		{
			// A null bonus would throw later when its Role is read during calculation.
			if (scoreBonus == null) throw new ArgumentNullException();
			ScoreBonusList.Add(scoreBonus);
			MarkCacheAsDirty(true);
		}

		public void RemoveScoreBonus(HouseScoreBonusFlagEffect scoreBonus)
		{
			// An event is only sent when something was actually removed, which avoids spurious
			// notifications.
			if (ScoreBonusList.Remove(scoreBonus))
			{
				MarkCacheAsDirty(true);
			}
		}

		public float GetRoleScore(HouseRole role, IList<Character> nonParticipatingCharacterList = null)
		{
			// Only the full-participation score is cached. Any exclusion list changes the result,
			// so it is computed fresh every time and the cache is left alone.
			if (nonParticipatingCharacterList == null || nonParticipatingCharacterList.Count == 0)
			{
				// Roles index both cache lists directly, so each HouseRole value must lie between
				// zero and the number of roles seen at attach time, or this throws.
				int roleIndex = (int)role;
				if (CacheDirtyList[roleIndex])
				{
					CachedRoleScoreList[roleIndex] = CalculateRoleScore(role, nonParticipatingCharacterList);
					CacheDirtyList[roleIndex] = false;
				}
				return CachedRoleScoreList[roleIndex];
			}
			else
			{
				return CalculateRoleScore(role, nonParticipatingCharacterList);
			}
		}

		/// <summary>
		/// Mark the values as being dirty because something may have changed.
		/// </summary>
		/// <param name="generateEvent">True to publish a scores changed event.</param>
		internal void MarkCacheAsDirty(bool generateEvent = true)
		{
			for (int i = 0; i < CacheDirtyList.Count; i++)
				CacheDirtyList[i] = true;

			if (generateEvent)
			{
				// The event args are pooled, so they go back to the pool once Publish returns.
				// Subscribers must not keep a reference to them.
				using (var eventArgs = HouseRoleScoresChangedEventArgs.Get())
				{
					Publish(eventArgs);
				}
			}
		}

		private void MarkCacheAsDirty(HouseRole role, bool generateEvent)
		{
			CacheDirtyList[(int)role] = true;

			if (generateEvent)
			{
				using (var eventArgs = HouseRoleScoresChangedEventArgs.Get())
				{
					Publish(eventArgs);
				}
			}
		}

		/// <summary>
		/// Calculates the role score without doing anything to the cache. Don't call this too often.
		/// </summary>
		public float CalculateRoleScore(HouseRole role, IList<Character> nonParticipatingCharacterList = null, LazyText working = null)
		{
			float score = 0;

			// Get the head
			Character character = House.GetCurrentHead();
			if (character != null && character.IsEnabled && (nonParticipatingCharacterList == null || !nonParticipatingCharacterList.Contains(character)))
			{
				// This repeats the GetEmotionMultiplier rule inline, but it has no null check, so
				// a head without CharacterEmotion throws here.
				var happinessLastTick = character.Get<CharacterEmotion>().LastTickHappiness * 0.5f;
				if (happinessLastTick > 0) happinessLastTick *= 0.5f;

				var skillLevel = character.Get<CharacterRoles>().GetSkillLevel(role);
				var headScore = skillLevel*(1 + happinessLastTick);
				score += headScore;

				if (working != null)
				{
					working.Append(Environment.NewLine).AppendColorCodedSigned(headScore, 1).Append(" ",character);
					working.Append(Environment.NewLine + "        ").AppendNeutral((int)Math.Round(skillLevel)).Append(" Skill");
					// ExpectedMaxScore turns fractions into percentages here, so an adjusted
					// happiness of 0.1 shows as +10%.
					working.Append(Environment.NewLine + "        ").AppendColorCodedSigned((int)Math.Round(ExpectedMaxScore * happinessLastTick), suffix: "%").Append(" Happiness Last Turn (")
						.AppendColorCoded((int)Math.Round(ExpectedMaxScore * character.Get<CharacterEmotion>().LastTickHappiness)).Append(")");
				}
			}

			var heir = RolesDom.GetCouncilMember(House, role);
			if (heir != null && heir.IsEnabled && (nonParticipatingCharacterList == null || !nonParticipatingCharacterList.Contains(heir)))
			{
				var happinessLastTick = heir.Get<CharacterEmotion>().LastTickHappiness * 0.5f;
				if (happinessLastTick > 0) happinessLastTick *= 0.5f;
				var approvalLastTick = heir.Get<CharacterRoles>().ApprovalToHeadLastTick * 0.5f;
				if (approvalLastTick > 0) approvalLastTick *= 0.5f;

				var skillLevel = heir.Get<CharacterRoles>().GetSkillLevel(role);

				// A councillor's skill is scaled by both happiness and approval of the head. With
				// skill 40, happiness 0.4 (giving 0.1) and approval -0.2 (giving -0.1), the score
				// is 40.
				var heirScore = skillLevel*(1 + happinessLastTick + approvalLastTick);
				score += heirScore;

				if (working != null)
				{
					working.Append(Environment.NewLine).AppendColorCodedSigned(heirScore, 1).Append(" ",heir);
					working.Append(Environment.NewLine + "        ").AppendNeutral((int)Math.Round(skillLevel)).Append(" Skill");
					working.Append(Environment.NewLine + "        ").AppendColorCodedSigned((int)Math.Round(ExpectedMaxScore * happinessLastTick), suffix: "%").Append(" Happiness Last Turn (")
						.AppendColorCoded((int)Math.Round(ExpectedMaxScore * heir.Get<CharacterEmotion>().LastTickHappiness)).Append(")");
					working.Append(Environment.NewLine + "        ").AppendColorCodedSigned((int)Math.Round(ExpectedMaxScore * approvalLastTick), suffix: "%").Append(" Opinion Last Turn (")
						.AppendColorCoded((int)Math.Round(ExpectedMaxScore * heir.Get<CharacterRoles>().ApprovalToHeadLastTick)).Append(")");
				}
			}

			// Handle score bonuses
			for (int i = 0; i < ScoreBonusList.Count; i++)
			{
				var modifier = ScoreBonusList[i];
				if (modifier.Role == role)
				{
					score += modifier.Amount;
					if (working != null)
					{
						working.Append(Environment.NewLine).AppendColorCodedSigned((int)ScoreBonusList[i].Amount).Append(" ",ScoreBonusList[i].GetReasonDescription());
					}
				}
			}

			// Handle score bonuses based on attributes on the home system of this house
			if (House.HomeSystem != null)
			{
				using (var flags = House.HomeSystem.Get<EntityFlags>().GetAllFlagEffects<HouseScoreBonusOnSystemFlagEffect>())
				{
					for (int i = 0; i < flags.Count; i++)
					{
						var bonus = flags[i].GetAmount(role);

						// The description is only listed for a nonzero amount. Adding zero leaves
						// the score unchanged, so the unconditional add below is harmless.
						if (bonus != 0)
						{
							if (working != null)
							{
								working.Append(Environment.NewLine).Append(flags[i].GetDescriptionWithReason());
							}
						}

						score += bonus;
					}
				}
			}

			// Clamp to full range
			score = Math.Max(0, score);
			return score;
		}

		/// <summary>
		/// Gets the score tooltip for that role score. This shows the effect that
		/// both a characters skill and some flags etc.
		/// </summary>
		public LazyText GetScoreWorkingAsTooltip(HouseRole role)
		{
			var stringBuilder = LazyText.Get();

			// The detailed numbers are only built for the player's own house. Other houses show
			// just the effects lines.
			if (House.IsPlayerHouse())
			{
				var numbersBuilder = LazyText.Get();
				stringBuilder.Append(RolesDom.GetRoleAreaName(role)).Append(": ").AppendNeutral(CalculateRoleScore(role,null,numbersBuilder));
				stringBuilder.Append(Environment.NewLine);
				stringBuilder.Append(numbersBuilder);
				stringBuilder.Append(Environment.NewLine);
				stringBuilder.Append(Environment.NewLine);
			}

			// Add in special distinctions
			stringBuilder.Append("Effects");
			foreach(var lineFactory in RolesDom.HouseRoleLineFactories)
			{
				// The effects lines use the cached score, while the header above uses a fresh
				// calculation. The two can differ only if the cache is stale.
				var line = lineFactory.GetLine(House, role, GetRoleScore(role));
				if (line != null)
					stringBuilder.Append(Environment.NewLine).Append(line);
			}

			return stringBuilder;
		}
	}
}
