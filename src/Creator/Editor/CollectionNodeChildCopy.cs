using System;
using System.Xml;

namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public struct CollectionNodeChildCopy
    {
        /// <summary>
        /// The Type this clipboard copy was taken from (can only be pasted to a matching type).
        /// </summary>
        public readonly string ParentChildNodeTypesType;
        internal readonly XmlElement ChildNode;
        internal readonly string BlueprintName;

        /// <summary>
        /// A default struct has a null type and counts as invalid, just as the Invalid sentinel
        /// does.
        /// </summary>
        public bool IsInvalid => ParentChildNodeTypesType == null || ParentChildNodeTypesType == Invalid.ParentChildNodeTypesType;

        public CollectionNodeChildCopy(string parentChildNodeTypesType, XmlElement childNode, string blueprintName)
        {
            ParentChildNodeTypesType = parentChildNodeTypesType;
            ChildNode = childNode;
            BlueprintName = blueprintName;
        }

        /// <summary>
        /// This is a mutable static field, so it can be reassigned and IsInvalid would then compare
        /// against the new value.
        /// </summary>
        public static CollectionNodeChildCopy Invalid = new CollectionNodeChildCopy("Invalid", null, null);
    }
}
