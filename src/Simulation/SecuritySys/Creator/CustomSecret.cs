/*
 * A secret whose behaviour is set by a SecretConfig looked up by the secret's name, plus a
 * persisted story context of variables. Initialize fetches the config, and each overridden
 * difficulty, severity, visibility and timing property reads through it. When a character becomes
 * aware of the secret, or it is revealed, the overrides may add a reveal description, then record
 * the acting character in the saved context and run the configured storylet with that context. The
 * context's plain variables are also merged into the parameter dictionary that the base class
 * builds.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator
{
    internal class CustomSecret : Secret
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CustomSecret));
        private static readonly bool IsTraceDebugEnabled = false;

        /// <summary>
        /// Story variables captured when the secret was made; only this field is marked for
        /// persistence, so storylets and text parameters see the same values after a load.
        /// </summary>
        [PersistableField]
        private SavedContext SavedContext;

        /// <summary>
        /// Not persisted; it is rebuilt in Initialize from SecretName, so a renamed or removed
        /// config entry changes the behaviour of saved secrets.
        /// </summary>
        private SecretConfig Config;

        /// <summary>
        /// Each of these overrides forwards to Config, so none of them change after Initialize
        /// except by swapping the config.
        /// </summary>
        public override SecretDiscoveryDifficulty BaseDiscoveryDifficulty => Config.DiscoveryDifficulty;
        public override float Severity => Config.Severity;
        protected override MinimumImportance RevealedVisibility => Config.RevealedVisibility;
        public override bool IsRevealable => Config.IsRevealable;
        public override bool IsCoverUpAble => Config.IsCoverUpAble;
        public override int InactiveHardeningPeriodInTicks => Config.InactiveHardeningPeriodInTicks;
        public override int InactiveNonExpiredPeriodInTicks => Config.InactiveNonExpiredPeriodInTicks;

        public override string Reference => Config.Reference;

        /// <summary>
        /// Keeps the creation context; a config flagged StartsInactive marks the secret inactive at
        /// once.
        /// </summary>
        public CustomSecret(Game game, string name, SavedContext savedContext) : base(game, name)
        {
            SavedContext = savedContext;

            if (Config.StartsInactive)
            {
                MarkInactive();
            }
        }
        public override void Initialize(Game game)
        {
            base.Initialize(game);
            // The "as" cast gives null both for a missing entry and for an entry of another type,
            // and both fall back to the default.
            Config = Parameters.GetConfig(SecretName) as SecretConfig;
            if (Config == null)
            {
                // Default gives a secret that is never discovered, not revealable, not
                // cover-up-able, severity 1, visible to the player only, with no storylets,
                // starting inactive with zero-tick periods.
                Config = SecretConfig.Default;
            }
        }

        protected override Dictionary<string, object> GetParameterDictionary()
        {
            // The base may return null, so a fresh dictionary is made rather than failing.
            Dictionary<string, object> dictionaryInfo = base.GetParameterDictionary();
            if (dictionaryInfo == null)
            {
                dictionaryInfo = new Dictionary<string, object>();
            }

            // Context variables overwrite base entries with the same name, since assignment
            // through the indexer replaces rather than throws.
            foreach (IVariable variable in SavedContext.GetNonListVariablesUntyped())
            {
                dictionaryInfo[variable.VariableName] = variable.GetUntyped();
            }

            return dictionaryInfo;
        }

        /// <summary>
        /// Runs after the base has recorded awareness; the order below decides what the description
        /// and storylet can see.
        /// </summary>
        protected override void BecomeAwareExt(Character character, EventUpdate containingUpdate)
        {
            base.BecomeAwareExt(character, containingUpdate);

            if (Config.InjectRevealDescription)
            {
                // The update is populated from the context before DiscoveringCharacter is added;
                // the leading "!" in the key is passed as built, e.g. a secret named Affair gives
                // "!Affair.RevealedDescription".
                SavedContext.Populate(containingUpdate);
                containingUpdate.AddDescription("!" + SecretName + ".RevealedDescription");
            }

            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("{" + character + "} has become aware of secret");
            }
            // This name must match the variable DiscoveryDelayedStorylet offers in the editor, so
            // that storylets written against it resolve.
            SavedContext.Add(InjectedSavedContextValue<Character>.Get("DiscoveringCharacter", character));

            // Storylets are optional; a null entry in the config skips this step.
            if (Config.OnDiscoveredStorylet != null)
            {
                Config.OnDiscoveredStorylet.Do(SavedContext, containingUpdate);
            }
        }

        protected override void RevealedExt(Character revealingCharacter, EventUpdate containingUpdate)
        {
            base.RevealedExt(revealingCharacter, containingUpdate);

            if (Config.InjectRevealDescription)
            {
                SavedContext.Populate(containingUpdate);
                containingUpdate.AddDescription("!" + SecretName + ".RevealedDescription");
            }
            // Added before the storylet runs so that it can read RevealingCharacter, the name
            // RevealedDelayedStorylet declares.
            SavedContext.Add(InjectedSavedContextValue<Character>.Get("RevealingCharacter", revealingCharacter));

            if (Config.OnRevealedStorylet != null)
            {
                Config.OnRevealedStorylet.Do(SavedContext, containingUpdate);
            }
        }

        /// <summary>
        /// Immutable settings for one kind of custom secret; all fields are readonly and set once
        /// in the constructor.
        /// </summary>
        public class SecretConfig
        {
            public readonly string Reference;
            public readonly SecretDiscoveryDifficulty DiscoveryDifficulty;
            public readonly bool IsRevealable;
            public readonly bool IsCoverUpAble;
            public readonly float Severity;
            public readonly MinimumImportance RevealedVisibility;
            public readonly bool InjectRevealDescription;
            public readonly DiscoveryDelayedStorylet OnDiscoveredStorylet;
            public readonly RevealedDelayedStorylet OnRevealedStorylet;
            public readonly bool StartsInactive;
            public readonly int InactiveHardeningPeriodInTicks;
            public readonly int InactiveNonExpiredPeriodInTicks;

            public SecretConfig(string reference,
                                SecretDiscoveryDifficulty discoveryDifficulty,
                                bool isRevealable,
                                bool isCoverUpAble,
                                float severity,
                                MinimumImportance revealedVisibility,
                                bool injectRevealDescription,
                                DiscoveryDelayedStorylet onDiscoveredStorylet,
                                RevealedDelayedStorylet onRevealedStorylet,
                                bool startsInactive,
                                int inactiveHardeningPeriodInticks,
                                int inactiveNonExpiredPeriodInTicks)
            {
                Reference = reference;
                DiscoveryDifficulty = discoveryDifficulty;
                IsRevealable = isRevealable;
                IsCoverUpAble = isCoverUpAble;
                Severity = severity;
                RevealedVisibility = revealedVisibility;
                InjectRevealDescription = injectRevealDescription;
                OnDiscoveredStorylet = onDiscoveredStorylet;
                OnRevealedStorylet = onRevealedStorylet;
                StartsInactive = startsInactive;
                InactiveHardeningPeriodInTicks = inactiveHardeningPeriodInticks;
                InactiveNonExpiredPeriodInTicks = inactiveNonExpiredPeriodInTicks;
            }

            public static readonly SecretConfig Default = new SecretConfig(null, SecretDiscoveryDifficulty.Never, false, false, 1f, MinimumImportance.PlayerOnly, false, null, null, true, 0, 0);
        }
    }

}
