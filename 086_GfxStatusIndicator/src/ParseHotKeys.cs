/*
 * Reads a hot-key definition from the registry, turns it into a Keys name and a modifier mask, and
 * registers it through HotKeyManager. If the value is missing or rejected, it registers a fixed
 * default key instead. ConfigureShortcutKey drives the flow: it checks the graphics policy, reads
 * the value, calls ProcessInputString, then uses the iHotKeyModifier mask that parsing left
 * behind. RegHandleEvent repeats that flow after unregistering the previous key, and the static
 * hotKeyId carries the id between calls.
 */
using GfxStatusIndicator.CdfModules;
using System;
using System.Linq;
using System.Management;
using System.Windows.Forms;

namespace GfxStatusIndicator
{
    internal class ParseHotKeys
    {
        /// <summary>
        /// Id of the hot key registered last; static so the event handler can unregister it before
        /// registering again.
        /// </summary>
        public static int hotKeyId;
        /// <summary>
        /// Modifier flags built by ProcessInputString and read by ConfigureShortcutKey straight
        /// after it, so both calls must run in that order on the same instance.
        /// </summary>
        private uint iHotKeyModifier = 0x0000;

        private ManagementEventWatcher regWatcher = null;

        /// <summary>
        /// Parses comma-separated NAME=VALUE entries: for "A=1,C=1,K=5" the mask gets Alt and
        /// Control and the result is "D5". Returns null when any entry is malformed, when the K
        /// value is rejected, or when no K entry exists.
        /// </summary>
        public string ProcessInputString(string regValue)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ParseHotKeys::ProcessInputString : Entry");
            GfxStatusIndicatorTracer.Cdf.TraceMsg("ParseHotKeys::ProcessInputString: Value from registry {0}", regValue);
            // Cleared so flags from an earlier parse don't carry into this one.
            iHotKeyModifier = 0x0000;
            string key = null;

            string[] splitStrings = null;
            splitStrings = regValue.Split(new char[] { ',' });

            foreach (string value in splitStrings)
            {
                // An entry needs at least a name, '=' and a value; one short entry rejects the
                // whole string.
                if (value.Length < 3)
                {
                    GfxStatusIndicatorTracer.Cdf.TraceErr("ParseHotKeys::ProcessInputString: Incorrect shortcut key configuration {0}", value);
                    return null;
                }

                string[] keys = value.Split(new char[] { '=' });

                if (keys.Length < 2)
                {
                    GfxStatusIndicatorTracer.Cdf.TraceErr("ParseHotKeys::ProcessInputString: Incorrect shortcut key configuration {0}", value);
                    return null;
                }
                
                // A flag is set only for the exact value "1", so "0" or anything else leaves it
                // clear; unrecognised names are skipped silently.
                if (keys[0].ToUpperInvariant() == "A" && keys[1] == "1")
                {
                    iHotKeyModifier |= (uint)KeyModifiers.Alt;
                }

                if (keys[0].ToUpperInvariant() == "C" && keys[1] == "1")
                {
                    iHotKeyModifier |= (uint)KeyModifiers.Control;
                }

                if (keys[0].ToUpperInvariant() == "S" && keys[1] == "1")
                {
                    iHotKeyModifier |= (uint)KeyModifiers.Shift;
                }

                if (keys[0].ToUpperInvariant() == "W" && keys[1] == "1")
                {
                    iHotKeyModifier |= (uint)KeyModifiers.Windows;
                }

                if (keys[0].ToUpperInvariant() == "K")
                {
                    key = keys[1];
                    if (key.Length == 1)
                    {
                        if (!IsAlphaNumeric(key))
                            return null;

                        if (key.Length > 1)
                            return null;

                        // Keys names digit keys D0 to D9, so "5" becomes "D5" for Enum.Parse in
                        // ConfigureShortcutKey.
                        if (key.All(char.IsDigit))
                        {
                            key = "D" + key;
                        }
                        else if (key.All(char.IsLetter))
                        {
                            // Keys names letter keys in upper case, so "k" becomes "K".
                            key = keys[1].ToUpperInvariant();
                        }
                        else
                            return null;
                    }
                    else if (key.Length == 4 && (key.Contains("x") || key.Contains("X")))
                    {
                        // Bad hex digits throw FormatException here, which rejects the whole value.
                        int val;
                        try
                        {
                            // Base-16 conversion accepts an optional 0x or 0X prefix, so "0x4B"
                            // parses to 75.
                            val = Convert.ToInt32(key, 16);
                        }
                        catch (FormatException)
                        {
                            GfxStatusIndicatorTracer.Cdf.TraceErr("ParseHotKeys::ProcessInputString: Incorrect shortcut key configuration {0}", value);
                            return null;
                        }
                        // GetName gives null when the number matches no Keys member, which sends
                        // ConfigureShortcutKey to the default key.
                        key = Enum.GetName(typeof(Keys), val);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            GfxStatusIndicatorTracer.Cdf.TraceMsg("ParseHotKeys::ProcessInputString: Custom shortcut key configured: {0}", key);
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ParseHotKeys::ProcessInputString : Exit");
            return key;
        }

        /// <summary>
        /// True only when every character is a letter or digit; an empty string also passes, since
        /// All over no characters is true.
        /// </summary>
        public bool IsAlphaNumeric(string key)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ParseHotKeys::IsAlphaNumeric : Entry");

            if (key.All(char.IsLetterOrDigit))
                return true;

            GfxStatusIndicatorTracer.Cdf.TraceErr("ParseHotKeys::IsAlphaNumeric : Incorrect shortcut key configuration {0}", key);
            GfxStatusIndicatorTracer.Cdf.TraceMsg("ParseHotKeys::IsAlphaNumeric : Valid example is A = 1,C = 1,S = 1,K = a.Keys are A, C, W, S, K. Value for A, C, W, S are either 0 or 1 and for K its 0 - 9, a - z, or virtual key code(like 0x77");
            return false;
        }

        /// <summary>
        /// Unregisters the old id first so ConfigureShortcutKey can register the newly configured
        /// key and store its id.
        /// </summary>
        public void RegHandleEvent(object sender, EventArrivedEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ParseHotKeys::RegistryPathListner : Entry");
            GfxStatusIndicatorTracer.Cdf.TraceMsg("Shortcut key event triggered from keyboard");
            HotKeyManager.UnregisterHotKey(hotKeyId);
            hotKeyId = ConfigureShortcutKey();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ParseHotKeys::RegistryPathListner : Exit");
        }
        public delegate void RegDelegate(object sender, EventArrivedEventArgs e);

        /// <summary>
        /// Returns the registered hot-key id, or 0 without registering anything when the session
        /// policy is AlwaysLossless; needs Program.sessionID set first.
        /// </summary>
        public int ConfigureShortcutKey()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ParseHotKeys::ConfigureShortcutKey : Entry");
            Obrotro.GroupPolicy.GpfxObjects.GraphicsAccessors policy = new Obrotro.GroupPolicy.GpfxObjects.GraphicsAccessors(Program.sessionID);

            if (policy.VisualQuality == Obrotro.GroupPolicy.GpfxObjects.EnumVisualQuality.AlwaysLossless)
            {
                GfxStatusIndicatorTracer.Cdf.TraceMsg("ParseHotKeys::ConfigureShortcutKey : Always lossless graphics mode set. Skip configuring short cut key");
                return 0;
            }
            else
            {
                // The default 0 is not a string, so a missing value, a missing key or a non-string
                // value all give null here and lead to the default key.
                string regValue = Microsoft.Win32.Registry.GetValue(GfxStatusIndicatorForm.HotKeyPath, "HKLM_Hotkey", 0) as string;

                if (regValue != null)
                {
                    string key = ProcessInputString(regValue);

                    if (key != null)
                    {
                        // The Keys name and iHotKeyModifier both come from the same
                        // ProcessInputString call just made.
                        hotKeyId = HotKeyManager.RegisterHotKey((Keys)(Enum.Parse(typeof(Keys), key)), iHotKeyModifier);
                        return hotKeyId;
                    }
                    else
                    {
                        GfxStatusIndicatorTracer.Cdf.TraceErr("ParseHotKeys::ConfigureShortcutKey : Key not valid. Setting to default shortcut key");
                        // Fixed default: the 1 key with a hard-coded modifier mask, used when
                        // parsing rejects the value.
                        hotKeyId = HotKeyManager.RegisterHotKey(Keys.D1, 0x0004 | 0x0001);
                        return hotKeyId;
                    }
                }
                else
                {
                    GfxStatusIndicatorTracer.Cdf.TraceErr("ParseHotKeys::ConfigureShortcutKey: Setting to default shortcut key");
                    hotKeyId = HotKeyManager.RegisterHotKey(Keys.D1, 0x0004 | 0x0001);
                    return hotKeyId;
                }
            }
        }
        /// <summary>
        /// Stops the registry watcher when one is set; a failure while stopping is only traced, so
        /// shutdown continues.
        /// </summary>
        public void CloseHotKeyHandler()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ParseHotKeys::CloseHotKeyHandler : Entry");

            try
            {
                if(regWatcher != null)
                    regWatcher.Stop();
            }
            catch(Exception ex)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("ParseHotKeys::CloseHotKeyHandler : Closing shortcut key handler {0}", ex.Message);
            }

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ParseHotKeys::CloseHotKeyHandler : Exit");
        }
    }
}
