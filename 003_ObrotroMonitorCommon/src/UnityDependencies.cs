using Microsoft.Practices.Unity;

namespace Obrotro.Monitor.Common
{
    /// <summary>
    /// Holds process-wide containers. Current is a child of Default, so it resolves Default's
    /// registrations, while registrations added to Current do not affect Default.
    /// </summary>
    public static class UnityDependencies
    {
        private static readonly IUnityContainer _defaultContainer = new UnityContainer();
        private static readonly IUnityContainer _currentContainer = _defaultContainer.CreateChildContainer();

        /// <summary>
        /// Provides access to the default unity container.
        /// </summary>
        public static IUnityContainer Default
        {
            get
            {
                return _defaultContainer;
            }
        }

        /// <summary>
        /// Provisions a child container for the application.
        /// </summary>
        /// <remarks>
        /// The application can add registrations here and not alter the "default".
        /// </remarks>
        public static IUnityContainer Current
        {
            get
            {
                return _currentContainer;
            }
        }
    }
}
