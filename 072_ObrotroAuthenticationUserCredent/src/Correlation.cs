/*
 * Holds the correlation identifier that tags log lines for one request. New ones are random GUIDs,
 * and ones built from an external transaction id are sanitized and prefixed with cc#. The
 * identifier in effect is read from the per-thread FasRequestContext, and AppendTo is how loggers
 * attach it to a message.
 */
using System.Text;

namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    public class Correlation
    {
        private const int MaxCorrelationIdLength = 50;

        /// <summary>
        /// Null when the current thread has no request context in place, and then AppendTo leaves
        /// messages unchanged.
        /// </summary>
        public static Correlation Current => FasRequestContext.Correlation;

        public string Id { get; }

        public static Correlation Create()
        {
            return new Correlation(System.Guid.NewGuid().ToString("D"));
        }

        public static Correlation CreateFromCloudTransactionId(string transactionId)
        {
            // Example: " ab c\n" becomes "cc#abc", while null or all-whitespace input becomes
            // "cc#local-" followed by a new GUID.
            return new Correlation("cc#" + Sanitize(transactionId));
        }

        public static Correlation FromTestString(string testString)
        {
            return new Correlation(testString);
        }

        public override string ToString()
        {
            return (Id != null) ? Id.ToString() : null;
        }

        public static void AppendTo(ref string message)
        {
            message = AppendTo(message);
        }

        public static string AppendTo(string message)
        {
            Correlation current = Current;
            return message + ((current == null) ? "" : string.Format(" [correlation: {0}]", current));
        }

        private Correlation(string id)
        {
            Id = id;
        }


        private static string Sanitize(string externalCorrelation)
        {
            // Cap length at MaxCorrelationIdLength character invariant
            if (externalCorrelation == null)
            {
                externalCorrelation = "";
            }
            else if (externalCorrelation.Length > MaxCorrelationIdLength)
            {
                // Truncation happens before stripping, so the kept part can end up shorter than 50
                // characters once spaces and control characters are removed.
                externalCorrelation = externalCorrelation.Substring(0, MaxCorrelationIdLength);
            }

            // Remove control and whitespace characters as they mess the logs
            var builder = new StringBuilder();
            foreach (char urlChar in externalCorrelation)
            {
                bool isAppendable = !char.IsControl(urlChar) && !char.IsWhiteSpace(urlChar);
                if (isAppendable)
                {
                    builder.Append(urlChar);
                }
            }

            // Set local if empty
            return builder.Length > 0
                ? builder.ToString()
                : "local-" + System.Guid.NewGuid().ToString("D");
        }
    }
}
