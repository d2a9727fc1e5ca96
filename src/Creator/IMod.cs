/*
 * Contract for a mod stored at a path, holding a list of creator packs that it can create, delete,
 * rename after a validity check, import into from a pack file, save together and word-count.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator
{
    public interface IMod
    {
        string Path { get; }
        string Name { get; set; }
        Version SavedOnGameVersion { get; }
        IList<ICreatorPack> PackList { get; }
        ICreatorPack CreateNewPack();
        void DeletePack(ICreatorPack pack);
        bool IsValidPackName(string name);
        void SetPackName(ICreatorPack pack, string name);
        void ImportPackContents(string fromPackFilename, ICreatorPack toPack);
        void SaveAllPackContents();
        int GetFilteredWordCount(ICreatorPack pack);
    }
}
