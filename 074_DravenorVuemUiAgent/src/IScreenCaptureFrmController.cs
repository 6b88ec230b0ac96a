namespace Dravenor.Vuem.UiAgent
{
    /// <summary>
    /// Opens the screen capture form of the tray agent, at most one at a time.
    /// </summary>
    public interface IScreenCaptureFrmController
    {
        void ShowInCallerThread();

        void ShowInStaThread();
    }
}
