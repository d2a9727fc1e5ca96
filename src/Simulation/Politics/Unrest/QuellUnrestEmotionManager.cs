/*
 * A galaxy-level component that keeps quell-unrest emotions in step with changes in who serves
 * whom and who acts as ruler. OnAttach caches the core domain and OnStart subscribes to the
 * master-change and acting-ruler-change events, so attach must come before start. Each event
 * re-evaluates the quell-unrest emotions of the affected characters through
 * UpdateStateExceptional. An integrity check walks every character and reports any such emotion
 * with nonzero intensity that is held by a non-ruler, or that belongs to an inactive assignment or
 * to an assignment aimed at a system other than the holder's home system.
 */
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
	[AttachOnCreate(typeof(Galaxy), false)]
	internal class QuellUnrestEmotionManager : Component, IIntegrityChecker, IEntityEventSubscriber<CharacterMasterChangedEventArgs>, IEntityEventSubscriber<ActingRulerChangedEventArgs>
	{
		public override void OnAttach()
		{
			CoreDom = Game.Domains.Get<CoreDom>();
		}

		public override void OnStart()
		{
			CoreDom.EdgeChanges.CharacterMasterChangedEvent.Subscribe(this);
			CoreDom.EdgeChanges.ActingRulerChangedEvent.Subscribe(this);
		}

		void IIntegrityChecker.IntegrityCheck(IntegrityReport report)
		{
			System.Collections.Generic.IList<Character> characterList = Game.Galaxy.CharacterList;
			for (int i = 0; i < characterList.Count; i++)
			{
				CharacterEmotion characterEmotion = characterList[i].Get<CharacterEmotion>();
				// The check expects every character to have a CharacterEmotion; EnsureCorrect, by
				// contrast, tests for null.
				for (int j = 0; j < characterEmotion.ActiveEmotionList.Count; j++)
				{
					QuellUnrestEmotion quellUnrestEmotion = characterEmotion.ActiveEmotionList[j] as QuellUnrestEmotion;
					// Emotions at zero intensity are not checked, since UpdateStateExceptional has
					// already stopped driving them.
					if (quellUnrestEmotion != null && quellUnrestEmotion.Intensity != 0f)
					{
						// The checks form an else-if chain, so each emotion reports at most its
						// first failure.
						if (!characterList[i].IsCurrent() || !characterList[i].IsRuler())
						{
							report.AddFailure(characterList[i].ToString() + " has a quell unrest emotion but they are not a ruler");
						}
						else if (quellUnrestEmotion.Assignment.State == TaskAssignment.Assignment.AssignmentState.Inactive)
						{
							report.AddFailure(characterList[i].ToString() + " has a quell unrest emotion for an inactive assignment");
						}
						else if (quellUnrestEmotion.Assignment.TargetSystem != characterList[i].GetHomeSystem())
						{
							report.AddFailure(characterList[i].ToString() + " has a quell unrest emotion for an active assignment targetting a different system");
						}
					}
				}
			}
		}

		void IEntityEventSubscriber<CharacterMasterChangedEventArgs>.HandleEvent(Entity entity, CharacterMasterChangedEventArgs eventArgs)
		{
			// Characters that are not current are ignored entirely.
			if (eventArgs.Character.IsCurrent())
			{
				EnsureCorrect(eventArgs.Character);
				// When the character is a leader, the current head of each subject house returned
				// by the traversal is re-evaluated as well.
				if (eventArgs.Character.IsLeader())
				{
					using (PooledList<House> subjects = CoreDom.Traversal.GetSubjects(eventArgs.Character.House))
					{
						for (int i = 0; i < subjects.Count; i++)
						{
							EnsureCorrect(subjects[i].GetCurrentHead());
						}
					}
				}
			}
		}

		private static void EnsureCorrect(Character character)
		{
			if (character != null)
			{
				CharacterEmotion characterEmotion = character.Get<CharacterEmotion>();
				if (characterEmotion != null)
				{
					for (int i = 0; i < characterEmotion.ActiveEmotionList.Count; i++)
					{
						QuellUnrestEmotion quellUnrestEmotion = characterEmotion.ActiveEmotionList[i] as QuellUnrestEmotion;
						if (quellUnrestEmotion != null)
						{
							quellUnrestEmotion.UpdateStateExceptional();
						}
					}
				}
			}
		}

		void IEntityEventSubscriber<ActingRulerChangedEventArgs>.HandleEvent(Entity entity, ActingRulerChangedEventArgs eventArgs)
		{
			// Only the previous acting ruler is rechecked here, so an emotion whose ruler test now
			// fails gets its intensity cleared.
			if (eventArgs.PrevActingRuler != null)
			{
				EnsureCorrect(eventArgs.PrevActingRuler);
			}
		}

		private CoreDom CoreDom;
	}
}
