/*
 * Reads the graphics status of the current session from WMI and publishes it as display strings in
 * static properties of GfxStatusIndicatorForm. ReadWmi first resets those properties to defaults.
 * It then queries Obrotro_VirtualChannel_Thinwire_enum for Program.sessionID and derives hardware
 * encoding, the 3D flag, the codec, the graphics mode and the maximum quality from each returned
 * instance. After the loop it turns the maximum quality into a display string and joins the
 * distinct display vendors into a comma-separated list. An exception inside the query or the
 * processing replaces the fields with the Unknown resource through SetToUnknown.
 */
using GfxStatusIndicator.CdfModules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace GfxStatusIndicator
{
    /// <summary>
    /// Reads graphics status
    /// </summary>
    class WMIQuery
    {
        /// <summary>
        /// Fetches the graphics status from WMI.
        /// </summary>
        public void ReadWmi()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit(@"WMIQuery::ReadWmi : Entry");
            // Only instances whose sessionid equals this process's session are returned.
            string query = string.Format("SELECT * FROM Obrotro_VirtualChannel_Thinwire_enum where sessionid={0}", Program.sessionID);
            ManagementObjectSearcher gfxSearcher = null;
            List<string> displayVendorsList = new List<string>();
            String gfxMaxQuality = null;
            bool foundHardwareEncode = false;
            // Defaults for this read; GraphicsMode is not reset here, so it keeps its earlier
            // value until an instance sets it.
            GfxStatusIndicatorForm.MonitorDisplayVendor = null;
            GfxStatusIndicatorForm.VideoCodecType = Properties.Resources.Not_Applicable;
            GfxStatusIndicatorForm.HardwareEncodeInUse = Properties.Resources.Not_Applicable;
            GfxStatusIndicatorForm.Hdx3dproEnabled = Properties.Resources.Not_Applicable;
            GfxStatusIndicatorForm.VideoCodecColorSpace = Properties.Resources.Not_Applicable;
            GfxStatusIndicatorForm.VisualQuality = null;

            try
            {
                // The enumeration options give a timeout of TimeSpan.MaxValue and a block size of
                // 1, so Get waits for results without a time limit.
                gfxSearcher = new ManagementObjectSearcher("root\\obrotro\\hdx", query, new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));

                // Instances are processed in the order WMI returns them, and later instances
                // overwrite most values set by earlier ones.
                foreach (var instance in gfxSearcher.Get())
                {
                    // Get the ouputs.
                    if (instance.GetPropertyValue("Component_Enabled").ToString() == "False")
                    {
                        GfxStatusIndicatorTracer.Cdf.TraceErr("Failed to get WMI query. ComponentEnabled: {0}", "Component_Enabled".ToString());
                        // A disabled instance clears the displayed fields; a later enabled
                        // instance in the same result can set them again.
                        GfxStatusIndicatorForm.GraphicsMode = null;
                        GfxStatusIndicatorForm.VideoCodecType = null;
                        GfxStatusIndicatorForm.Hdx3dproEnabled = null;
                        GfxStatusIndicatorForm.VisualQuality = null;
                        GfxStatusIndicatorForm.MonitorDisplayVendor = null;
                        GfxStatusIndicatorForm.HardwareEncodeInUse = null;

                    }
                    else
                    {
                        // Each enabled instance contributes its vendor, including repeats, which
                        // are grouped after the loop.
                        displayVendorsList.Add(instance.GetPropertyValue("Component_Monitor_DisplayVendor").ToString());

                        var gfxSelectiveCodec = instance.GetPropertyValue("Component_VideoCodecUse").ToString();
                        var gfxMax = instance.GetPropertyValue("Component_MaxVisualQuality").ToString();
                        var gfxMin = instance.GetPropertyValue("Component_MinVisualQuality").ToString();

                        // The hardware-encode, 3D and codec fields are only read for instances
                        // that use a video codec.
                        if (gfxSelectiveCodec != "None")
                        {
                            // Once any instance reports hardware encoding as True, the value stays
                            // Enabled; until then each instance overwrites it with Enabled or
                            // Disabled.
                            if (!foundHardwareEncode)
                            {
                                if (instance.GetPropertyValue("Component_Monitor_HardwareEncodeCurrent").ToString() == "True")
                                {
                                    GfxStatusIndicatorForm.HardwareEncodeInUse = Properties.Resources.Enabled;
                                    foundHardwareEncode = true;
                                }
                                else
                                    GfxStatusIndicatorForm.HardwareEncodeInUse = Properties.Resources.Disabled;
                            }

                            GfxStatusIndicatorForm.Hdx3dproEnabled = instance.GetPropertyValue("Component_HDX3DPro").ToString() == "True" ? Properties.Resources.Enabled : Properties.Resources.Disabled;

                            GfxStatusIndicatorForm.VideoCodecColorSpace = instance.GetPropertyValue("Component_VideoCodecColorspace").ToString();
                            GfxStatusIndicatorForm.VideoCodecType = instance.GetPropertyValue("Component_Monitor_VideoCodecType").ToString();

                            // The raw codec name is replaced by a label that includes the color
                            // space; for example "H265" with color space C becomes "h.265 (C)",
                            // and any other name becomes Not_Applicable.
                            switch (GfxStatusIndicatorForm.VideoCodecType)
                            {
                                case "H264":
                                    GfxStatusIndicatorForm.VideoCodecType = "h.264 (" + GfxStatusIndicatorForm.VideoCodecColorSpace + ")";
                                    break;
                                case "H265":
                                    GfxStatusIndicatorForm.VideoCodecType = "h.265 (" + GfxStatusIndicatorForm.VideoCodecColorSpace + ")";
                                    break;
                                default:
                                    GfxStatusIndicatorForm.VideoCodecType = Properties.Resources.Not_Applicable;
                                    break;
                            }

                        }

                        // Both qualities Lossless settles the mode, and break leaves the foreach
                        // entirely, so later instances add neither vendors nor other values.
                        if (gfxMax == "Lossless" && gfxMin == "Lossless")
                        {
                            GfxStatusIndicatorForm.GraphicsMode = Properties.Resources.Pixel_Perfect;
                            GfxStatusIndicatorForm.VisualQuality = Properties.Resources.Always_Lossless;
                            break;
                        }
                        else if (gfxMax == "Lossless" && gfxMin == "Low")
                        {
                            // A Lossless maximum with a Low minimum is the build-to-lossless mode
                            // and also ends the loop.
                            GfxStatusIndicatorForm.GraphicsMode = Properties.Resources.Build_To_Pixel_Perfect;
                            GfxStatusIndicatorForm.VisualQuality = Properties.Resources.Build_To_Lossless;
                            break;
                        }
                        else if (gfxSelectiveCodec == "FullScreen")
                        {
                            // In the remaining modes VisualQuality is not set here; the maximum
                            // quality is saved and converted after the loop.
                            GfxStatusIndicatorForm.GraphicsMode = Properties.Resources.Full_Screen_Video_Codec;
                            gfxMaxQuality = instance.GetPropertyValue("Component_MaxVisualQuality").ToString();
                        }
                        else if (gfxSelectiveCodec == "None")
                        {
                            GfxStatusIndicatorForm.GraphicsMode = Properties.Resources.Still_Image_Compression;
                            gfxMaxQuality = instance.GetPropertyValue("Component_MaxVisualQuality").ToString();
                        }
                        else
                        {
                            // A codec that is in use but not H264 or H265 is shown as "Inactive"
                            // with no color space.
                            if (GfxStatusIndicatorForm.VideoCodecType == Properties.Resources.Not_Applicable)
                            {
                                GfxStatusIndicatorForm.VideoCodecType = "Inactive";
                                GfxStatusIndicatorForm.VideoCodecColorSpace = null;
                            }
                            GfxStatusIndicatorForm.GraphicsMode = Properties.Resources.Selective_Codec;
                            gfxMaxQuality = instance.GetPropertyValue("Component_MaxVisualQuality").ToString();
                        }


                    }
                }
                // A null or unrecognised gfxMaxQuality matches no case and leaves VisualQuality as
                // it was, either null from the reset or the value set by a lossless branch.
                switch (gfxMaxQuality)
                {
                    case "Low":
                        GfxStatusIndicatorForm.VisualQuality = Properties.Resources.Visual_Quality_Low;
                        break;
                    case "Medium":
                        GfxStatusIndicatorForm.VisualQuality = Properties.Resources.Visual_Quality_Medium;
                        break;
                    case "High":
                        GfxStatusIndicatorForm.VisualQuality = Properties.Resources.Visual_Quality_High;
                        break;
                    case "Lossless":
                        GfxStatusIndicatorForm.VisualQuality = Properties.Resources.Always_Lossless;
                        break;
                }

                // Process display vendors 
                var runCounts = from monitor in displayVendorsList
                                group monitor by monitor into g
                                select new { Ouputs = g.Key, Total = g.Count() };
                // Grouping reduces the vendor list to its distinct strings, so each vendor adds a
                // label once; for example AMD, AMD and Nvidia give "AMD,Nvidia".
                foreach (var runCount in runCounts)
                {
                    // Vendor strings not listed here add nothing, so MonitorDisplayVendor stays
                    // null when none match.
                    switch (runCount.Ouputs)
                    {

                        case "Obrotro IDD":
                            GfxStatusIndicatorForm.MonitorDisplayVendor = GfxStatusIndicatorForm.MonitorDisplayVendor != null ? GfxStatusIndicatorForm.MonitorDisplayVendor + ",Obrotro" : "Obrotro";
                            break;
                        case "Obrotro DOD":
                            GfxStatusIndicatorForm.MonitorDisplayVendor = GfxStatusIndicatorForm.MonitorDisplayVendor != null ? GfxStatusIndicatorForm.MonitorDisplayVendor + ",Obrotro" : "Obrotro";
                            break;
                        case "AMD":
                            GfxStatusIndicatorForm.MonitorDisplayVendor = GfxStatusIndicatorForm.MonitorDisplayVendor != null ? GfxStatusIndicatorForm.MonitorDisplayVendor + ",AMD" : "AMD";
                            break;
                        case "Nvidia":
                            GfxStatusIndicatorForm.MonitorDisplayVendor = GfxStatusIndicatorForm.MonitorDisplayVendor != null ? GfxStatusIndicatorForm.MonitorDisplayVendor + ",Nvidia" : "Nvidia";
                            break;
                        case "Obrotro":
                            GfxStatusIndicatorForm.MonitorDisplayVendor = GfxStatusIndicatorForm.MonitorDisplayVendor != null ? GfxStatusIndicatorForm.MonitorDisplayVendor + ",Obrotro" : "Obrotro";
                            break;

                    }
                }

            }
            catch (Exception e)
            {
                // A failure here includes a missing property, since calling ToString on a null
                // value throws.
                SetToUnknown();
                GfxStatusIndicatorTracer.Cdf.TraceErr("WMIQuery::ReadWMI: Exception occured to get WMI query {0}", e.ToString());

            }
            finally
            {
                // gfxSearcher is still null if its constructor threw, so the null check keeps
                // disposal from throwing inside finally.
                gfxSearcher?.Dispose();
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit(@"WMIQuery::ReadWmi : Exit");
        }

        /// <summary>
        /// Marks the displayed status fields as Unknown so the form shows that the last read failed
        /// rather than values from an earlier read.
        /// </summary>
        private void SetToUnknown()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit(@"WMIQuery::SetToUnKnown : Entry");
            GfxStatusIndicatorForm.GraphicsMode = Properties.Resources.Unknown;
            GfxStatusIndicatorForm.VideoCodecType = Properties.Resources.Unknown;
            GfxStatusIndicatorForm.HardwareEncodeInUse = Properties.Resources.Unknown;
            GfxStatusIndicatorForm.Hdx3dproEnabled = Properties.Resources.Unknown;
            GfxStatusIndicatorForm.VisualQuality = Properties.Resources.Unknown;
            GfxStatusIndicatorForm.MonitorDisplayVendor = Properties.Resources.Unknown;
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit(@"WMIQuery::SetToUnKnown : Exit");
        }
    }
}
