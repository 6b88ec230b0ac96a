/*
 * Exposes session-tuning switches from the environmental settings store, such as turning off
 * full-window drag, smooth scrolling, caret blinking and minimize animation. Several switches come
 * paired with a value. The Set… or Enable… flag is converted with GetBooleanValue, while its value
 * (interactive delay, kill timeout, cursor blink rate, menu show delay) is returned as the raw
 * stored string. No parsing or range check happens here, so callers convert these strings
 * themselves and must handle empty or non-numeric text.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
     public class SbcHvdTuning : BaseSettings<VUEMEnvironmentalSetting>
    {
      
        public bool DisableDragFullWindows
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.EnvironmentalSettings.DisableFullWindowDrag]);
            }
        }

        public bool DisableSmoothScroll
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.EnvironmentalSettings.DisableListboxSmoothScroll]);
            }
        }




        public bool DisableCursorBlink
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.EnvironmentalSettings.DisableCaretBlinking]);
            }
        }

        public bool DisableMinAnimate
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.EnvironmentalSettings.DisableMinimizeAnimate]);
            }
        }

        public bool SetInteractiveDelay
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.EnvironmentalSettings.SetInteractiveDelay]);
            }
        }

        /// <summary>
        /// Returned whether or not SetInteractiveDelay is true, because the flag and the value come
        /// from separate keys.
        /// </summary>
        public string InteractiveDelayValue
        {
            get { return this[VuemConstants.EnvironmentalSettings.InteractiveDelayValue]; }
        }


        public bool EnableAutoEndTasks
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.EnvironmentalSettings.KillTasksOnLogOff]);
            }
        }

        /// <summary>
        /// Backed by the LogOffKillTimeout key and paired with EnableAutoEndTasks, which reads
        /// KillTasksOnLogOff.
        /// </summary>
        public string WaitToKillAppTimeout
        {
            get
            {
                return this[VuemConstants.EnvironmentalSettings.LogOffKillTimeout];
            }
        }

        public bool SetCursorBlinkRate
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.EnvironmentalSettings.SetCursorBlinkRate]);
            }
        }
        /// <summary>
        /// Raw stored text, possibly null or empty; it is read independently of SetCursorBlinkRate.
        /// </summary>
        public string CursorBlinkRateValue
        {
            get { return this[VuemConstants.EnvironmentalSettings.CursorBlinkRateValue]; }
        }


        public bool SetMenuShowDelay
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.EnvironmentalSettings.SetMenuShowDelay]);
            }
        }
        /// <summary>
        /// Raw stored text paired with SetMenuShowDelay; converting it to a number is left to the
        /// caller.
        /// </summary>
        public string MenuShowDelayValue
        {
            get { return this[VuemConstants.EnvironmentalSettings.MenuShowDelayValue]; }
        }

    }
}
