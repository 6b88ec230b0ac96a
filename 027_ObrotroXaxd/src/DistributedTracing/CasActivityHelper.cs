using System.Collections.Generic;

namespace Obrotro.Xaxd.DistributedTracing
{
    public static class CasActivityHelper
    {
        /// <summary>
        /// Adds the Cas payload tag to the given tag collection
        /// </summary>
        /// <param name="tagCollection">The collection to perform the add to.</param>
        /// <param name="casActivity">The Cas payload to add</param>
        /// <returns>Returns the passed in tag collection.</returns>
        public static ICollection<KeyValuePair<string, object>> AddCasPayloadTag(this ICollection<KeyValuePair<string, object>> tagCollection, ICasActivityBase casActivity)
        {
            // Add, unlike the dictionary overload, can add a second "cas.event" entry if one is
            // already present.
            tagCollection.Add(new KeyValuePair<string, object>("cas.event", casActivity));
            return tagCollection;
        }

        public static IDictionary<string, object> AddCasPayloadTag(this IDictionary<string, object> tagDictionary, ICasActivityBase casActivity)
        {
            // Indexer assignment replaces any existing "cas.event" entry instead of throwing on a
            // duplicate.
            tagDictionary["cas.event"] = casActivity;
            return tagDictionary;
        }

        /// <summary>
        /// Returns a new one-element array each call, so callers never share the tag set.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> CreateCasPayloadTag(ICasActivityBase casActivity)
        {
            return new KeyValuePair<string, object>[]
            {
                new KeyValuePair<string, object>("cas.event", casActivity)
            };
        }

        /// <summary>
        /// Same as CreateCasPayloadTag, written as an extension on the activity.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> ToActivityTag(this ICasActivityBase casActivity)
        {
            return new KeyValuePair<string, object>[]
            {
                new KeyValuePair<string, object>("cas.event", casActivity)
            };
        }
    }
}
