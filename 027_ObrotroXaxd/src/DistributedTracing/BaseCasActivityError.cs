namespace Obrotro.Xaxd.DistributedTracing
{
    /// <summary>
    /// Error descriptor base; Instance gives one shared object per closed type.
    /// </summary>
    public abstract class BaseCasActivityError<TCasActivityError> : ICasActivityError where TCasActivityError : ICasActivityError, new()
    {
        public abstract string EventErrorCode { get; }

        public abstract string EventErrorMessage { get; }

        /// <summary>
        /// Declared virtual without override, so this hides object.ToString; it only runs when
        /// called through this type.
        /// </summary>
        public virtual string ToString()
        {
            return EventErrorCode;
        }

        /// <summary>
        /// Singleton of the constructed type, which the static listener will use to create all activities
        /// </summary>
        public static TCasActivityError Instance { get; } = new TCasActivityError();
    }
}
