using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility
{
	/// <summary>
	/// Provides masking of a single value.
	/// </summary>
	abstract class MaskedValue<T> : IResettableMask
	{
		/// <summary>
		/// The moral mask that, when set to negotiating is true, will cause reset of all masked data.
		/// </summary>
		readonly MaskResetter Resetter;

		public bool IsMasking { get; private set; }

		T _MaskedValue;

		protected abstract T GetRealValue();

		/// <summary>
		/// While masking, the real value is not read.
		/// </summary>
		public T Value => IsMasking ? _MaskedValue : GetRealValue();

		public MaskedValue(Game game)
		{
			Resetter = game.Domains.Get<NegotiationDom>().MaskResetter;
		}

		/// <summary>
		/// Clears the contents of the mask and allows the masked list to read from the real list.
		/// </summary>
		public void ClearMasking()
		{
			// Resetting to default means Value reads the real value again once the flag is
			// cleared.
			_MaskedValue = default;
			IsMasking = false;
		}

		public void Set(T maskedValue)
		{
			_MaskedValue = maskedValue;

			// Registers only on the first Set, so repeated sets do not add duplicate resetter
			// entries.
			if(!IsMasking)
				Resetter.RegisterForReset(this);

			IsMasking = true;
		}
	}

	abstract class MaskedSourceValue<TSource, TValue> : MaskedValue<TValue>
	{
		protected readonly TSource Source;

		public MaskedSourceValue(Game game, TSource source) : base(game)
		{
			Source = source;
		}
	}

	abstract class MaskedEntityValue<TEntity, TValue> : MaskedSourceValue<TEntity, TValue> where TEntity : Entity
	{
		public MaskedEntityValue(TEntity entity) : base(entity.Game, entity) { }
	}

	abstract class MaskedComponentValue<TComponent, TValue> : MaskedSourceValue<TComponent, TValue> where TComponent : Component
	{
		public MaskedComponentValue(TComponent component) : base(component.Game, component) { }
	}
}
