/*
 * A text fragment that appends ", pressing" followed by a list of claims joined with commas and
 * "and". It keeps its own copy of the claims, and it is saved and restored through a private
 * persistable property.
 */
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Claims
{
    internal class ClaimSuffix : IPersistable, ITextAppendable
    {        
        private List<Claim> ClaimList;

        /// <summary>
        /// The claims are copied into a new list, so later changes to the source do not change the
        /// suffix.
        /// </summary>
        public ClaimSuffix (IEnumerable<Claim> claims)
        { 
            this.ClaimList = new List<Claim>(claims);
        }

        /// <summary>
        /// A single claim is wrapped as a one-item sequence and sent to the list constructor.
        /// </summary>
        public ClaimSuffix (Claim claim)
            : this(claim.Yield())
        {            
        }

        /// <summary>
        /// On load, the restored sequence is copied into a fresh list, just as in the constructor.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<Claim> ClaimPersistence
        {
            get { return this.ClaimList; }
            set { this.ClaimList = new List<Claim>(value); }
        }

        void ITextAppendable.AppendTo(LazyText text, TextContext context)
        {
            // Each claim appends its own sentence-ending form, and the items are joined with ","
            // and a final "and".
            text.Append(", pressing ").AppendCoordinateStructure(this.ClaimList, (c) => c.AppendToSentenceEnding(text, context), "and", ",");
        }
    }
}
