/*
 * Forms the base of every control wrapper: each holds the game, an optional parent panel and a
 * platform controller, and passes rect, size, activation and release calls to that controller. The
 * generic subclass adds a typed Controller view of the same field and forwards pointer event
 * subscriptions to it. Releasing runs the subclass hook, then the controller's release, then tells
 * the parent so the parent can let go of this wrapper.
 */
using System;
using Telmetra.StarDynasties.Engine.UI.Interfaces;

namespace Telmetra.StarDynasties.Engine.UI
{
    public abstract class ControlSubController : IControlSubController
    {
        // Note that these are internal refs so that external sources can't access more than the interface.
        public Game Game { get; internal set; }
        internal IPanelSubController Parent;
        internal IControlController _Controller;

        internal ControlSubController(Game game, IPanelSubController parent, IControlController controller)
        {
            Game = game;
            Parent = parent;
            _Controller = controller;
        }

        public UIRect Rect
        {
            get { return _Controller.Rect; }
            set { _Controller.Rect = value; }
        }

        public UISize Size
        {
            get { return _Controller.Size; }
        }

        internal virtual void BeforeRelease()
        {
        }

        public void Release()
        {
            // The hook runs first, while the controller has not yet been released, so subclasses
            // can still use it.
            BeforeRelease();
            _Controller.Release();
            // Controls made without a parent skip the notification.
            if (Parent != null)
                Parent.Released(this);
        }

        public void SetActive(bool isActive)
        {
            _Controller.SetActive(isActive);
        }
    }

    public class ControlSubController<TController> : ControlSubController where TController : class, IControlController
    {
        /// <summary>
        /// The getter uses an as-cast, so it returns null if the stored controller is not a
        /// TController. The setter replaces the shared field and then calls OnChangedController, so
        /// subclasses can react to the swap.
        /// </summary>
        internal TController Controller { get { return _Controller as TController; } set { _Controller = value; OnChangedController(); } }

        internal ControlSubController(Game game, IPanelSubController parent, TController controller) : base(game, parent, controller)
        {
        }

        public event EventHandler<PointerData> Clicked
        {
            // Handlers are attached to the current controller itself; if Controller is later
            // replaced, handlers added earlier stay on the old controller.
            add { Controller.Clicked += value; }
            remove { Controller.Clicked -= value; }
        }

        public event EventHandler<PointerData> PointerEntered
        {
            add { Controller.PointerEntered += value; }
            remove { Controller.PointerEntered -= value; }
        }

        public event EventHandler<PointerData> PointerExited
        {
            add { Controller.PointerExited += value; }
            remove { Controller.PointerExited -= value; }
        }

        protected virtual void OnChangedController()
        {
        }
    }
}
