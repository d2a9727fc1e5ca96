/*
 * Public contract for an editor-visible item that has a creatable name. An internal extension sets
 * references from a CreatorPack and saves to or loads from an XML element.
 */
using System.Xml;

using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator
{
    public interface ICreateable : IEditorNode
    {
        string CreateableName { get; }
    }

    internal interface ICreateableInternal : ICreateable
    {
        void SetRefs(CreatorPack creatorPack);
        void Save(XmlElement createableElement, CreatorPack creatorPack);
        void Load(XmlElement createableElement, CreatorPack creatorPack);
    }
}
