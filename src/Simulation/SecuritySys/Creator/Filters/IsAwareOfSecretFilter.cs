/*
 * Story filter that asks whether the tested character is aware of a secret held by a linked other
 * character, where the secret carries the Reference the author typed in. It walks the other
 * character's secrets in order and stops at the first one that meets both tests. Trace logging,
 * gated by a class flag and the logger's debug level, reports each step.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.SecuritySys;


namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    [UseReadableName("Is Aware of Secret (By Reference)")]
    internal class IsAwareOfSecretFilter : FilterOnRelationship<Character, Character>
    {
        private static readonly ILog Log               = LogManager.GetLogger(typeof(IsAwareOfSecretFilter));
        private static readonly bool IsTraceDebugEnabled = false;

        /// <summary>
        /// Editor field holding the reference text, compared by ordinal, case-sensitive equality.
        /// </summary>
        private StoryStringNode SecretReference;

        public IsAwareOfSecretFilter() : base(null)
        {
            HelpInfo = "True if this character is aware of the secret of the other character with the given reference";

            AddFixedChild(SecretReference = new StoryStringNode(StringPropertySize.Small, false, "Reference"));
        }

        /// <summary>
        /// Fails when no other character is linked or the other has no CharacterSecrets component.
        /// </summary>
        public override bool PassesFilter(Character character)
        {
            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Testing if {" + character + "} is aware of {" + OtherLink.Get() + "}'s secret with reference {" + SecretReference.GetValue() + "}");   
            }
            
            Character other = OtherLink.Get();
            if (other != null)
            {
                CharacterSecrets otherSecrets = other.Get<CharacterSecrets>();
                if (otherSecrets != null)
                {
                    // Loops over a pooled copy of the secret list, which is disposed when the
                    // using block ends, including on the early return.
                    using (PooledList<Secret> secrets = otherSecrets.SecretList.ToPooledList())
                    {
                        for (int i = 0; i < secrets.Count; ++i)
                        {
                            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                            {
                                Log.Debug("Checking secret {" + secrets[i].SecretName + "}");   
                            }
                            // Both checks must hold for the same secret; knowing one secret of the
                            // other's and matching the reference of a different one does not pass.
                            if (secrets[i].AwareCharacterList.Contains(character) && secrets[i].Reference == SecretReference.GetValue())
                            {
                                if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                                {
                                    Log.Debug("They ARE");   
                                }
                                return true;
                            }
                        }
                    }
                }
            }
            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("They ARE NOT");   
            }
            // Reached when no secret passed, the other has no secrets, or no other is linked.
            return false;
        }

        public override string GetDescriptionScript()
        {
            return "is aware of a particular secret of " + OtherLink.GetDescriptionScript();
        }
    }
}
