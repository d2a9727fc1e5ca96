/*
 * Editor node for a named X and Y pair of floats. Each setter returns a string, like the
 * single-number node.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorNumberPairPropertyNode : IEditorNode
    {
        string NameX { get; }
        string NameY { get; }

        float GetValueX();
        string SetValueX(float value);
        float GetValueY();
        string SetValueY(float value);
    }
}
