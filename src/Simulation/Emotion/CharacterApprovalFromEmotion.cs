/*
 * Updates the approval that characters hold toward those responsible for an emotion: when the
 * emotion is added, revealed or a new character becomes visible, a one-time initial amount is
 * added, and before every tick a decayed incremental amount is added. Each emotion keeps a
 * reference approval per observer, and relationship approval toward each responsible party changes
 * by the emotion's amount times that party's portion. Observers are the affected character plus,
 * unless the emotion is hidden to all others, the living characters that know the affected
 * character. OnAttach caches the emotion domain and this character's CharacterEmotion, which the
 * handlers rely on.
 */
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using log4net;
using System.Collections.Generic;
using System.Linq;
namespace Telmetra.StarDynasties.Engine.Simulation.Emotion {
    [AttachOnEnable(typeof(Character))]
    [DetachOnDisable]
    [After( typeof( CharacterEmotion ) )]
    internal class CharacterApprovalFromEmotion : CharacterComponent, IPreTickEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled {


        private static readonly ILog Log        = LogManager.GetLogger(typeof(CharacterApprovalFromEmotion));
        /// <summary>
        /// Because this is the constant false, every trace block below is skipped and its message
        /// strings are never built.
        /// </summary>
        private static readonly bool IsTraceLoggingEnabled  = false;


        private EmotionDom EmotionDom;

		private CharacterEmotion CharacterEmotion;


		/// <summary>
		/// Must run before any handler here, since PreTickEvent and DecayIncrementApproval read
		/// these two cached fields.
		/// </summary>
		public override void OnAttach( ) {

            EmotionDom = Game.Domains.Get<EmotionDom>( );
			CharacterEmotion = Character.Get<CharacterEmotion>( );
		}

        /* Triggers */

		public void PreTickEvent( ) {

			// Relationship approvals are decayed before this tick's increments are added below, so
			// an increment added now is not decayed until the next tick.
			Character.DecayRelationshipApprovals( );

			if ( IsTraceLoggingEnabled )
				Log.Debug( "PreTick for " + Character );

			// Emotions with no responsible party are skipped because there is no relationship to
			// change.
			foreach ( InternalEmotion emotion in CharacterEmotion.ActiveEmotionList.Where(m => m.ResponsiblePartyList.Any() )) {

				if ( IsTraceLoggingEnabled )
					Log.Debug( "Updating approvals of " + emotion.EffectedCharacter + " for {" + emotion + "}" );

				// The affected character is always updated, hidden emotion or not.
				DecayIncrementApproval( emotion, emotion.EffectedCharacter );

				if ( ! emotion.IsHiddenToAllOther( ) ) {

					// The using block disposes the pooled list when the loop ends, so it must not
					// be kept past it.
					using ( PooledList<Character> knowsCharList = emotion.EffectedCharacter.GetLivingCharactersThatKnowThis( ) ) {

						for ( int i = 0; i < knowsCharList.Count; i++ ) {

							if ( IsTraceLoggingEnabled )
								Log.Debug( "Updating approvals of " + knowsCharList[i] + " for {" + emotion + "}" );

							DecayIncrementApproval( emotion, knowsCharList[i] );
						}
					}
				}
			}
		}

		/// <summary>
		/// Works in two directions: the visible character's active emotions are applied with this
		/// character as observer, then emotions of characters this one already knows are applied
		/// through the event's relationship, weighted by the visible character's responsibility for
		/// them.
		/// </summary>
		public void CharacterBecameVisible( CharacterVisibilityEventArgs eventArgs ) {

			// Introduce emotions between the new target character (eventArgs.TargetCharacter) and your character (this.character)
			//
			if ( eventArgs.TargetCharacter.IsAlive( ) ) {

				IList<InternalEmotion> knownEmotionList = eventArgs.TargetCharacter.Get<CharacterEmotion>( ).ActiveEmotionList;

				for ( int i = 0; i < knownEmotionList.Count; i++ ) {

					ApplyInitialApproval( knownEmotionList[ i ], Character );
				}
			}


			// Introduce emotions between your character (this.character) and characters that your chacter knows about
			//
			IList<CharacterRelationship> relationshipList = Character.RelationshipList;

			for ( int i = 0; i < relationshipList.Count; i++ ) {

				Character targetChar = relationshipList[ i ].TargetCharacter;

				// The visible character is excluded here because the first block already covered
				// its emotions; dead characters contribute nothing.
				if ( targetChar != eventArgs.TargetCharacter && targetChar.IsAlive( ) ) {

					IList<InternalEmotion> knownEmotionList = targetChar.Get<CharacterEmotion>( ).ActiveEmotionList;

					for ( int j = 0; j < knownEmotionList.Count; j++ ) {

						InternalEmotion emotion = knownEmotionList[ j ];
						float portion = emotion.GetResponsibilityPortion( eventArgs.TargetCharacter );

						// A portion of 0 means the visible character is not responsible, so no
						// approval would be added.
						if ( portion != 0.0f )
							ApplyInitialApproval( emotion, eventArgs.Relationship, portion );
					}
				}
			}
		}

		public void EmotionAdded( InternalEmotion emotion ) {

			if ( emotion.ResponsiblePartyList.Count == 0 )
				return;


			// Unlike PreTickEvent, the hidden check only limits who beyond the affected character
			// is updated.
			ApplyInitialApproval( emotion, emotion.EffectedCharacter );

			if ( ! emotion.IsHiddenToAllOther( ) )
			{
				using ( PooledList<Character> knowsCharList = emotion.EffectedCharacter.GetLivingCharactersThatKnowThis( ) ) {

					for ( int i = 0; i < knowsCharList.Count; i++ ) {

						ApplyInitialApproval( emotion, knowsCharList[i] );
					}
				}
			}
        }

        /// <summary>
        /// Only characters that know the affected character are updated; the affected character
        /// itself is not visited here. Finished emotions and emotions without responsible parties
        /// are ignored.
        /// </summary>
        public void EmotionRevealed(InternalEmotion emotion) {

            if (emotion.IsFinished || ! emotion.ResponsiblePartyList.Any())
                return;

            using (PooledList<Character> knowsCharList = emotion.EffectedCharacter.GetLivingCharactersThatKnowThis())
            {
                for (int i = 0; i < knowsCharList.Count; i++) {

                    ApplyInitialApproval(emotion, knowsCharList[i]);
                }
            }
        }

        /* Implemenation */

        private void ApplyInitialApproval( InternalEmotion emotion, Character character ) {

            // For each responsible party other than the affected character and the observer, looks
            // up the observer's relationship to that party; parties with no relationship are
            // skipped.
            IList<ResponsibleParty> respPartyList = emotion.ResponsiblePartyList;

            for ( int i = 0; i < respPartyList.Count; i++ ) {

                ResponsibleParty responsibleParty = respPartyList[ i ];

                // Don't run this conditions if the observer is the responsible character themselves OR the responsible character is the person who will get the relationship.  For that condition call ApplyInitialAproval( ... ) above with Character instead of Responsible Party.Character
                if ( responsibleParty.Character != emotion.EffectedCharacter && responsibleParty.Character != character ) {

                    CharacterRelationship observerResponsibleRel = character.GetRelationship( responsibleParty.Character );

                    if ( observerResponsibleRel != null )
                        ApplyInitialApproval( emotion, observerResponsibleRel, responsibleParty.Portion );
                }
            }
        }

        private void ApplyInitialApproval( InternalEmotion emotion, CharacterRelationship observerResponsibleRel, float responsibilityPortion ) {

            // The reference approval is computed and stored for the relationship's source
            // character, so later decay in DecayIncrementApproval starts from this value.
            float initialReferenceApproval = emotion.CalcInitialReferenceApproval( observerResponsibleRel.SourceCharacter );

            emotion.SetReferenceApproval(observerResponsibleRel.SourceCharacter, initialReferenceApproval);

            if ( IsTraceLoggingEnabled )
                Log.Debug( "Adding initial approval for {" + emotion + "} on " + emotion.EffectedCharacter );

            // Scaled by responsibility: an initial reference approval of 10 with a portion of 0.5
            // adds 5.
            observerResponsibleRel.AddApproval( initialReferenceApproval * responsibilityPortion );
        }

        private void DecayIncrementApproval( InternalEmotion emotion, Character character ) {

			// New reference = decayed old reference + increment; e.g. old 8 decayed to 6 with
			// increment 2 gives 8. Only the increment, not the decayed total, reaches
			// relationships below.
			float incrementalRefApproval = emotion.CalcIncrementalReferenceApproval( character );

			if ( IsTraceLoggingEnabled )
				Log.Debug( "Updating reference approval for {" + emotion + "} on " + emotion.EffectedCharacter );

            emotion.SetReferenceApproval(character, EmotionDom.CalculateApprovalAfterTickDecay(emotion.GetReferenceApproval(character), character) + incrementalRefApproval);              

			IList<ResponsibleParty> respPartyList = emotion.ResponsiblePartyList;

			for ( int i = 0; i < respPartyList.Count; i++ ) {

				ResponsibleParty responsibleParty = respPartyList[ i ];

				if ( responsibleParty.Character != emotion.EffectedCharacter && responsibleParty.Character != character ) {

					CharacterRelationship observerResponsibleRel = character.GetRelationship( responsibleParty.Character );

					if ( observerResponsibleRel != null ) {

						if ( IsTraceLoggingEnabled )
							Log.Debug( "Adding incremental approval for {" + emotion + "} on " + emotion.EffectedCharacter );

                        // An increment of 2 with a portion of 0.25 adds 0.5 to this relationship.
                        observerResponsibleRel.AddApproval( incrementalRefApproval * responsibleParty.Portion );
					}
				}
			}
		}
	}
}
