/*
 * Abstract pooled base for flags placed on entities: a flag reads its name, visibility, group,
 * image and text from a shared Config that each subclass supplies, and it owns a list of flag
 * effects. A subclass calls InitializeEntityFlagBase, or a wrapper around it, after taking the
 * object from the pool, then fills the list through AddFlagEffect. On release, every effect that
 * is IDisposable is disposed and the list is cleared. SubText is built fresh on each read: fixed
 * Config text if set, otherwise a script parsed with values from Populate, followed by one line
 * per effect description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    internal abstract class EntityFlagBase : DisposablePooledObject, IEntityFlag, IInitializable
    {
        /// <summary>
        /// Set by InitializeEntityFlagBase, or after loading by IInitializable.Initialize, and
        /// cleared on release. GetSubtext skips the script branch while it is null.
        /// </summary>
        protected Game Game;

        [PersistableProperty]
        public object ContextObject { get; protected set; }

        /// <summary>
        /// Created in InitializeEntityFlagBase only when still null. After a load the persistence
        /// setter has already built it, so the loaded effects are kept.
        /// </summary>
        private PooledEnumeratorList<IFlagEffect> _FlagEffectList;
        protected abstract Config FlagConfig { get; }

        public virtual bool IsFinished { get { return false; } }
        public LazyText SubText { get { return this.GetSubtext(); } }
        public string Name { get { return this.FlagConfig.Name; } }
        public bool IsVisible { get { return this.FlagConfig.IsVisible; } }
        /// <summary>
        /// Effects are exposed read-only; only subclasses add to the list, through AddFlagEffect.
        /// </summary>
        public IList<IFlagEffect> FlagEffectList { get { return this._FlagEffectList.AsReadOnly(); } }
        public bool IsImportant { get { return this.FlagConfig.IsImportant; } }
        public int Group { get { return this.FlagConfig.Group; } }
        public string Text { get { return this.FlagConfig.Text; } }
        public IImage Image { get { return this.FlagConfig.Image; } }


        /// <summary>
        /// Saved view of the effect list. The setter wraps the loaded sequence in a new pooled
        /// list, replacing any list already present.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<IFlagEffect> _FlagEffectList_Persistence
        {
            get { return this._FlagEffectList; }
            set { this._FlagEffectList = new PooledEnumeratorList<IFlagEffect>(value); }
        }

        protected EntityFlagBase()
            : base()
        { }

        /// <summary>
        /// Returns this so subclass initializers can chain. It must run before AddFlagEffect or
        /// OnRelease, because both use the list directly.
        /// </summary>
        protected EntityFlagBase InitializeEntityFlagBase(Game game, object contextObject)
        {
            this.Game = game;
            this.ContextObject = contextObject;
            if (null == this._FlagEffectList)
            {
                this._FlagEffectList = new PooledEnumeratorList<IFlagEffect>();
            }
            return this;
        }

        /// <summary>
        /// Restores only Game after loading; ContextObject and the effect list come from the saved
        /// data.
        /// </summary>
        void IInitializable.Initialize(Game game)
        {
            this.Game = game;
        }

        /// <summary>
        /// Calls base first, then drops the references. Each IDisposable effect is disposed before
        /// the list is emptied, so a pooled flag that is reused starts with no effects.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();

            this.Game = null;
            this.ContextObject = null;

            for (int i = 0; i < this._FlagEffectList.Count; ++i)
            {
                var disposable = this._FlagEffectList[i] as IDisposable;
                if (null != disposable)
                {
                    disposable.Dispose();
                }
            }

            this._FlagEffectList.Clear();
        }

        /// <summary>
        /// Text is chosen in this order: a fixed Config.SubText wins; otherwise, when Game is set,
        /// SubTextScript is parsed, or failing that SubTextScriptKey is looked up. If none of these
        /// is set, no header text is added. Effect lines are appended in every case.
        /// </summary>
        protected virtual LazyText GetSubtext()
        {
            var retVal = LazyText.Get();

            if(null != this.FlagConfig.SubText)
            {
                retVal.Append(this.FlagConfig.SubText);
            }
            else if (null != this.Game)
            {
                // The pooled dictionary receives values from Populate, and subclasses add keys
                // such as the owning entity. It is disposed once parsing is done.
                var textDictionary = PooledDictionary<string, object>.Get();
                this.Populate(textDictionary);
                if (null != this.FlagConfig.SubTextScript)
                {
                    this.Game.ParsingManager.AppendParsedText(this.FlagConfig.SubTextScript, textDictionary, retVal);
                }
                else if(null != this.FlagConfig.SubTextScriptKey)
                {
                    this.Game.ParsingManager.AppendParsedTextByKey(this.FlagConfig.SubTextScriptKey, textDictionary, retVal);
                }
                textDictionary.Dispose();
            }

            this.AppendFlagEffects(retVal);

            return retVal;
        }

        /// <summary>
        /// Hook for subclasses to add named values for the subtext script; the shown overrides call
        /// base first.
        /// </summary>
        protected virtual void Populate(Dictionary<string, object> textDictionary)
        { }  

        protected void AddFlagEffect(IFlagEffect flagEffect)
        {
            this._FlagEffectList.Add(flagEffect);
        }

        /// <summary>
        /// Adds nothing when there are no effects. With two effects, the text gets one NewLine as a
        /// separator, then a NewLine before each description, so the descriptions appear below the
        /// header after a blank line, one per line.
        /// </summary>
        protected void AppendFlagEffects(LazyText text)
        {            
            if(this._FlagEffectList.Count > 0)
            {
                text.Append(Environment.NewLine);
                for (int i = 0; i < this._FlagEffectList.Count; ++i)
                {
                    text.Append(Environment.NewLine, this._FlagEffectList[i].GetDescription());
                }
            }
        }

        /// <summary>
        /// Settings shared by every flag of one kind, fixed at construction. Only the name is
        /// required; the defaults are group 2000, not important and visible.
        /// </summary>
        public class Config
        {
            public string Name { get; private set; }
            public LazyText SubText { get; private set; }            
            public string SubTextScript { get; private set; }
            public string SubTextScriptKey { get; private set; }
            public int Group { get; private set; }
            public string Text { get; private set; }
            public IImage Image { get; private set; }
            public bool IsImportant { get; private set; }
            public bool IsVisible { get; private set; }

            public Config(string name, LazyText subText = null, string subTextScript = null, string subTextScriptKey = null, string text = null, IImage image = null, int group = 2000, bool isImportant = false, bool isVisible = true)
            {
                this.Name = name;
                this.SubText = subText;                
                this.SubTextScript = subTextScript;
                this.SubTextScriptKey = subTextScriptKey;
                this.Text = text;
                this.Image = image;
                this.Group = group;
                this.IsImportant = isImportant;
                this.IsVisible = isVisible;
            }
        }
    }
}
