namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    /// <summary>
    /// A node that holds a single file path that is to be picked with a file picker window.
    /// </summary>
    internal interface IEditorFilePickerNode : IEditorNode
    {
        /// <summary>
        /// This limits which file types the picker window offers.
        /// </summary>
        string ExtensionConstraint { get; }
        string Filename { get; set; }
    }
}
