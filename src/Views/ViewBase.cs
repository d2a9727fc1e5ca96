/*
 * Base for read-only views that each wrap one simulation model and its game. A view is bound once
 * through Initialize, and ConfirmState checks whether the game currently allows data reads.
 */
namespace Telmetra.StarDynasties.Engine.Views
{
	using Telmetra.StarDynasties.Engine.Text;
	using Telmetra.StarDynasties.Engine.Views;
	using System;
	using Error = Telmetra.StarDynasties.Engine.Diagnostics.Error;

	public class ViewBase : ITextAppendable
	{
		protected Game Game { get; private set; }
		internal object Model { get; private set; }



		private bool IsInitialized;



		internal ViewBase()
		{ }



		public bool CanFetchData
		{
			get { return Game.IsStatic; }
		}



		internal virtual void Initialize(Game game, Object model)
		{
			// A view may be bound only once; ViewManager binds each view right after constructing
			// it.
			Error.Assert(!IsInitialized);
			IsInitialized = true;
			Game = game;
			Model = model;
		}



		internal V GetView<V>(object model) where V : ViewBase, new()
		{
			return Game.ViewManager.GetView<V>(model);
		}

		protected void ConfirmState()
		{
			if (!CanFetchData)
				throw new LockedSimulationDataException();
		}



		public virtual void AppendTo(LazyText text, TextContext context)
		{
			// Models that do not implement ITextAppendable append nothing.
			ITextAppendable appendable = Model as ITextAppendable;
			if (appendable != null)
				appendable.AppendTo(text, context);
		}
	}
}
