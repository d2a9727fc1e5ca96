/*
 * Keeps the list of secrets located in one star system, exposed to callers through a read-only
 * view.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components
{
    [AttachOnCreate(typeof(StarSystem), false)]
    internal class SystemSecrets : StarSystemComponent
    {
        private readonly List<Secret> _SecretList = new List<Secret>();
        
        public IList<Secret> SecretList { get; private set; }

        public override void OnAttach()
        {
            base.OnAttach();

            // The view is created at attach, so SecretList is null before OnAttach runs; it
            // reflects later additions and removals.
            SecretList = _SecretList.AsReadOnly();
        }

        public void AddSecret(Secret secret)
        {
            // Only secrets whose Location is this system are accepted. A duplicate is ignored, and
            // removing an absent secret does nothing.
            if (secret.Location != StarSystem)
            {
                throw new InvalidOperationException("Mismatched secret location");
            }

            if (!_SecretList.Contains(secret))
            {
                _SecretList.Add(secret);
            }
        }

        public void RemoveSecret(Secret secret)
        {
            _SecretList.Remove(secret);
        }
    }
}
