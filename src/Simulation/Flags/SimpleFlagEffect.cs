/*
 * Configs and a generic class for flag effects whose text comes from scripts. A config holds a
 * name plus flag and reason scripts and can add values to a text dictionary; the amount variant
 * adds "Amount" and an optional short script. SimpleFlagEffect links a config to an entity, saves
 * only the config name and looks the config up again when needed. It enters the entity's
 * EntityFlags effect list when Added and leaves it when Removed. Its text methods fill a pooled
 * dictionary from the config, then the effect, and parse the chosen script. ReasonAmount pairs a
 * reason with a signed, color-coded amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    public class SimpleFlagEffectConfig
    {
        public string ConfigName { get; private set; }
        public string FlagScript { get; private set; }
        public string ReasonScript { get; private set; }

        public SimpleFlagEffectConfig(string configName, string flagScript, string reasonScript)
        {
            this.ConfigName = configName;
            this.FlagScript = flagScript;
            this.ReasonScript = reasonScript;
        }

        /// <summary>
        /// The game-aware overload forwards to the plain one. SimpleFlagEffect calls this overload,
        /// so a subclass can override either.
        /// </summary>
        public virtual void Populate(Game game, Dictionary<string, object> textDictionary)
        {
            this.Populate(textDictionary);
        }
        public virtual void Populate(Dictionary<string, object> textDictionary)
        {
        }
    }

    public class SimpleFlagEffectConfigWithAmount : SimpleFlagEffectConfig
    {
        public float Amount { get; private set; }

        /// <summary>
        /// Null when the four-argument constructor is used.
        /// </summary>
        public string ShortFlagScript { get; private set; }

        public SimpleFlagEffectConfigWithAmount(string configName, string flagScript, string reasonScript, float amount)
            : base(configName, flagScript, reasonScript)
        {
            this.Amount = amount;
        }

        public SimpleFlagEffectConfigWithAmount(string configName, string flagScript, string shortFlagScript, string reasonScript, float amount)
            : this(configName, flagScript, reasonScript, amount)
        {
            this.ShortFlagScript = shortFlagScript;
        }

        public override void Populate(Dictionary<string, object> textDictionary)
        {
            base.Populate(textDictionary);
            // Stored as a float after the base values.
            textDictionary["Amount"] = this.Amount;
        }
    }

    internal class SimpleFlagEffect<TEntity, TConfig> : 
        DisposablePooledObject,
        ISimpleFlagEffect,
        IInitializable
        where TEntity : Entity
        where TConfig : SimpleFlagEffectConfig
    {
        /// <summary>
        /// Only the name is saved; PrepConfig restores Config from Parameters after a load.
        /// </summary>
        [PersistableField]
        private string ConfigName;
        
        /// <summary>
        /// May be null after a load until PrepConfig runs; each text method runs PrepConfig first.
        /// </summary>
        public TConfig Config { get; protected set; }
        protected Game Game { get; private set; }

        [PersistableProperty]
        protected TEntity Entity { get; private set; }        

        protected SimpleFlagEffect()
            : base()
        { }

        /// <summary>
        /// Sets the config directly and copies its name so it can be saved; the config must not be
        /// null.
        /// </summary>
        public SimpleFlagEffect<TEntity, TConfig> InitializeSimpleFlagEffect(Game game, TConfig config, TEntity entity)
        {
            this.Game = game;
            this.Entity = entity;
            this.Config = config;
            this.ConfigName = this.Config.ConfigName;
            return this;
        }

        /// <summary>
        /// Looks the config up by name. If the lookup returns another type, the as-cast leaves
        /// Config null; an empty name leaves Config unset.
        /// </summary>
        public SimpleFlagEffect<TEntity, TConfig> InitializeSimpleFlagEffect(Game game, string configName, TEntity entity)
        {
            this.Game = game;
            this.Entity = entity;
            this.ConfigName = configName;
            if (false == String.IsNullOrEmpty(configName))
            {
                this.Config = Parameters.GetConfig(configName) as TConfig;                
            }
            return this;
        }

        /// <summary>
        /// Runs after a load: restores Game and reloads the config from its saved name.
        /// </summary>
        public virtual void Initialize(Game game)
        {
            this.Game = game;
            this.PrepConfig();
        }

        /// <summary>
        /// Drops the game and entity references; the config and its name stay set.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();
            this.Game = null;
            this.Entity = null;
        }

        /// <summary>
        /// The key is the entity type's short name, for example "Character" when TEntity is
        /// Character.
        /// </summary>
        public virtual void Populate(Dictionary<string, object> textDictionary)
        {
            textDictionary[typeof(TEntity).Name] = this.Entity;
        }

        /// <summary>
        /// Does nothing when the entity has no EntityFlags component; EntityFlags ignores a second
        /// add of the same effect.
        /// </summary>
        public virtual void Added()
        {
            var entityFlags = this.Entity.Get<EntityFlags>();
            if(null != entityFlags)
            {
                entityFlags.AddFlagEffect(this);
            }
        }

        /// <summary>
        /// Does nothing when the entity has no EntityFlags component or the effect is not listed.
        /// </summary>
        public virtual void Removed()
        {
            var entityFlags = this.Entity.Get<EntityFlags>();
            if (null != entityFlags)
            {
                entityFlags.RemoveFlagEffect(this);
            }
        }

        /// <summary>
        /// Config values go in first, then effect values, so an effect key overwrites a config key
        /// with the same name. The dictionary goes back to the pool after parsing.
        /// </summary>
        public LazyText GetDescription()
        {
            var textDictionary = PooledDictionary<string, object>.Get();
            this.PrepConfig();
            this.Config.Populate(this.Game, textDictionary);
            this.Populate(textDictionary);
            var retVal = this.Game.ParsingManager.AppendParsedText(this.Config.FlagScript, textDictionary);
            textDictionary.Dispose();
            return retVal;
        }

        /// <summary>
        /// Parses the config's short flag script, or the flag script when the config has none.
        /// </summary>
        public LazyText GetShortDescription()
        {
            var textDictionary = PooledDictionary<string, object>.Get();
            this.PrepConfig();
            this.Config.Populate(this.Game, textDictionary);
            this.Populate(textDictionary);
            var retVal = this.Game.ParsingManager.AppendParsedText((this.Config as SimpleFlagEffectConfigWithAmount)?.ShortFlagScript ?? this.Config.FlagScript, textDictionary);
            textDictionary.Dispose();
            return retVal;
        }

        public LazyText GetReason()
        {
            var textDictionary = PooledDictionary<string, object>.Get();
            this.PrepConfig();
            this.Config.Populate(this.Game, textDictionary);
            this.Populate(textDictionary);
            var retVal = this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, textDictionary);
            textDictionary.Dispose();
            return retVal;
        }

        /// <summary>
        /// Both scripts are parsed against the same dictionary, giving text of the form:
        /// description (reason).
        /// </summary>
        public LazyText GetDescriptionWithReason()
        {
            var textDictionary = PooledDictionary<string, object>.Get();
            this.PrepConfig();
            this.Config.Populate(this.Game, textDictionary);
            this.Populate(textDictionary);
            var retVal = this.Game.ParsingManager.AppendParsedText(this.Config.FlagScript, textDictionary);
            retVal.Append(" (");
            retVal.Append(this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, textDictionary));
            retVal.Append(")");
            textDictionary.Dispose();
            return retVal;
        }

        /// <summary>
        /// Loads the config only while it is missing and a name is known; later calls keep the
        /// loaded one.
        /// </summary>
        protected void PrepConfig()
        {
            if ((null == this.Config) && (false == String.IsNullOrEmpty(this.ConfigName)))
            {
                this.Config = Parameters.GetConfig(this.ConfigName) as TConfig;
            }
        }

        /// <summary>
        /// Uses a PersistableDictionary rather than a pooled one, because the ReasonAmount keeps it
        /// and is saved. The fill order matches the other text methods.
        /// </summary>
        protected ReasonAmount GetReasonAmount(float amount, bool isNotPercent = false, bool allowDecimals = true)
        {
            var dictionary = new PersistableDictionary<string, object>();
            this.PrepConfig();
            this.Config.Populate(this.Game, dictionary);
            this.Populate(dictionary);
            return new ReasonAmount(this.Game, dictionary, this.Config.ReasonScript, amount, isNotPercent, allowDecimals);
        }
        
        /// <summary>
        /// Saved text piece. After a load, Initialize restores Game, and the reason is parsed again
        /// from the stored dictionary each time it is appended.
        /// </summary>
        protected class ReasonAmount : IPersistableTextAppendable, IInitializable
        {
            Game Game;

            [PersistableProperty]
            protected PersistableDictionary<string, object> TextDictionary { get; private set; }
            [PersistableProperty]
            protected string ReasonScript { get; private set; }
            [PersistableProperty]
            protected float Amount { get; private set; }            

            [PersistableProperty("0.9.2.0")]
            protected bool IsNotPercent { get; private set; }

            /// <summary>
            /// Not saved, so a loaded amount shows with decimals again.
            /// </summary>
            protected bool IsWithoutDecimals { get; private set; }

            /// <summary>
            /// allowDecimals is stored inverted, and it only changes the percentage display.
            /// </summary>
            public ReasonAmount(Game game, PersistableDictionary<string, object> textDictionary, string reasonScript, float amount, bool isNotPercent = false, bool allowDecimals = true)
            {
                this.Game = game;
                this.TextDictionary = textDictionary;
                this.ReasonScript = reasonScript;
                this.Amount = amount;
                this.IsNotPercent = isNotPercent;
                this.IsWithoutDecimals = !allowDecimals;
            }

            void IInitializable.Initialize(Game game)
            {
                this.Game = game;
            }

            /// <summary>
            /// Appends the parsed reason, then the amount in parentheses.
            /// </summary>
            public virtual void AppendTo(LazyText text, TextContext context)
            {
                this.Game.ParsingManager.AppendParsedText(this.ReasonScript, this.TextDictionary, context, text);

                if (this.IsNotPercent)
                {
                    // Raw amounts show with no decimals or suffix; percentages show with one
                    // decimal, or none when decimals are not allowed, and "%".
                    text.Append(" (").AppendColorCodedSigned(this.Amount, 0, null).Append(")");
                }
                else
                {
                    text.Append(" (").AppendColorCodedSigned(this.Amount, this.IsWithoutDecimals ? 0 : 1, "%").Append(")");
                }
            } 
        }        
    }
}
