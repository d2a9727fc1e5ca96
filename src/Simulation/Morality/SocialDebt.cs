/*
 * Tracks what an actor owes a target character after a moral act: a negative strength is a
 * grievance from a crime, and a positive one is a favour. The strength and both parties are copied
 * from the outcome when the debt is created. The debt registers itself with the outcome's
 * EventUpdate and stays alive until it expires, which happens five years after creation for each
 * point of the outcome's original strength. ReduceAndRemoveIfZero moves the strength toward zero;
 * at zero it takes the debt off both characters' CharacterSocialDebt, and otherwise it publishes
 * SocialDebtModified. Transfer moves one end of the debt to another character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality {
	/// <summary>
	/// A debt that is created by an outcome of a moral act. A debt can be forgiven, decay over time,
	/// or be paid, etc. as it is acted upon by other moral rules.
	/// </summary>
	internal class SocialDebt : IPersistable, IInitializable, IEventUpdateReference, ITextAppendable {
		/// <summary>
		/// The character that has a debt to,  or is owed a debt by <see cref="TargetCharacter"/>.
		/// </summary>
		[PersistableProperty]
		public Character Actor { get; private set; }

		/// <summary>
		/// The character that <see cref="Actor"/> owes a debt to.
		/// </summary>
		[PersistableProperty]
		public Character TargetCharacter { get; private set; }

		/// <summary>
		/// Starts at the outcome's strength and only moves toward zero; its sign never flips.
		/// </summary>
		[PersistableProperty]
		public int Strength { get; private set; }

		[PersistableField]
		private MoralActOutcome MoralActOutcome;
		private Game Game;

		public EventUpdate Update { get { return this.MoralActOutcome == null ? null : this.MoralActOutcome.Update; } }

		/// <summary>
		/// A strength of zero is neither a grievance nor a favour.
		/// </summary>
		public bool IsGrievance { get { return this.Strength < 0; } }
		public bool IsFavour { get { return this.Strength > 0; } }
		public bool IsExpired { get { return this.TicksToExpiry == 0; } }

		/// <summary>
		/// Uses the outcome's original strength, so reducing the debt does not bring its expiry
		/// closer. Example: created at tick T with strength -3, it expires 15 years of ticks after
		/// T, and the result is clamped at 0 from then on.
		/// </summary>
		public int TicksToExpiry {
			get { return Math.Max(0, (this.MoralActOutcome.CreatedTime.Tick + TimeDom.YearsToTicks(5) * Math.Abs(this.MoralActOutcome.Strength)) - this.Game.Galaxy.CurrentTime.Tick); }
		}

		public IEnumerable<Character> Conspirators { get { return this.MoralActOutcome.Conspirators; } }

		public WorldTime CreatedTime { get { return this.MoralActOutcome.CreatedTime; } }

		public SocialDebt(Game game, MoralActOutcome moralActOutcome) {
			this.Game = game;
			this.MoralActOutcome = moralActOutcome;
			// Registering here keeps the outcome's update referenced while IsAlive returns true.
			this.MoralActOutcome.Update.AddReference(this);
			
			this.Actor = this.MoralActOutcome.Actor;
			this.TargetCharacter = this.MoralActOutcome.TargetCharacter;
			this.Strength = this.MoralActOutcome.Strength;
			// A crime must start negative and a favour positive; other act types or signs fail the
			// assertion.
			Error.Assert(this.MoralActOutcome.ActType == MoralActType.Crime && Strength < 0 || this.MoralActOutcome.ActType == MoralActType.Favour && this.Strength > 0);
		}

		public override string ToString() {
			return this.MoralActOutcome.Name + ",a:" + this.Actor.ToString() + ",t:" + this.TargetCharacter.ToString() + ",s:" + this.Strength.ToString();
		}
		void IInitializable.Initialize(Game game) {
			this.Game = game;
		}

		/// <summary>
		/// Uses the outcome's "&lt;name&gt;.ReciprocalDescription" key and the outcome's creation
		/// time, keeping only visibility from the caller's context.
		/// </summary>
		void ITextAppendable.AppendTo(LazyText text, TextContext context) {
			this.Game.ParsingManager.AppendParsedTextByKey(this.MoralActOutcome.Name + ".ReciprocalDescription", this.MoralActOutcome.TextGenerationDictionary,
				new TextContext(context.ForceVisibility, this.MoralActOutcome.CreatedTime), text);
		}

		bool IEventUpdateReference.IsAlive() {
			return !IsExpired;
		}

		public bool IsConspirator(Character character) {
			return this.MoralActOutcome.IsConspirator(character);
		}

		public bool IsActorOrConspirator(Character character) {
			return this.MoralActOutcome.IsActorOrConspirator(character);
		}

		/// <summary>
		/// Transfers the debt to the other character if this character is the actor or target
		/// </summary>
		/// <returns>true if the debt was transferred</returns>
		public bool Transfer(Character sourceCharacter, Character destinationCharacter, int reduceStrengthByAbsAmount = 0) {
			// The source always loses the debt first. The reduction may then remove it completely,
			// and otherwise the source end is replaced. A source that is not the actor is treated
			// as the target.
			bool wasTransferred = false;

			sourceCharacter.Get<CharacterSocialDebt>().RemoveDebt(this);
			// A true result means the debt reached zero and was removed from both parties, so
			// nothing is transferred.
			if(!ReduceAndRemoveIfZero(reduceStrengthByAbsAmount)) {
				if(this.Actor == sourceCharacter) {
					if(this.TargetCharacter != destinationCharacter) {
						this.Actor = destinationCharacter;
						wasTransferred = true;
					} else {
						// Here the destination is already the target, so the actor would owe
						// itself; the debt is instead taken off the destination too.
						destinationCharacter.Get<CharacterSocialDebt>().RemoveDebt(this);
					}
				} else {
					if(this.Actor != destinationCharacter) {
						this.TargetCharacter = destinationCharacter;
						wasTransferred = true;
					} else {
						destinationCharacter.Get<CharacterSocialDebt>().RemoveDebt(this);
					}
				}
			}

			if(wasTransferred) {
				// The new holder registers the debt, and the two parties become aware of each
				// other.
				destinationCharacter.Get<CharacterSocialDebt>().AddDebt(this);
				this.Game.Domains.Get<VisibilityDom>().EnsureMutualAwareness(this.Actor, this.TargetCharacter);
			}
			return wasTransferred;
		}

		public void Remove() {
			this.Actor.Get<CharacterSocialDebt>().RemoveDebt(this);
			this.TargetCharacter.Get<CharacterSocialDebt>().RemoveDebt(this);
		}

		/// <summary>
		/// Keeps the sign while reducing the magnitude. Example: -5 with amount 2 becomes -3, and
		/// with amount 7 it becomes 0 and is removed. Returns true only when the debt was removed.
		/// </summary>
		internal bool ReduceAndRemoveIfZero(int absAmount) {
			int previous = this.Strength;
			if(Math.Abs(this.Strength) <= Math.Abs(absAmount)) {
				this.Strength = 0;
			} else {
				this.Strength = (Math.Abs(this.Strength) - Math.Abs(absAmount)) * Math.Sign(this.Strength);
			}
			
			if(this.Strength == 0) {
				Remove();
				return true;
			}
			if(absAmount != 0) {
				// only publish events when an actual change occurs
				using(SocialDebtModifiedEventArgs socialDebtModifiedArgs = SocialDebtModifiedEventArgs.Get(this, previous)) {
					// The previous strength lets handlers see the size of the change; the pooled
					// args are released when the using block ends.
					this.Game.Domains.Get<MoralityDom>().SocialDebtModified.Publish(socialDebtModifiedArgs);
				}
			}
			return false;
		}
	}
}
