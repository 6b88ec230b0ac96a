using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System;

namespace Obrotro.Xaxd.DistributedTracing
{
    /// <summary>
    /// For dealing with the manupulation of tracestate in an Activity
    /// </summary>
    public static class ActivityTraceStateExtensions
    {
        /// <summary>
        /// Return the transaction id in the activity as a string. Returns almost nothing when the transaction id is not defined in the activity
        /// </summary>
        /// <param name="activity">The activity</param>
        /// <returns>The transaction id</returns>
        public static string TransactionId(this Activity activity)
        {
            // A null activity yields the shared empty state rather than throwing.
            var obrotroTraceState = activity.GetOrAddObrotroTraceState();
            return obrotroTraceState.TransactionId;
        }

        /// <summary>
        /// Return the transaction id in the activity as a guid. Returns Guid.Empty when the transaction id is not defined in the activity
        /// </summary>
        /// <param name="activity">The activity</param>
        /// <returns>The transaction id</returns>
        public static Guid TransactionGuid(this Activity activity)
        {
            var obrotroTraceState = activity.GetOrAddObrotroTraceState();
            return obrotroTraceState.TransactionGuid;
        }

        /// <summary>
        /// Return the transaction source in the activity as a string. Returns TxSource.Unknown when the transaction source is not defined in the activity
        /// </summary>
        /// <param name="activity">The activity</param>
        /// <returns>The transaction source</returns>
        public static ObrotroTraceState.TxSource TransactionSource(this Activity activity)
        {
            if (activity == null)
            {
                return ObrotroTraceState.TxSource.Unknown;
            }

            var obrotroTraceState = activity.GetOrAddObrotroTraceState();
            return obrotroTraceState.TransactionSource;
        }

        /// <summary>
        /// This is commonly used in the final micro-service which generates CAS logs. Use this to replace the head-end transaction id with
        /// downstream transaction id.
        /// </summary>
        /// <example>In processing AcfWa distributed tracing, CAS may generate logs with the distributed tracing guids
        /// this function is handy and the microservice could simply push this downstream transaction id to head-end transaction id</example>
        /// <param name="activity">Activity for which the transaction id will be set.</param>
        /// <param name="transactionId">ID to set</param>
        /// <returns>The same activity instance.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "allows chaining")]
        public static Activity SetTransactionId(this Activity activity, Guid transactionId)
        {
            if (activity == null)
            {
                return activity;
            }

            // The trace state may be shared with the parent, so updating it also changes what the
            // parent sees.
            var obrotroTraceState = activity.GetOrAddObrotroTraceState();
            obrotroTraceState.UpdateTransactionId(transactionId);
            // The in-memory state has to be written back for the activity's tracestate to reflect
            // the change.
            obrotroTraceState.UpdateActivityWithCurrentState(activity);
            return activity;
        }

        /// <summary>
        /// Find transaction id from headers and use it as an activity id
        /// or return the same activity
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="headers">header collection to get transactionId from </param>
        public static void SetTransactionIdFromHeader(this Activity activity, NameValueCollection headers)
        {
            activity.SetTransactionIdFromHeader(headers, ActivityContextFactory.NameValueCollectionTryGetValues);
        }

        /// <summary>
        /// Find transaction id from headers and use it as an activity id
        /// or return the same activity
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="headers">header collection to get transactionId from </param>
        /// <param name="tryGetValues">The function to get values from headers</param>
        /// <returns>
        /// The same activity instance if no transaction Id found, otherwise the new transaction Id generated from that
        /// </returns>
        public static Activity SetTransactionIdFromHeader<T>(this Activity activity, T headers, ActivityContextFactory.TryGetValues<T> tryGetValues)
        {
            if (activity == null)
            {
                return null;
            }

            if (ActivityContextFactory.TryFindTransactionId(headers, tryGetValues, out var transactionGuid))
            {
                var obrotroTraceState = activity.GetOrAddObrotroTraceState();
                // Writes back only when the id differs, which avoids rewriting the tracestate
                // needlessly.
                if (obrotroTraceState.TransactionGuid != transactionGuid)
                {
                    obrotroTraceState.UpdateTransactionId(transactionGuid);
                    obrotroTraceState.UpdateActivityWithCurrentState(activity);
                }
            }

            return activity;
        }

        /// <summary>
        /// Return the ObrotroTraceState in the activity. The ObrotroTraceState is a discrminate union with tracestate and trace parent
        /// </summary>
        /// <param name="activity"></param>
        /// <returns>The ObrotroTraceState</returns>
        public static ObrotroTraceState GetObrotroTraceState(this Activity activity)
        {
            if (activity == null)
            {
                return null;
            }

            return activity.GetOrAddObrotroTraceState();
        }

        
        /// <summary>
        /// Set the TransactionId in the activity to be the cas transaction Id, which could be different from the one in the distributed tracing
        /// The activity also stores information that this will be a CAS transaction.
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="casTxId">The transaction Id from cas</param>
        /// <returns>The activity</returns>
        public static Activity SetCasActivity(this Activity activity, Guid casTxId)
        {
            if (activity == null)
            {
                return null;
            }

            var obrotroTraceState = activity.GetOrAddObrotroTraceState();
            obrotroTraceState.UpdateTransactionId(casTxId);
            // The id is set before the CAS flag and both are written back in a single update.
            obrotroTraceState.UpdateCasState(true);
            obrotroTraceState.UpdateActivityWithCurrentState(activity);

            return activity;
        }

        /// <summary>
        /// Return if the activity is a CAS activity. CAS activity is an activity which its transaction Id is not the common transaction Id in distributed tracing.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns>bool indicating if the activity is a CAS activity.</returns>
        public static bool IsCasActivity(this Activity activity)
        {
            if (activity == null)
            {
                return false;
            }

            var obrotroTraceState = activity.GetOrAddObrotroTraceState();
            return obrotroTraceState.IsCasTrace;
        }
        
        /// <summary>
        /// The lookup order is the activity's own state, then the direct parent's (shared by
        /// reference, not copied), then a new state built from the activity. The result is cached
        /// on the activity.
        /// </summary>
        private static ObrotroTraceState GetOrAddObrotroTraceState(this Activity activity)
        {
            if (activity == null)
                return ObrotroTraceState.EmptyObrotroTraceState;
            
            if (activity.GetCustomProperty(ObrotroTraceState.ActivityPropertyName) is ObrotroTraceState obrotroTraceState)
            {
                return obrotroTraceState;
            }

            // Only the immediate parent is checked, not further ancestors.
            var parentObrotroTraceState = activity.Parent?.GetCustomProperty(ObrotroTraceState.ActivityPropertyName) as ObrotroTraceState;
            if (parentObrotroTraceState != null)
            {
                activity.SetCustomProperty(ObrotroTraceState.ActivityPropertyName, parentObrotroTraceState);
                return parentObrotroTraceState;
            }

            var newObrotroTraceState = new ObrotroTraceState(activity);
            activity.SetCustomProperty(ObrotroTraceState.ActivityPropertyName, newObrotroTraceState);

            return newObrotroTraceState;
        }
    }
}
