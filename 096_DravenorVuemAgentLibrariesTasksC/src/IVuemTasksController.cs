namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    /// <summary>
    ///     Interface for retrieving Tasks from the database, and create the related Task's Executors.
    /// </summary>
    public interface IVuemTasksController
    {
        #region Methods

        /// <summary>
        ///     Retrieves the entity actions.
        /// </summary>
        void RetrieveEntityActions();

        /// <summary>
        ///     Processes the entity actions.
        /// </summary>
        void ProcessEntityActions();

        #endregion Methods
    }
}
