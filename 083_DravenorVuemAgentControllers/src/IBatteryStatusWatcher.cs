/*
 * Worker contract exposing battery charge, charging and presence properties, with events carrying
 * a float charge, a bool charging flag, or both together.
 */
namespace Dravenor.Vuem.Agent.Controllers
{
    using System;
    using Dravenor.Utilities.Common;

    public interface IBatteryStatusWatcher : IBaseWorker
    {
        event Action<float> BatteryChargeChange;
        event Action<bool> BatteryChargingChange;
        event Action<bool, float> BatteryChange;
        float BatteryChargePercent { get; }
        bool IsBatteryCharging { get; }
        bool HasBattery { get; }

    }
}
