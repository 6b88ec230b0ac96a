/*
 * Abstract base for CAS event descriptors: each subclass supplies its component, destination,
 * event type and start/end codes and messages, and one shared instance per closed generic type is
 * exposed as Instance and packed into a ready-made tag list under the "cas.event" key.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Obrotro.Xaxd.DistributedTracing
{
    public abstract class BaseCasActivity<TCasActivity> : ICasActivity where TCasActivity : ICasActivity, new()
    {

        /// <summary>
        /// Singleton of the constructed type, which the static listener will use to create all activities
        /// </summary>
        public static TCasActivity Instance { get; } = new TCasActivity();

        /// <summary>
        /// Static initializers run in textual order, so Instance is already built when this array
        /// reads it; moving this property above Instance would store an uninitialized value in the
        /// tag.
        /// </summary>
        public static ICollection<KeyValuePair<string, object>> ActivityTags { get; } = new KeyValuePair<string, object>[]
        {
            new KeyValuePair<string, object>("cas.event", Instance),
        };

        public abstract CasComponent Component { get; }

        public abstract CasComponent DestinationComponent { get; }

        public abstract string EventType { get; }

        public abstract string EventStartCode { get; }

        public abstract string EventStartMessage { get; }

        public abstract string EventEndCode { get; }

        public abstract string EventEndMessage { get; }

        public abstract override string ToString();

        /// <summary>
        /// Does nothing by default; a subclass overrides it to copy extra activity data into the
        /// payload.
        /// </summary>
        public virtual void CustomPropertyMapping(Activity activity, CasEventPayload payload) { }

        public virtual bool Verbose => false;
    }
}
