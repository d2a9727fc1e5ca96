/*
 * Keeps two lists of secrets for each character: the secrets it holds and the secrets it knows
 * about. OnAttach wraps each list in a read-only view, and properties that cast the entries to and
 * from IPersistable carry both lists through persistence. Before each turn, every held secret runs
 * a discovery check against the owning character. Trim drops trimmable secrets and detaches the
 * component. Debug actions make the player or a target character aware of held secrets, and known
 * secrets can be filtered by perpetrator.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation;

using Telmetra.StarDynasties.Engine.Simulation.Core;
namespace Telmetra.StarDynasties.Engine.SecuritySys {
	[AttachOnCreate(typeof(Character), false)]
    internal class CharacterSecrets : CharacterComponent, IPreTurnEventHandler, ITrimmable, IPersistable, IIdentifiesIfEnabled, IDebugActionFactory, IDebugActionWithTargetFactory, ISimulationTriggerHandler {
        private List<Secret> _SecretList = new List<Secret>();
        public IList<Secret> SecretList { get; private set; }
        [PersistableProperty]
        IEnumerable<IPersistable> SecretPersistence {
            get { return _SecretList.Cast<IPersistable>(); }
            set { _SecretList = value.Cast<Secret>().ToList(); }
        }

        private List<Secret> _KnownSecretList = new List<Secret>();
        public IList<Secret> KnownSecretList { get; private set; }
        [PersistableProperty]
        IEnumerable<IPersistable> KnownSecretPersistence {
            get { return _KnownSecretList.Cast<IPersistable>(); }
            set { _KnownSecretList = value.Cast<Secret>().ToList(); }
        }

        public override void OnAttach() {
            base.OnAttach();
            // The views wrap the current backing lists, so callers see later adds and removes but
            // cannot change the lists through them.
            this.SecretList = _SecretList.AsReadOnly();
            this.KnownSecretList = _KnownSecretList.AsReadOnly();
        }

        public void PreTurnEvent() {
            foreach (Secret secret in this.SecretList) {
                secret.PreTurnDiscoveryCheck(this.Character);
            }
        }

        public void Trim() {
            for (int i = 0; i < _SecretList.Count; i++) {
                if (_SecretList[i].IsTrimmable) {
                    _SecretList[i].RemoveThisSecret();
                    // The decrement assumes RemoveThisSecret takes the entry out of _SecretList,
                    // which shifts the next secret into slot i so it is checked rather than
                    // skipped.
                    i--;
                }
            }

            // Only a disabled component with no held secrets detaches; known secrets do not keep
            // it attached.
            if (IsEnabled == false && _SecretList.Count == 0) {
                this.Detach();
            }
        }

        public IEnumerable<DebugAction> GetDebugActions() {
            yield return new DebugAction("Security: Learn All Secrets", () => {
                for (int i = 0; i < _SecretList.Count; i++) {
                    // Secrets that are already visible are skipped, so the player becomes aware
                    // only of hidden ones.
                    if (_SecretList[i].IsVisible == false) {
                        _SecretList[i].BecomeAware(this.Game.PlayerCharacter);
                    }
                }
            });
        }

        public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity) {
            var targetCharacter = targetEntity.GetCharacter();
            if (targetCharacter != null) {
                yield return new DebugAction("Security: " + targetCharacter.ToString() + " learns secrets", () => {
                    for (int i = 0; i < _SecretList.Count; i++) {
                        // Skipping secrets the target already knows means BecomeAware runs at most
                        // once per secret for that character.
                        if (_SecretList[i].AwareCharacterList.Contains(targetCharacter) == false) {
                            _SecretList[i].BecomeAware(targetCharacter);
                        }
                    }
                });
            }
        }

        public void AddSecret(Secret secret) {
            _SecretList.Add(secret);
        }

        public void RemoveSecret(Secret secret) {
            _SecretList.Remove(secret);
        }

        public void AddKnownSecret(Secret secret) {
            _KnownSecretList.Add(secret);
        }

        public void RemoveKnownSecret(Secret secret) {
            _KnownSecretList.Remove(secret);
        }

        /// <summary>
        /// Appends to a supplied list without clearing it. With no list, it rents a pooled list
        /// sized to all known secrets, so 5 known secrets with 2 matching give a 2-entry list of
        /// capacity 5.
        /// </summary>
        public IList<Secret> AppendKnownSecretsRelatedTo(Character otherCharacter, IList<Secret> secretList = null) {
            if (secretList == null) {
                secretList = PooledList<Secret>.Get(_KnownSecretList.Count);
            }
            for (int i = 0; i < _KnownSecretList.Count; i++) {
                if (_KnownSecretList[i].PerpetratorList.Contains(otherCharacter)) {
                    secretList.Add(_KnownSecretList[i]);
                }
            }
            return secretList;
        }

        internal PooledList<Secret> GetKnownSecretsRelatedTo(Character otherCharacter) {
            // No list is passed here, so the result is the pooled list rented above.
            return AppendKnownSecretsRelatedTo(otherCharacter) as PooledList<Secret>;
        }
    }
}
