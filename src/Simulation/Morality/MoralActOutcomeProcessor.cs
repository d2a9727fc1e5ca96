#region Using Directives

using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Components;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
	/// <summary>
	/// Evaluates opinion effects and other consequences for a character for one moral act.
	/// </summary>
	class MoralActOutcomeProcessor
	{
		#region --- Static Area ---

		static readonly ILog Log = LogManager.GetLogger(typeof(MoralActOutcomeProcessor));
		
		private const int SocialDebtBufferSize = 32;
		/// <summary>
		/// The expected number of acts processed in one pass, used as the initial list capacity.
		/// </summary>
		private const int ExpectedMaxActs = 32;

		/// <summary>
		/// Reused list buffer to avoid allocating and GC'ing a new buffer for each MoralAct processed.
		/// </summary>
		[ThreadStatic]
		private static List<SocialDebt> SocialDebtBuffer;

		#endregion --- Static Area ---

		#region --- Instance Area ---


		Game Game;
		MoralityDom MoralityDom;
		ChargingDom ChargingDom;
		OpinionDom OpinionDom;
		KinshipDom KinshipDom;
		SocialDebtStrengthComparer SocialDebtStrengthComparer;


		/// <summary>
		/// Constructs a MoralActOutcomeProcessor.
		/// </summary>
		public MoralActOutcomeProcessor( Game game )
		{
			Game = game;
			SocialDebtStrengthComparer = new SocialDebtStrengthComparer();
			MoralityDom = Game.Domains.Get<MoralityDom>();
			OpinionDom = Game.Domains.Get<OpinionDom>();
			ChargingDom = Game.Domains.Get<ChargingDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
		}

		/// <summary>
		/// Returns the outcomes after processing the acts, and supporting responses where appropriate.  If
		/// propagateChanges is true, the outcome effects, including moral debt 
		/// are applied to characters directly.  Callers must take care that this has not been previously applied,
		/// otherwise the effects could be applied twice. 
		/// </summary>
		/// <param name="moralActs">The acts to process.</param>
		/// <param name="propagateChanges">Whether the outcome effects are applied to the characters.</param>
		public IList<MoralActOutcome> GetOutcomes( IEnumerable<MoralAct> moralActs, bool propagateChanges, EventUpdate update, bool immediateDebtResolution )
		{
			// The buffer is thread-static, so each thread needs its own lazily created instance; a
			// field initializer would only run on the first thread.
			if ( SocialDebtBuffer == null )
			{
				SocialDebtBuffer = new List<SocialDebt>( SocialDebtBufferSize );
			}

			// make copy incase new MoralActs added due to response crimes
			using ( var acts = PooledList<MoralAct>.Get( ExpectedMaxActs ) )
			{
				foreach ( MoralAct act in moralActs )
				{
					acts.Add( act );
				}
				// No acts means no outcomes; an empty list is returned without touching any
				// domain.
				if ( acts.Count == 0 )
				{
					return MemoryHelper.EmptyList<MoralActOutcome>();
				}

				List<MoralActOutcome> result = new List<MoralActOutcome>();

				// Count is read on every pass because a justice act may be inserted during the
				// loop, and that act must also be processed.
				for ( int i = 0; i < acts.Count; i++ )
				{
					MoralAct act = acts[i];
					// Knowledge starts at the act's strength and is moved toward zero by each
					// reciprocal rule found, so it ends as the strength left after old debts are
					// settled.
					int knowledge = act.Strength;
					List<MoralRule> reciprocalRules = null;

					if ( act.ActType == MoralActType.Favour )
					{
						reciprocalRules = IdentifyReciprocalRulesForFavour( act, ref knowledge );
					}
					else if ( act.ActType == MoralActType.Crime )
					{
						int deliveredJusticeStrength = 0;
						reciprocalRules = IdentifyReciprocalRulesForCrime( act, ref knowledge, ref deliveredJusticeStrength );
						IdentifyImplicitAvengeRulesForCrime( ref reciprocalRules, act, ref knowledge );

						// Integer division truncates toward zero, so a total of 2 gives 0 and no
						// justice act is created; a total of 7 gives 2.
						deliveredJusticeStrength /= 3; // arbitrarily set to be a third so that it does not overwhelm the social state of a character

						if ( deliveredJusticeStrength > 0 )
						{
							// create the related thou shalt effect for delivering justice, this will just serve to calm particpants
							MoralAct deliveredJusticeAct = new MoralAct( Game, "Charging.DeliveredJusticeShalt", MoralActType.ThouShalt, act.Actor, act.TargetCharacter );

							deliveredJusticeAct.AddMoralRule( new MoralRule( Game, "Charging.DeliveredJusticeMoralRule", deliveredJusticeStrength ) );

							// The act goes in just after the current one so it is handled next in
							// this same pass, before later acts.
							acts.Insert( i + 1, deliveredJusticeAct );
						}
					}

					// Acts a character does to themselves produce no outcome at all, not even an
					// unpropagated one.
					if ( act.Actor != act.TargetCharacter )
					{
						// An outcome is only built when there is something to weigh, either the
						// act's own rules or some reciprocal rule.
						if ( act.RuleList.Count > 0 || (reciprocalRules != null && reciprocalRules.Count > 0) )
						{
							MoralActOutcome outcome = new MoralActOutcome( Game, act, knowledge, reciprocalRules, propagateChanges, update );
							if ( propagateChanges )
							{
								// cause an instant opinion effect 
								using ( var rules = (PooledList<MoralRule>)outcome.AppendMoralRules() )
								{
									for ( int k = 0; k < rules.Count; k++ )
									{
										var rule = rules[k];
										if ( rule.RuleType == MoralRuleType.ThouShaltNot ||
											 rule.RuleType == MoralRuleType.ThouShalt )
										{
											// Only crime and thou-shalt rules give an instant
											// opinion effect here; favour rules do not.
											OpinionDom.AddOpinion( update, outcome.Actor, rule );
										}
									}
								}

								// When resolution is deferred, PostProcess is not called here, so
								// ResultingDebt is read as it stands without it.
								if ( immediateDebtResolution )
								{
									outcome.PostProcess();
								}

								// The same debt object is added to both characters, so each side
								// sees the same debt.
								if ( outcome.ResultingDebt != null )
								{
									// apply the debt to the character's creating the crime or good deed.
									act.Actor.Get<CharacterSocialDebt>().AddDebt( outcome.ResultingDebt );
									act.TargetCharacter.Get<CharacterSocialDebt>().AddDebt( outcome.ResultingDebt );
								}
								if ( update != null )
								{
									// we always record the first outcome that's part of an event global outcome list, then we
									// do the rest as consequences or records. This lets us open the UI popup to the first outcome (which is typically the antagonist one) when we click through when bringing the update up.
									if ( update.OutcomeList.Count == 0 )
									{
										// sets the needed parameter for the associated story text which is:
										// ?MoralOutcome = outcome.GetAnalysis()
										update.SetParameter( "MoralOutcome", outcome );
									}

									update.AddOutcome( outcome );

									// only add as a change record if the player is not already one of the main relatedCharacters in the event
									bool isMainRelated = false;
									// The outcome's actor is compared with the event's related
									// characters to decide if a separate change record is needed.
									for(int relIdx = 0; relIdx < update.RelatedCharacterByMinImportanceList.Count; relIdx++)
									{
										if(update.RelatedCharacterByMinImportanceList[relIdx].Character == outcome.Actor)
										{
											isMainRelated = true;
											break;
										}
									}
									if ( isMainRelated == false )
									{
										Game.Events.AddChangeRecord( "Morality.OutcomeRecord", outcome, null, null, null, null );
									}

									// if this outcome mentions justice, look for a better main story, especially if player is in the crime escalation chain in any way
									if ( reciprocalRules != null )
									{
										for ( int j = 0; j < reciprocalRules.Count; j++ )
										{
											ReciprocalMoralRule reciprocalRule = reciprocalRules[j] as ReciprocalMoralRule;
											if ( reciprocalRule != null && reciprocalRule.ReciprocalRuleType == ReciprocalMoralRuleType.Justice )
											{
												// The player sees the update if they were the victim
												// of the punished crime or their house is on the
												// charge chain.
												if ( reciprocalRule.Debt.TargetCharacter.IsPlayerCharacter() ||
													 IsPlayerInEscalationChain(reciprocalRule.Debt, act.Actor) )
												{
													update.AddShownAdditionalToCharacter( Game.PlayerCharacter, false );
												}
											}
										}
									}
								}
							}
							result.Add( outcome );
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Go through the lists of favours and crimes to find ones that may be used to
		/// boost or reduce this rule.
		/// 
		/// Forgiveness: When using a favour one may be forgiving of crimes that the 
		///     Target committed against the Actor, thus reducing the impact of using the favour
		///     (up to the act's max additional reciprocal strength).
		/// Repayment: When using a favour one may subtract strength from a favour using the
		///     target as benfactor.
		/// Redemption: When using a favour, one may subtract a crime committed by the Actor
		///     along with subtracting a favour's strength from this rule.
		/// </summary>
		/// <param name="act"></param>
		/// <param name="strength"></param>
		private List<MoralRule> IdentifyReciprocalRulesForFavour( MoralAct act, ref int strength )
		{
			var debtBuffer = SocialDebtBuffer;

			List<MoralRule> reciprocalRules = null;
			// For a favour, a positive maximum is the room left for forgiving crimes the target
			// did to the actor.
			int unForgivenStrength = act.MaxAdditionalReciprocalStrength;
			// handle forgiveness or ingratitude cases
			if ( unForgivenStrength > 0 )
			{
				MoralityDom.AppendCrimesAccountableFor( act.TargetCharacter, debtBuffer );

				for ( int i = 0; i < debtBuffer.Count; i++ )
				{
					SocialDebt crime = debtBuffer[i];
					if ( crime.TargetCharacter == act.Actor )
					{
						// Crime strength is negative, so it is negated: with 5 room and a crime of
						// -3, 3 is forgiven and 2 room remains.
						int forgivenessStrength = Math.Min( unForgivenStrength, -1 * crime.Strength );
						// Forgiveness adds a positive amount to knowledge, so forgiving crimes
						// makes the favour weigh more.
						AddReciprocalMoralRule( ref reciprocalRules, ref strength, crime, forgivenessStrength, ReciprocalMoralRuleType.Forgiveness );
						unForgivenStrength -= forgivenessStrength;
						if ( unForgivenStrength <= 0 )
						{
							break;
						}
					}
				}

				// The shared buffer must be empty before the next Append call, or old debts would
				// be seen again.
				debtBuffer.Clear();
			}

			// handle repayment
			if ( strength > 0 )
			{
				MoralityDom.AppendFavoursThatCanBeCalledInBy( act.TargetCharacter, debtBuffer );

				for ( int i = 0; i < debtBuffer.Count; i++ )
				{
					SocialDebt favour = debtBuffer[i];
					if ( favour.TargetCharacter == act.Actor )
					{
						// With strength 4 and an owed favour of 6, the rule is -4 and strength
						// falls to zero, ending the search.
						int repaymentStrength = -1 * Math.Min( strength, favour.Strength );
						AddReciprocalMoralRule( ref reciprocalRules, ref strength, favour, repaymentStrength, ReciprocalMoralRuleType.Repayment );

						if ( strength == 0 )
						{
							break;
						}
					}
				}

				debtBuffer.Clear();
			}

			// handle redemption
			if ( strength > 0 )
			{
				MoralityDom.AppendCrimesAccountableFor( act.Actor, debtBuffer );

				for ( int i = 0; i < debtBuffer.Count; i++ )
				{
					SocialDebt crime = debtBuffer[i];
					if ( crime.TargetCharacter == act.TargetCharacter )
					{
						// Both values are at or below zero here: strength 4 against a crime of -6
						// gives -4, so only what is left is spent.
						int redemptionStrength = Math.Max( -1 * strength, crime.Strength );
						AddReciprocalMoralRule( ref reciprocalRules, ref strength, crime, redemptionStrength, ReciprocalMoralRuleType.Redemption );

						if ( strength == 0 )
						{
							break;
						}
					}
				}

				debtBuffer.Clear();
			}

			return reciprocalRules;
		}
		
		/// <summary>
		/// Go through the lists of favours and crimes to find ones that may be used to
		/// boost or reduce this crime.
		/// 
		/// Ingratitude: When committing a crime one may disregard favours that the 
		///     Actor owes the Target.
		/// Punishment / Justice: A crime may punish crimes the Target committed that the Actor
		///     can punish, most serious first; it is justice if the Actor is charged to punish it.
		/// Wasted goodwill: Any remaining crime strength wastes favours the Target owes the Actor.
		/// </summary>
		/// <param name="act"></param>
		/// <param name="strength"></param>
		/// <param name="deliveredJusticeStrength"></param>
		private List<MoralRule> IdentifyReciprocalRulesForCrime( MoralAct act, ref int strength, ref int deliveredJusticeStrength )
		{
			var debtBuffer = SocialDebtBuffer;

			List<MoralRule> reciprocalRules = null;
			// For a crime, a negative maximum is the room for ignoring favours the actor owes the
			// target.
			int unForgivenStrength = act.MaxAdditionalReciprocalStrength;
			// handle ingratitude cases
			if ( unForgivenStrength < 0 )
			{
				MoralityDom.AppendFavoursThatCanBeCalledInBy( act.TargetCharacter, debtBuffer );

				for ( int i = 0; i < debtBuffer.Count; i++ )
				{
					SocialDebt favour = debtBuffer[i];
					if ( favour.TargetCharacter == act.Actor )
					{
						// With room -5 and a favour of 3, the rule is -3 and room -2 remains; the
						// loop stops once room reaches zero.
						int forgivenessStrength = Math.Max( unForgivenStrength, -1 * favour.Strength );
						AddReciprocalMoralRule( ref reciprocalRules, ref strength, favour, forgivenessStrength, ReciprocalMoralRuleType.Ingratitude );
						unForgivenStrength -= forgivenessStrength;
						if ( unForgivenStrength >= 0 )
						{
							break;
						}
					}
				}

				debtBuffer.Clear();
			}

			// add complaints and punishment if possible
			if ( strength < 0 )
			{
				MoralityDom.AppendCrimesThatCanBePunished( act.TargetCharacter, act.Actor, debtBuffer );

				// sort the array so most serious crimes come first
				debtBuffer.Sort( SocialDebtStrengthComparer );

				for ( int i = 0; i < debtBuffer.Count; i++ )
				{
					SocialDebt crime = debtBuffer[i];
					// Strength and crime strength are both negative, so this is the smaller size
					// as a positive number: strength -4 against a crime of -6 gives 4.
					int punishmentStrength = -1 * Math.Max( strength, crime.Strength );
					if ( MoralityDom.IsChargedToPunish( act.Actor, crime ) )
					{
						// the Actor is charged to punish this crime, so he can deliver justice
						AddReciprocalMoralRule( ref reciprocalRules, ref strength, crime, punishmentStrength, ReciprocalMoralRuleType.Justice );
						// Only punishment the actor is charged to give counts toward the later
						// delivered-justice act.
						deliveredJusticeStrength += punishmentStrength;
					}
					else
					{
						AddReciprocalMoralRule( ref reciprocalRules, ref strength, crime, punishmentStrength, ReciprocalMoralRuleType.Punishment );
					}

					if ( strength == 0 )
					{
						break;
					}
				}

				debtBuffer.Clear();
			}

			// wasted goodwill for any remaining crimes
			if ( strength < 0 )
			{
				unForgivenStrength = strength;
				MoralityDom.AppendFavoursThatCanBeCalledInBy( act.Actor, debtBuffer );
				for ( int i = 0; i < debtBuffer.Count; i++ )
				{
					SocialDebt favour = debtBuffer[i];
					if ( favour.TargetCharacter == act.TargetCharacter )
					{
						// Remaining strength -5 against a favour of 3 wastes 3 and leaves -2;
						// strength itself does not change in this step.
						int wastedStrength = Math.Min( -1 * unForgivenStrength, favour.Strength );
						if ( reciprocalRules == null )
						{
							reciprocalRules = new List<MoralRule>();
						}
						reciprocalRules.Add( new WastedGoodwillMoralRule( Game, favour, wastedStrength ) );
						
						unForgivenStrength += wastedStrength;

						if ( unForgivenStrength == 0 )
						{
							break;
						}
					}
				}

				debtBuffer.Clear();
			}

			return reciprocalRules;
		}

		/// <summary>
		/// Determine if the player is in the escalation chain of a social debt crime.
		/// </summary>
		bool IsPlayerInEscalationChain( SocialDebt crime, Character actualPunisher )
		{
			// first determine the house to charge, but skip the same house as the punisher if current head
			House charge = crime.TargetCharacter.IsLegal() || (!crime.TargetCharacter.IsAdult() && crime.TargetCharacter.House != null && KinshipDom.IsDescendant( crime.TargetCharacter.House.GetCurrentHead(), crime.TargetCharacter ))
				? crime.TargetCharacter.House : ChargingDom.GetHouseToCharge( crime.TargetCharacter, crime.Actor );
			// The walk stops at the punisher's own house or when no further house is charged, and
			// returns true as soon as a player house is found.
			while ( charge != null && charge != actualPunisher.House )
			{
				// now check the player house
				if ( charge.IsPlayerHouse() )
				{
					return true;
				}

				// now move on to the next link in the chain
				charge = ChargingDom.GetHouseToCharge( charge.GetCurrentHead(), crime.Actor );
			}

			return false;
		}

		void AddReciprocalMoralRule( ref List<MoralRule> ruleList, ref int debtStrength,
			SocialDebt debt, int ruleStrength, ReciprocalMoralRuleType ruleType )
		{
			if ( ruleList == null )
			{
				ruleList = new List<MoralRule>();
			}

			ruleList.Add( new ReciprocalMoralRule( Game, debt, ruleStrength, ruleType ) );

			// decrease the knowledge to free up more strength to allow a crime or favour to come into play
			debtStrength += ruleStrength;
		}

		/// <summary>
		/// Implicit avenge rules appear visually, but are minor mitigating forces to represent a character's sense of duty when they are
		/// delivering punishment for a conspiring crime.
		/// </summary>
		void IdentifyImplicitAvengeRulesForCrime( ref List<MoralRule> ruleList, MoralAct act, ref int strength )
		{
			var debtBuffer = SocialDebtBuffer;

			// Implicit avenge rules only apply to crimes with strength left against a current
			// target.
			if ( strength < 0 && act.TargetCharacter.IsCurrent() )
			{
				// first get all the crimes the target has done to get the directly conspired one to exclude the punishment of direct action (i.e. there is already a hurt-feelings rule)
				MoralityDom.AppendCrimesThatCanBeRevengedBy( act.Actor, debtBuffer );

				for ( int i = 0; i < debtBuffer.Count; i++ )
				{
					SocialDebt crime = debtBuffer[i];
					// first check if the target is a conspirator of the crime
					if ( crime.IsConspirator( act.TargetCharacter ) )
					{
						AddImplicitAvengeRule( ref ruleList, act, crime, ref strength );

						if ( strength >= 0 )
						{
							break;
						}
					}
				}

				debtBuffer.Clear();

				// if the authority has been subverted, let the actual actor become a sidekick to this justice by also getting the crimes targetd to his house and conspired with the target
				if ( strength < 0 && act.Actor.IsCurrent() )
				{
					// Charges whose victim is the actor are skipped, as those crimes were already
					// searched through the revenge list above.
					IList<JusticeCharge> justiceChargeList = act.Actor.House.Get<HouseCharging>().ChargeResponsibleForList;
					for ( int i = 0; i < justiceChargeList.Count; i++ )
					{
						JusticeCharge charge = justiceChargeList[i];
						if ( charge.Victim != act.Actor )
						{
							// first get all the crimes the target has done to get the directly conspired one to exclude the punishment of direct action (i.e. there is already a hurt-feelings rule)
							charge.AppendCrimes( debtBuffer );

							for ( int j = 0; j < debtBuffer.Count; j++ )
							{
								SocialDebt crime = debtBuffer[j];
								// first check if the target is a conspirator of the crime
								if ( crime.IsConspirator( act.TargetCharacter ) )
								{
									AddImplicitAvengeRule( ref ruleList, act, crime, ref strength );

									if ( strength >= 0 )
									{
										break;
									}
								}
							}

							debtBuffer.Clear();
						}

					}
				}
			}
		}

		private void AddImplicitAvengeRule( ref List<MoralRule> ruleList, MoralAct act, SocialDebt conspiredCrime, ref int strength )
		{
			CharacterCharging targetCharging = act.TargetCharacter.Get<CharacterCharging>();
			// Both values are at or below zero; the smaller size is taken and made positive, so
			// strength never moves past zero.
			int unPunishedConspiredCrime = -1 * Math.Max( strength, targetCharging.GetUnpunishedImplicitCrime( conspiredCrime, act.Actor ) );
			// A zero amount adds no rule, so crimes already fully punished leave no empty
			// grievance behind.
			if ( unPunishedConspiredCrime != 0 )
			{
				if ( ruleList == null )
				{
					ruleList = new List<MoralRule>();
				}

				ruleList.Add( new ImplicitGrievanceMoralRule( Game, conspiredCrime, unPunishedConspiredCrime ) );

				// decrease the knowledge to free up more strength to allow a crime or favour to come into play
				strength += unPunishedConspiredCrime;
			}
		}

		#endregion --- Instance Area ---
	}
}
