/*
 * Copies entries from source into target wherever the key is missing.
 */
using System.Collections.Generic;

namespace RensaNor.App.Extensions
{
    public static class DictionaryExtensions
    {
        public static void Merge(this Dictionary<string, string> target, Dictionary<string, string> source)
        {
            // A null on either side makes this do nothing. Existing target values win, so {a:1}
            // merged with {a:2,b:3} gives {a:1,b:3}.
            if (target == null || source == null)
                return;

            foreach(var item in source)
            {
                if (!target.ContainsKey(item.Key))
                    target.Add(item.Key, item.Value);
            }
        }
    }
}
