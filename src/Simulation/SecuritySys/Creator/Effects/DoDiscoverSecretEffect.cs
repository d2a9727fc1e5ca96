/*
 * Story effect in which a discovering character learns one random secret of a perpetrator. It
 * exits early if either character link is empty or the perpetrator has no CharacterSecrets
 * component. The perpetrator's SecretList is copied into a pooled list, and the copy is filtered
 * in place, so the character's own list is not changed. One remaining secret is picked at random,
 * and the discovering character plus any additional discovering characters become aware of it.
 * Trace logging is controlled by a static flag together with the logger's debug level.
 */
using log4net;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Effects
{
    /// <summary>
    /// The indicated perp discovers a secret at random
    /// </summary>
    [UseReadableName("Do Discover Secret By Reference Effect")]
    internal class DoDiscoverSecretEffect
        : StoryNodeEffect
    {
        /// <summary>
        /// Creates an empty DoDiscoverSecretEffect
        /// </summary>
        public DoDiscoverSecretEffect()
            : base(null, null)
        {
            HelpInfo = "The discovering character discovers a secret at random that the perpetrator has\r\ncommitted (if any).  If a reference is provided, only secrets that have that \r\nreference can be discovered.";

            AddFixedChild(PerpetratorLink = new Link<Character>("Perpetrator"));
            AddFixedChild(AdditionalPerpetratorLink = new ListLink<Character>("Additional Perpetrator(s)", true));
            AddFixedChild(SecretReference = new StoryStringNode(StringPropertySize.Small, true, null, "Secret Reference", "Optional.  Filters to secrets with matching reference"));
            AddFixedChild(DiscoveringCharacterLink = new Link<Character>("Discovering Character"));
            AddFixedChild(AdditionalDiscoveringCharacterLink = new ListLink<Character>("Additional Discoving Character(s)", true));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character perp = PerpetratorLink.Get();
            if (perp == null)
                return;

            Character discoveringCharacter = DiscoveringCharacterLink.Get();
            if (discoveringCharacter == null)
                return;

            Engine.SecuritySys.CharacterSecrets secrets = perp.Get<Engine.SecuritySys.CharacterSecrets>();
            if (secrets == null)
                return;

            // The scratch lists are cleared before they are filled, so characters from an earlier
            // run do not carry over.
            AdditionalPerpetratorList.Clear();
            AdditionalPerpetratorLink.Get(AdditionalPerpetratorList);
            AdditionalDiscoveringCharacterList.Clear();
            AdditionalDiscoveringCharacterLink.Get(AdditionalDiscoveringCharacterList);

            // IsTraceDebugEnabled is declared false, so this logging stays off whatever the
            // logger's level is.
            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                Log.Debug(discoveringCharacter + " is about to discover a secret of " + perp);

            // The pooled copy is returned when the using block ends.
            using (PooledList<Engine.SecuritySys.Secret> possibleSecrets = Engine.Memory.Collections.PooledListHelper.ToPooledList(secrets.SecretList))
            {
                // Items are removed while the loop walks forward, so the index is stepped back
                // after each removal.
                for (int i = 0; i < possibleSecrets.Count; i++)
                {
                    // Drops secrets that can never be discovered, that the discoverer already
                    // knows, whose reference is not an exact match for a requested reference, or
                    // that lack any of the additional perpetrators.
                    if (possibleSecrets[i].EffectiveDiscoveryDifficulty == SecretDiscoveryDifficulty.Never
                     || possibleSecrets[i].AwareCharacterList.Contains(discoveringCharacter)
                     || (!string.IsNullOrEmpty(SecretReference.GetValue()) && possibleSecrets[i].Reference != SecretReference.GetValue())
                     || !possibleSecrets[i].PerpetratorList.ContainsAll(AdditionalPerpetratorList))
                    {
                        if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                            Log.Debug("Removed {" + possibleSecrets[i] + "} as potential secret to discover (note secret reference = '" + possibleSecrets[i].Reference + "', while we're looking for '" + SecretReference.GetValue() + "')");
                        possibleSecrets.RemoveAt(i);
                        // After RemoveAt(i), the next item has moved into slot i. For example,
                        // removing index 2 of 5 moves the old index 3 to index 2, and i-- makes
                        // the loop check it.
                        i--;
                    }
                }

                // If every secret was filtered out, nobody becomes aware of anything.
                if (possibleSecrets.Count > 0)
                {
                    // Random.Next(Count) returns an index from 0 to Count-1, so with 3 candidates
                    // the pick is 0, 1 or 2.
                    Engine.SecuritySys.Secret secret = possibleSecrets[Game.Random.Next(possibleSecrets.Count)];
                    // The filter already removed secrets the main discoverer knew, so no awareness
                    // check is needed here.
                    secret.BecomeAware(discoveringCharacter);
                    // Additional discoverers who are already aware are skipped, including the main
                    // discoverer if they also appear in this list.
                    for (int i = 0; i < AdditionalDiscoveringCharacterList.Count; i++)
                        if (!secret.AwareCharacterList.Contains(AdditionalDiscoveringCharacterList[i])) secret.BecomeAware(AdditionalDiscoveringCharacterList[i]);
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // The summary is given only when both the perpetrator and the discovering character
            // are set; otherwise null is returned.
            if (PerpetratorLink.HasValue && DiscoveringCharacterLink.HasValue)
                return DiscoveringCharacterLink.GetDescriptionScript() + " becomes aware of a " + (string.IsNullOrEmpty(SecretReference.GetValue()) ? "" : "particular ") + "secret of " + PerpetratorLink.GetDescriptionScript() + (string.IsNullOrEmpty(SecretReference.GetValue()) ? " (if there are any)" : "");
            return null;
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(DoDiscoverSecretEffect));
        private static readonly bool IsTraceDebugEnabled = false;

        private Link<Character> PerpetratorLink;
        private ListLink<Character> AdditionalPerpetratorLink;

        private StoryStringNode SecretReference;

        private Link<Character> DiscoveringCharacterLink;
        private ListLink<Character> AdditionalDiscoveringCharacterLink;

        /// <summary>
        /// Scratch lists reused across Do calls to hold the resolved additional characters.
        /// </summary>
        private List<Character> AdditionalPerpetratorList = new List<Character>();
        private List<Character> AdditionalDiscoveringCharacterList = new List<Character>();
    }
}
