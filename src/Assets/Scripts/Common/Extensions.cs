using System.Collections.Generic;

namespace Extensions
{
    public static class DictionaryExtensions
    {
        // A new dictionary with the entries of both; the added ones win.
        public static Dictionary<string, object> Merge(this Dictionary<string, object> values, Dictionary<string, object> added)
        {
            Dictionary<string, object> merged = new Dictionary<string, object>(values);
            foreach (KeyValuePair<string, object> pair in added)
            {
                merged[pair.Key] = pair.Value;
            }
            return merged;
        }
    }
}
