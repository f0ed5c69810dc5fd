// Stand-in for the host framework's hidden-string table. It decodes nothing: each id gives a
// stable key made from the id's digits alone, so script ids, parameter keys and resource keys
// all meet on that key.
using System.Globalization;

namespace FeatureTouchAndDim
{
    /// <summary>
    /// Returns the key that stands for a hidden string.
    /// </summary>
    public static class StringLookup
    {
        public static string GetString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
