/*
 * Write access to house and faction data. For a house this covers its name, legal and acting
 * heads, home system, members and council seats by role. For a faction it covers its name, systems
 * and capital. Of all these, only the acting head can be read back.
 */
using log4net;

using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
    interface IHouseDataAccess
    {
        Character ActingHead { get; }

        void SetName(string name);

        /// <summary>
        /// Legal and acting head have separate setters, so they can be different characters.
        /// </summary>
        void SetLegalHead(Character character);
        void SetActingHead(Character character);
        void SetHomeSystem(StarSystem starSystem);

        void AddMember(Character character);
        void RemoveMember(Character character);

        /// <summary>
        /// Council seats are read and written by HouseRole.
        /// </summary>
        Character GetCouncilMember(HouseRole role);
        void SetCouncilMember(Character character, HouseRole role);
    }

    interface IFactionDataAccess
    {
        void SetName(string name);
        void AddSystem(StarSystem starSystem);
        void RemoveSystem(StarSystem starSystem);
        void SetCapitalSystem(StarSystem capitalSystem);
    }
}
