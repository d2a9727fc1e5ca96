/*
 * Keeps a persistable, timed flag attached to an entity, with its look and lifetime taken from a
 * StateConfig looked up by name. Get obtains an instance through the base class's Get, sets the
 * entity, name and context, and then calls Initialize to resolve the config and stamp the creation
 * tick. IsFinished and GetSubText compare the current tick with CreatedTick plus the config's
 * NumTicks. Added flag effects are kept in a list, and OnRelease disposes them when the object is
 * released.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Entity = Telmetra.StarDynasties.Engine.DomainComponentModel.Entity;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags {
    internal class EntityCustomState : DisposablePooledObject, IEntityFlag, IInitializable {
        [PersistableField]
        private Entity Entity;

        [PersistableField]
        private int CreatedTick;

        [PersistableProperty]
        private IEnumerable<IFlagEffect> FlagEffectPersistence { get { return _FlagEffectList; } set { _FlagEffectList = new XList<IFlagEffect>(value); } }

        private XList<IFlagEffect> _FlagEffectList = new XList<IFlagEffect>();

        /// <summary>
        /// Game has no persistence attribute. Only Initialize sets it, and IsFinished and
        /// GetSubText dereference it, so an instance must be initialized before either is used.
        /// </summary>
        private Game Game;

        /// <summary>
        /// Name must be set before Initialize, because Initialize looks up the config by Name.
        /// CreatedTick is read from the game argument, so it does not depend on the Game field.
        /// </summary>
        public static EntityCustomState Get(Game game, string name, Entity entity, object contextObject) {
            var result = Get<EntityCustomState>(() => new EntityCustomState());
            result.Entity = entity;
            result.Name = name;
            result.ContextObject = contextObject;
            ((IInitializable)result).Initialize(game);
            result.CreatedTick = game.Galaxy.CurrentTime.Tick;
            return result;
        }

        /// <summary>
        /// Describes how a named state is shown and how long it lasts. A NumTicks of zero or less
        /// makes the state never finish and leaves the remaining-time text out of the sub text.
        /// </summary>
        internal class StateConfig {
            public readonly string Name;
            public readonly bool IsShown;
            public readonly bool IsImportant;
            public readonly string PublicName;
            public readonly string SubTextScript;
            public readonly int NumTicks;
            public readonly IImage Image;

            public StateConfig(string name, bool isShown, bool isImportant, string publicName, string subTextScript, int numTicks,
                               IImage image) {
                Name = name;
                IsShown = isShown;
                IsImportant = isImportant;
                PublicName = publicName;
                SubTextScript = subTextScript;
                NumTicks = numTicks;
                Image = image;
            }

            /// <summary>
            /// Delegates to the other constructor with no image, then replaces Image with a
            /// SimpleImageRef built from the image name and color.
            /// </summary>
            public StateConfig(string name, bool isShown, bool isImportant, string publicName, string subTextScript, int numTicks,
                               string imageName, RGBColor imageColor) :
                this(name, isShown, isImportant, publicName, subTextScript, numTicks, (IImage)null) {
                Image = new SimpleImageRef(imageName, imageColor);
            }

            /// <summary>
            /// The fallback is hidden, not important, and has no public name or script. Its
            /// NumTicks of 1 means a state with an unknown name finishes one tick after it is
            /// created.
            /// </summary>
            public static readonly StateConfig Default = new StateConfig("Default", false, false, null, null, 1, (IImage)null);
        }

        protected EntityCustomState() {
        }

        /// <summary>
        /// Drops every reference and disposes and clears the effects, so nothing from this use
        /// stays reachable through the released object.
        /// </summary>
        protected override void OnRelease() {
            Game = null;
            Config = null;
            Entity = null;
            ContextObject = null;
            _FlagEffectList.DisposeContentsAndClear();
        }

        void IInitializable.Initialize(Game game) {
            Game = game;
            // A missing config or one of another type yields null from the "as" cast, which is
            // then replaced by StateConfig.Default.
            Config = Parameters.GetConfig(Name) as StateConfig;
            if (Config == null) {
                Config = StateConfig.Default;
            }
        }

        public StateConfig Config { get; private set; }

        [PersistableProperty]
        public string Name { get; private set; }

        [PersistableProperty]
        public object ContextObject { get; private set; }

        public bool IsImportant { get { return Config.IsImportant; } }

        public int Group { get { return (int)StateGroup.Flag; } }

        public LazyText SubText { get { return GetSubText(); } }

        public string Text { get { return Config.PublicName; } }

        public IImage Image { get { return Config.Image; } }

        public bool IsVisible { get { return Config.IsShown; } }

        /// <summary>
        /// Example: CreatedTick 100 and NumTicks 5 make the state finished from tick 105 onward.
        /// With NumTicks 0 it is never finished.
        /// </summary>
        public bool IsFinished { get { return Config.NumTicks > 0 && Game.Galaxy.CurrentTime.Tick >= CreatedTick + Config.NumTicks; } }

        public IList<IFlagEffect> FlagEffectList { get { return _FlagEffectList; } }

        public void AddFlagEffect(IFlagEffect flagEffect) {
            _FlagEffectList.Add(flagEffect);
        }

        private LazyText GetSubText() {
            // The public name comes first, followed by a blank line, the parsed script and then
            // one line per effect description.
            var subText = LazyText.Get(Config.PublicName + Environment.NewLine + Environment.NewLine);
            // The script sees the entity under its runtime type name and sees the context object
            // under the name "Context".
            subText.Append(Game.ParsingManager.AppendParsedText(Config.SubTextScript, Entity.GetType().Name, Entity,
                                                               "Context", ContextObject));
            if (_FlagEffectList.Count > 0) {
                subText.Append(Environment.NewLine);
                for (var i = 0; i < _FlagEffectList.Count; i++) {
                    subText.Append(Environment.NewLine, _FlagEffectList[i].GetDescription());
                }
            }

            if (Config.NumTicks > 0) {
                // Example: created at tick 100 with NumTicks 5 and the current tick at 102 gives 3
                // turns left, which is then shown in years to one decimal place.
                var ticksLeft = CreatedTick + Config.NumTicks - Game.Galaxy.CurrentTime.Tick;
                var yearsLeft = TimeDom.TicksToYears(ticksLeft);
                subText.Append(Environment.NewLine + Environment.NewLine + "Will last <v>")
                    .Append(ticksLeft)
                    .Append("</v> more turns (<v>")
                    .Append(yearsLeft, 1)
                    .Append("</v> years)");
            }
            return subText;
        }
    }
}
