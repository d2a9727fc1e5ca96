/*
 * A named starting trait with a score, an optional effect run by Apply, and lists of trait types
 * and names it cannot be combined with. IsCompatible consults only this trait's lists, so callers
 * wanting mutual exclusion must check both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine {
	internal class StartingTrait : IStartingTraitInternal {
		private readonly List<Type> IncompatibleTypeList = new List<Type>();
		private readonly List<string> IncompatibleNameList = new List<string>();
		private readonly Action<Game> ApplyDelegate;

		public bool IsInMandatoryGroup { get; protected set; }
		public string Name { get; private set; }
		public int Score { get; private set; }
		/// <summary>
		/// Title and Description look up parameter keys built from Name plus a suffix, so each
		/// trait name needs matching entries.
		/// </summary>
		public virtual LazyText Title {
			get {
				return LazyText.Get(Parameters.GetString(Name + ".Title"));
			}
		}
		public virtual LazyText Description {
			get {
				return LazyText.Get(Parameters.GetString(Name + ".Description"));
			}
		}
		public StartingTrait(string name, int score = 0, Action<Game> applyDelegate = null) {
			this.Name = name;
			this.Score = score;
			this.ApplyDelegate = applyDelegate;
		}

		public StartingTrait(string name, int score, Action<Game> applyDelegate, params Type[] incombatibleArr)
			: this(name, score, applyDelegate) {
			for (int i = 0; i < incombatibleArr.Length; i++) {
				this.IncompatibleTypeList.Add(incombatibleArr[i]);
			}
		}

		public StartingTrait(string name, int score, params Type[] incombatibleArr)
			: this(name, score, (Action<Game>)null) {
			for (int i = 0; i < incombatibleArr.Length; i++) {
				this.IncompatibleTypeList.Add(incombatibleArr[i]);
			}
		}

		public StartingTrait(string name, int score, Action<Game> applyDelegate, params string[] incombatibleArr)
			: this(name, score, applyDelegate) {
			for (int i = 0; i < incombatibleArr.Length; i++) {
				this.IncompatibleNameList.Add(incombatibleArr[i]);
			}
		}

		public StartingTrait(string name, int score, params string[] incombatibleArr)
			: this(name, score, (Action<Game>)null) {
			for (int i = 0; i < incombatibleArr.Length; i++) {
				this.IncompatibleNameList.Add(incombatibleArr[i]);
			}
		}

		public virtual bool IsCompatible(IStartingTrait other) {
			// Matching uses the exact runtime type, so a subclass of a listed type is not treated
			// as incompatible.
			if (this.IncompatibleTypeList.Contains(other.GetType())) {
				return false;
			} else {
				StartingTrait stgob = other as StartingTrait;
				// Names are compared only when the other trait is a StartingTrait; any other
				// IStartingTrait passes this check.
				return stgob != null ? !this.IncompatibleNameList.Contains(stgob.Name) : true;
			}
		}

		public virtual void Apply(Game game) {
			if (this.ApplyDelegate != null) {
				this.ApplyDelegate(game);
			}
		}

		/// <summary>
		/// Lets subclasses with parameterless constructors, which GameConfig's reflection scan can
		/// create, declare incompatibilities after construction.
		/// </summary>
		protected void AddIncompatibleType(Type type) {
			this.IncompatibleTypeList.Add(type);
		}

		protected void AddIncompatibleName(string name) {
			this.IncompatibleNameList.Add(name);
		}
	}
}
