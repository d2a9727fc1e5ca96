/*
 * Produces the player's secret-related suggestions each time GetSuggestions is called. One
 * suggestion warns about the player's own secrets that are not hard to uncover. The other lists
 * known secrets about disliked characters that the player could reveal. A suggestion is added only
 * when its list is non-empty, so the result may hold zero, one or two entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.SecuritySys.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Negotiation;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys {
    class SecuritySuggestionGenerator : ISuggestionGenerator {
        readonly Game Game;
        readonly RelationshipsDom RelationshipsDom;

        public SecuritySuggestionGenerator(Game game) {
            this.Game = game;
            this.RelationshipsDom = this.Game.Domains.Get<RelationshipsDom>();
        }

        IEnumerable<IPlayerSuggestion> ISuggestionGenerator.GetSuggestions() {
            var suggestionList = new List<IPlayerSuggestion>();
            this.AddCoverUpSuggestion(suggestionList);
            this.AddRevealSecretsSuggestion(suggestionList);
            return suggestionList;
        }

        void AddCoverUpSuggestion(List<IPlayerSuggestion> suggestionList) {
            // Keeps the player's own secrets that have at least one victim and whose effective
            // difficulty is at or below Hard in the enum's order.
            using(var secrets = this.Game.PlayerCharacter.Get<CharacterSecrets>().SecretList.Where(s => SecretDiscoveryDifficulty.Hard >= s.EffectiveDiscoveryDifficulty && s.Victims.Any()).ToPooledList()) {
                if(secrets.Count <= 0) {
                    return;
                }
                var text = LazyText.Get("You may wish to cover up the following;");
                foreach(var secret in secrets) {
                    text.Append(Environment.NewLine + " - ", secret, " (currently ", SecurityDom.GetName(secret.EffectiveDiscoveryDifficulty), " to discover)");
                }
                // Links to the Secrets panel for the player character so the listed secrets can be
                // acted on.
                suggestionList.Add(new SimplePlayerSuggestion(this.Game, "icon_secretcoverup", SuggestionGenerator.IconWarning, text, new SuggestedInfo<SecretsPanel>(this.Game.PlayerCharacter)));
            }
        }

        /// <summary>
        /// Considers known secrets with victims in which the player is not a perpetrator. A secret
        /// is listed only if even the friendliest perpetrator's mutual approval, the player's
        /// approval of them plus theirs of the player, is below -0.5.
        /// </summary>
        void AddRevealSecretsSuggestion(List<IPlayerSuggestion> suggestionList) {
            using(var secrets = PooledList<Secret>.Get(4)) {
                foreach(var secret in this.Game.PlayerCharacter.Get<CharacterSecrets>().KnownSecretList.Where(s => s.Victims.Any())) {
                    if(!secret.PerpetratorList.Contains(this.Game.PlayerCharacter)) {
                        // Starting the maximum at -2 means a secret whose mutual sums all stay
                        // below -2, or that has no perpetrators, ends at -2 and is still listed.
                        // For example, sums of -0.7 and -0.9 give -0.7 and the secret is listed,
                        // while a third sum of -0.2 raises it to -0.2 and the secret is excluded.
                        var approvalSum = -2f;
                        foreach(var perpetrator in secret.PerpetratorList) {
                            var approval = this.RelationshipsDom.GetApprovalTowards(this.Game.PlayerCharacter, perpetrator) + this.RelationshipsDom.GetApprovalTowards(perpetrator, this.Game.PlayerCharacter);
                            approvalSum = Math.Max(approvalSum, approval);
                        }
                        if(approvalSum < -0.5) {
                            secrets.Add(secret);
                        }
                    }
                }
                if(secrets.Count <= 0) {
                    return;
                }
                var text = LazyText.Get("You can reveal the following to hurt your enemies;");
                foreach(var secret in secrets) {
                    text.Append(Environment.NewLine + " - ", secret);
                }
                suggestionList.Add(new SimplePlayerSuggestion(this.Game, "icon_secretreveal", SuggestionGenerator.IconInfo, text));
            }
        }
    }
}
