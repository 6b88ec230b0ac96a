/*
 * Declares what a kiosk screen controller exposes: a displayed flag, show and close calls, and a
 * settings refresh.
 */
namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public interface IKioskScreenController
    {
        bool IsDisplayed { get; }

        void ShowKioskScreen();

        void CloseKioskScreen();

        void RefreshSettingsThreadSafe();
    }
}
