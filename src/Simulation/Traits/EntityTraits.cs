/*
 * Holds an entity's set of traits, stored as trait types and resolved to shared Trait instances
 * through TraitDom. Three collections are kept in step: a set for lookups, an ordered list that is
 * persisted, and a list of Trait instances that is exposed read-only. Add and Remove update all
 * three, call the trait's own hooks, and then call the virtual OnAddTrait and OnRemoveTrait for
 * subclasses. Adding the opposite of a held trait removes that trait instead of adding the new
 * one.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits {
	/// <summary>
	/// The traits of an entity, each represented by its System.Type,
	/// and also provides the list of resulting TraitList (as property) by referring to TraitDom.
	/// </summary>
	class EntityTraits : Component, IPersistable, IDebugActionFactory {

		public const int InitialTraitCapacity = 8;

		protected TraitDom TraitDom { get; private set; }

		private HashSet<Type> TraitTypeSet = new HashSet<Type>();
		private List<Type> TraitTypeList = new List<Type>(InitialTraitCapacity);
		private PooledEnumeratorList<Trait> _TraitList = new PooledEnumeratorList<Trait>();

		public IList<Trait> TraitList {
			get {
				return _TraitList.AsReadOnly();
			}
		}

		[PersistableProperty]
		private IEnumerable<Type> TraitPersistence {
			get { return TraitTypeList; }
			set {
				// The setter replaces both the list and the set. The instance list is filled from
				// TraitTypeList later, in OnAttach.
				TraitTypeList = new List<Type>(value); //don't use lists or hashsets from another source, as they may get changed when an item is added or removed
				TraitTypeSet = new HashSet<Type>(value); //don't use lists or hashsets from another source, as they may get changed when an item is added or removed
			}
		}

		public override void OnAttach() {
			TraitDom = Game.Domains.Get<TraitDom>();

			foreach (Type traitType in TraitTypeList) {
				_TraitList.Add(TraitDom.GetTrait(traitType));
			}
		}

		public override void OnStart() {
			for (int i = 0; i < _TraitList.Count; i++) {
				_TraitList[i].OnStart(Entity);
			}
		}

		IEnumerable<DebugAction> IDebugActionFactory.GetDebugActions() {
			// Held traits that have an opposite are not offered for removal. Their opposite's
			// "Set" action removes them through the special case in Add.
			foreach (Trait trait in TraitDom.Traits) {
				if (TraitTypeSet.Contains(trait.GetType())) {
					if (trait.OpposedTrait != null) {
						continue;
					}
					yield return new DebugAction("Traits: Remove " + trait.Text, () => Remove(trait.GetType()));
				}
				else {
					yield return new DebugAction("Traits: Set " + trait.Text, () => Add(trait.GetType()));
				}
			}
		}

		virtual protected void OnAddTrait() {}
		virtual protected void OnRemoveTrait() {}

		public void Clear() {
			// Iterates a pooled copy because Remove changes TraitTypeList during the loop.
			using (PooledList<Type> traits = TraitTypeList.ToPooledList()) {
				for (int i = 0; i < traits.Count; i++) {
					Remove(traits[i]);
				}
			}
		}

		public void Add<T>() where T : Trait {
			Add(typeof(T));
		}

		public void Add(Type traitType, bool isSilent = false) {
			Trait trait = TraitDom.GetTrait(traitType);
			if (trait.OpposedTrait != null) {
				Type opposedType = trait.OpposedTrait.GetType();
				// Adding the opposite of a held trait is a step back to neither trait. For
				// example, adding one trait while its opposite is held only removes the opposite
				// and adds nothing.
				if (TraitTypeSet.Contains(opposedType)) { //special case: if the opposed trait is set, just remove it instead!
					Remove(opposedType);
					return;
				}
			}
			// A trait that fails validation is dropped silently. HashSet.Add returns false on a
			// duplicate, so adding a held trait is a no-op with no hooks called.
			if (trait.AdditionalValidation(Entity)) {
				if (TraitTypeSet.Add(traitType)) {
					TraitTypeList.Add(traitType);
					_TraitList.Add(TraitDom.GetTrait(traitType));
					// isSilent skips only the change record; OnAdd and OnAddTrait still run.
					// Remove always writes its change record.
					if (!isSilent) {
						Game.Events.AddChangeRecord("Traits.AddRecord", Entity, trait.Text);
					}
					trait.OnAdd(Entity);
					OnAddTrait();
				}
			}
		}

		public void Add(Trait trait, bool isSilent = false) {
			Add(trait.GetType(), isSilent);
		}

		public void Remove<T>() where T : Trait {
			Remove(typeof(T));
		}

		public void Remove(Type traitType) {
			// Removing a trait that is not held does nothing.
			if (TraitTypeSet.Remove(traitType)) {
				TraitTypeList.Remove(traitType);
				_TraitList.Remove(TraitDom.GetTrait(traitType));
				Trait trait = TraitDom.GetTrait(traitType);
				Game.Events.AddChangeRecord("Traits.RemoveRecord", Entity, trait.Text);
				trait.OnRemove(Entity);
				OnRemoveTrait();
			}
		}

		public void Remove(Trait trait) {
			Remove(trait.GetType());
		}

		public bool Is<T>() where T : Trait {
			return Is(typeof(T));
		}

		public bool IsOpposedTo<T>() where T : Trait {
			return IsOpposedTo(typeof(T));
		}

		public bool Is(Type traitType) {
			return TraitTypeSet.Contains(traitType);
		}

		public bool IsOpposedTo(Type traitType) {
			// True only when the trait has an opposite and the entity holds it.
			Trait opposedTrait = TraitDom.GetTrait(traitType).OpposedTrait;
			return opposedTrait != null && TraitTypeSet.Contains(opposedTrait.GetType());
		}

		public bool Is(Trait trait) {
			// A null trait counts as neither held nor opposed.
			if (trait == null) {
				return false;
			}
			return Is(trait.GetType());
		}

		public bool IsOpposedTo(Trait trait) {
			if (trait == null) {
				return false;
			}
			return IsOpposedTo(trait.GetType());
		}

	}
}
