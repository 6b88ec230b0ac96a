/*
 * Polls the Windows power status on a period the base scheduler drives and raises events when the
 * charge level or the line-power state changes. Each run compares fresh readings with the last
 * values it stored. It raises a combined event first, then one event per changed value, and only
 * then stores the new values.
 */
using System;
using System.Windows.Forms;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Controllers
{
    public class BatteryStatusWatcher : BaseScheduledWorker, IBatteryStatusWatcher
    {
        private float _lastBatteryChargeRetrieved;
        private bool _lastBatteryChargingRetrieved;

        public event Action<float> BatteryChargeChange;
        public event Action<bool> BatteryChargingChange;
        public event Action<bool, float> BatteryChange;

        /// <summary>
        /// Each of these properties reads SystemInformation again, so separate reads in one run can
        /// return different values.
        /// </summary>
        public float BatteryChargePercent { get { return SystemInformation.PowerStatus.BatteryLifePercent; } }

        public bool IsBatteryCharging { get { return SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online; } }

        public bool HasBattery { get { return SystemInformation.PowerStatus.BatteryChargeStatus != BatteryChargeStatus.NoSystemBattery; } }

        public BatteryStatusWatcher(ILogger logger) : base(logger)
        {
            // The zero and false starting values mean the first run reports a change unless the
            // charge reads 0 and there is no line power.
            _lastBatteryChargeRetrieved = 0;
            _lastBatteryChargingRetrieved = false;
        }

        protected override void InternalRun()
        {
            // Without a battery nothing is compared or stored, so the last values stay as they
            // were.
            if (HasBattery == false) { return; }

            var chargingChanged = (_lastBatteryChargingRetrieved == IsBatteryCharging) == false;
            // Any difference, however small, counts as a change, because the absolute difference
            // only has to exceed zero.
            var chargeChanged = Math.Abs(_lastBatteryChargeRetrieved - BatteryChargePercent) > 0;
            
            if (chargingChanged || chargeChanged)
                OnBatteryChange(IsBatteryCharging, BatteryChargePercent);

            if (chargingChanged)
            {
                OnBatteryChargingChange(IsBatteryCharging);
                _lastBatteryChargingRetrieved = IsBatteryCharging;
            }

            if (chargeChanged)
            {
                OnBatteryChargeChange(BatteryChargePercent);
                _lastBatteryChargeRetrieved = BatteryChargePercent;
            }
        }

        protected override int TimerPeriod()
        {
            return 2000;
        }

        protected void OnBatteryChargeChange(float batteryCharge)
        {
            // Copying the handler first means a subscriber removed after the null check cannot
            // cause a call on null.
            var handler = BatteryChargeChange;
            if (handler != null) handler(batteryCharge);
        }

        protected void OnBatteryChargingChange(bool batteryCharging)
        {
            var handler = BatteryChargingChange;
            if (handler != null) handler(batteryCharging);
        }

        protected void OnBatteryChange(bool batteryCharging, float batteryCharge)
        {
            var handler = BatteryChange;
            if (handler != null) handler(batteryCharging, batteryCharge);
        }
    }
}
