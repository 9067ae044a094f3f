// Stand-in for the maker's free-edition service, which can't be had here: this program is not
// the free edition, so it puts no free-edition limits in place.
namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// Whether this copy runs as the maker's free (limited) edition.
    /// </summary>
    public class DevFree
    {
        public static readonly DevFree Instance = new DevFree();

        public bool IsFree
        {
            get { return false; }
        }
    }

    /// <summary>
    /// The texts of the free edition.
    /// </summary>
    public static class DevFreeEx
    {
        public static string GetDevFreeString(string key)
        {
            return Lang.Get(key);
        }
    }
}
