/*
 * Editor parent node whose children can be added by node-type name, removed by index, or
 * duplicated by index within a given pack.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorCollectionNode : IEditorParentNode
    {
        int MinRemovableChild { get; }
        string ChildNodeTypesType { get; }
        IList<string> GetNodeTypes();
        void AddChild(string nodeType);
        void RemoveChild(int index);
        void DuplicateChild(int index, ICreatorPack pack);
    }
}
