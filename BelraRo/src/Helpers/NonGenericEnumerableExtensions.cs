/*
 * Adds null-tolerant Any and FirstOrNull to non-generic sequences; each stops after reading at
 * most one element.
 */
using System.Collections;
using System.Collections.Generic;

namespace BelraRo.Helpers
{
    public static class NonGenericEnumerableExtensions
    {
        public static bool Any(this IEnumerable source)
        {
            // A null source counts as empty and yields false.
            if (source != null)
            {
                foreach (var d in source)
                    return true;
            }

            return false;
        }
        public static object FirstOrNull(this IEnumerable source)
        {
            if (source != null)
            {
                // The first element is returned even if it is null, so a null result can also mean
                // an empty or null source.
                foreach (var d in source)
                    return d;
            }

            return null;
        }
    }
}
