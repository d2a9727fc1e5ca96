
/*
 * Options passed along with appended values to ITextAppendable implementations. Default is the
 * zero value, with ForceVisibility false and AtTime null, which matches the constructor's
 * defaults.
 */
namespace Telmetra.StarDynasties.Engine.Text
{
    public struct TextContext
    {
        public static readonly TextContext Default = new TextContext();

        public readonly bool ForceVisibility;
        public readonly WorldTime AtTime;

        public TextContext(bool forceVisibility = false, WorldTime atTime = null)
        {
            ForceVisibility = forceVisibility;
            AtTime = atTime;
        }

        public override string ToString()
        {
            return "ForceVisibility=" + ForceVisibility + ", AtTime=" + AtTime;
        }
    }
}
