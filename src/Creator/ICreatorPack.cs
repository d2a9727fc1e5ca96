/*
 * Named collection of creatable items that can be saved to a file. It lists creatable types,
 * creates items by type or by copying, lists current items and removes them.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator
{
    public interface ICreatorPack
    {
        string Name { get; }
        void Save(string filename);

        IList<string> GetCreateableTypes();
        ICreateable CreateNew(string creatableType);
        ICreateable CreateCopy(ICreateable createable);
        IList<ICreateable> GetCreatables();
        void Remove(ICreateable createable);
    }
}
