// Stand-in for IWshRuntimeLibrary, the Windows Script Host COM library, which this build cannot
// reference. DynamicProfileSetup imports the namespace and calls nothing in it, so it holds one
// empty type.
namespace IWshRuntimeLibrary
{
    public class WshShell
    {
    }
}
