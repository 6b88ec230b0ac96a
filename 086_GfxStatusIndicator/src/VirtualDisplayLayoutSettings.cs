using GfxStatusIndicator.CdfModules;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

using ClientID = System.String;

namespace GfxStatusIndicator
{
    /// <summary>
    /// Virtual Display information for the client.
    /// </summary>
    public struct VirtualDisplay
    {
        public VirtualDisplay(RectangleF layoutRect, float dpi)
        {
            LayoutRect = layoutRect;
            DPI = dpi;
        }

        /// <summary>
        /// The position and resolution of the monitor
        /// This rectangle defines the virtualised monitor layout relative to the physical virtual desktop. 
        /// Hence, it cannot be determined from the monitor manufacturer's model spec.
        /// Example of a virtual desktop with a perfectly set up triple monitor setup. Primary monitor is in the middle.
        ///        |          primary     |
        /// left = | left 1920 / (96/100) |
        /// right = 1920/(96/100)+1920/(96/100)
        /// top = 0
        /// bottom = 1080/(96/100)
        ///         
        ///         |          primary     |
        /// left = 0 / (96/100) 
        /// right = 1920/(96/100)
        /// top = 0
        /// bottom = 1080/(96/100)
        /// 
        /// </summary>
        public RectangleF LayoutRect;

        /// <summary>
        /// The requested DPI. We don't store this value in the server-side and don't really use it, but this is
        /// what we receive from WPC as part of the virtual desktop layout. 
        /// </summary>
        public float DPI;
    }

    /// <summary>
    /// The overall layout constraint for the virtualized displays
    /// </summary>
    public struct VirtualDisplayLayout
    {
        /// <summary>
        /// A single monitor layout - This is the default and fall back setting
        /// </summary>
        public static VirtualDisplayLayout OneMonitor
        {
            // The single monitor covers the unit rectangle (0,0)-(1,1) at DPI 100, with SetLayout
            // false so saving writes no table.
            get
            {
                RectangleF rectLayout = new RectangleF(0, 0,
                    1.0f,
                    1.0f);
                float DPI = 100;
                VirtualDisplay display = new VirtualDisplay(rectLayout,
                    DPI);
                VirtualDisplay[] displays = new VirtualDisplay[1] { display };
                int primaryMonitor = 0;
                bool setLayout = false;
                return new VirtualDisplayLayout(displays, primaryMonitor, setLayout);
            }
        }

        /// <param name="VirtualDisplays"> Denotes Virtual Displays </param>
        /// <param name="primaryMonitor"> Denotes primary monitor among Virtual Displays </param>
        /// <param name="setLayout"> Denotes layout is set. </param>
        public VirtualDisplayLayout(VirtualDisplay[] VirtualDisplays, int primaryMonitor, bool setLayout)
        {
            this.VirtualDisplays = VirtualDisplays;
            PrimaryMonitor = primaryMonitor;
            SetLayout = setLayout;
        }

        /// <summary>
        /// Array of monitor layouts - first array entry is the primary display
        /// </summary>
        public VirtualDisplay[] VirtualDisplays { get; private set; }

        /// <summary>
        /// The index in VirtualDisplays to the primary monitor
        /// </summary>
        public int PrimaryMonitor { get; private set; }

        /// <summary>
        /// True to set the Monitor Layout
        /// </summary>
        public bool SetLayout { get; private set; }

        /// <summary>
        /// The total number of monitors to display in this session
        /// </summary>
        public Int32 VirtualDisplayCount
        {
            get
            {
                return VirtualDisplays.Length;
            }
        }
    }

    /// <summary>
    /// Handles persistence of VirtualDisplayLayout. 
    /// Reads and writes the monitor layout from and to HKEY_CURRENT_USER.
    /// </summary>
    public class VirtualDisplayLayoutSettings
    {
        /// <summary>
        /// The current Monitor Layout
        /// </summary>
        private VirtualDisplayLayout virtualDisplayLayout;
        /// <summary>
        /// Stays null when the user key is unavailable or creation fails, and then Get and Set skip
        /// the registry.
        /// </summary>
        private RegistryKey clientConfigKey = null;


        /// <summary>
        /// Constructor
        /// Initialises virtualDisplayLayout to a single monitor
        /// Creates registry key based on client uid
        /// </summary>
        public VirtualDisplayLayoutSettings()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutSettings::VirtualDisplayLayoutSettings : Entry");
            virtualDisplayLayout = VirtualDisplayLayout.OneMonitor;
            CreateVirtDispRegKey();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutSettings::VirtualDisplayLayoutSettings : Exit");
        }

        /// <summary>
        /// Create registry sub key based on client uid
        /// </summary>
        private void CreateVirtDispRegKey()
        {
            ClientID clientUid = GenerateClientUID();
            if (GfxStatusIndicatorForm.currentUserRegKey != null)
            {
                try
                {
                    RegistryKey virtualDisplayKey = GfxStatusIndicatorForm.currentUserRegKey.CreateSubKey("VirtualDisplayConfig");
                    clientConfigKey = virtualDisplayKey.CreateSubKey(clientUid);
                }
                catch (Exception ex)
                {
                    GfxStatusIndicatorTracer.Cdf.TraceErr("VirtualDisplayConfigurationUI::CreateVirtDispRegKey Exception - {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Converts MachineID, SessionID and UserID into ClientUID
        /// </summary>
        /// <returns> The ClientUID </returns>
        private static String GenerateClientUID()
        {
            var (user, session, machine) = SessionHelper.GetClientInfo();
            // Eight-digit hex session and machine, e.g. session 3 and machine 0x1A give
            // "00000003-0000001a". When machine is 0, up to 20 characters of the user name are
            // appended to tell clients apart.
            String clientUid = session.ToString("x8") + "-" + machine.ToString("x8");
            if (machine == 0 && !String.IsNullOrEmpty(user))
                clientUid += user.Substring(0, Math.Min(user.Length, 20));
            GfxStatusIndicatorTracer.Cdf.TraceMsg("VirtualDisplayConfigurationUI::GenerateClientUID ClientUID = {0}", clientUid);
            return clientUid;
        }

        /// <summary>
        /// Returns the current Monitor Layout from the registry
        /// </summary>
        public VirtualDisplayLayout Get()
        {
            // Every Get reloads from the registry, so a stored layout replaces any value set in
            // memory but not saved.
            LoadMonitorLayoutFromRegistry();
            return virtualDisplayLayout;
        }

        /// <summary>
        /// Set the monitor layout 
        /// </summary>
        public void Set(VirtualDisplayLayout Layout)
        {
            virtualDisplayLayout = Layout;
            SaveMonitorLayoutToRegistry();
        }

        /// <summary>
        /// Saves the monitor array configuration
        /// </summary>
        private void SaveMonitorLayoutToRegistry()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutSettings::SaveMonitorLayoutToRegistry : Entry");
            if (clientConfigKey != null)
            {
                try
                {
                    //Delete Any Existing Values
                    foreach (string value in clientConfigKey.GetValueNames())
                    {
                        // Removes MonitorTable and every MonitorTable_Monitor[i] first, so a
                        // layout with fewer monitors leaves no stale entries. With SetLayout false
                        // the key is simply left empty.
                        if (value.Contains("MonitorTable"))
                        {
                            clientConfigKey.DeleteValue(value);
                        }
                    }
                    //Write Layout if Specified
                    if (virtualDisplayLayout.SetLayout)
                    {
                        int numMonitors = virtualDisplayLayout.VirtualDisplayCount;
                        int primary = virtualDisplayLayout.PrimaryMonitor;
                        // reg value = {number of monitors},{primary monitor}
                        clientConfigKey.SetValue("MonitorTable",
                            String.Format("{{{0},{1}}}", numMonitors, primary), RegistryValueKind.String);

                        //REG_SZ:  {monitor width,monitor height,position organisation top left x,position organisation top left y,position organisation bottom right x,position organisation bottom right y}:{position actual top left x ,position actual top left y,position actual bottom right x, position actual bottom right y}
                        //i.e. {25,60,125,160}:{10,11,12,13}:{96}
                        for (int i = 0; i < numMonitors; i++)
                        {
                            VirtualDisplay vd = virtualDisplayLayout.VirtualDisplays[i];
                            RectangleF displayRectangle = vd.LayoutRect;
                            // Coordinates are stored as integer hundredths, e.g. Left 0.5 is
                            // stored as 50. Anything finer than 0.01 is lost.
                            int left = (Int32)Math.Round(displayRectangle.Left * 100f);
                            int top = (Int32)Math.Round(displayRectangle.Top * 100f);
                            int right = (Int32)Math.Round(displayRectangle.Right * 100f);
                            int bottom = (Int32)Math.Round(displayRectangle.Bottom * 100f);
                            int DPI = (Int32)vd.DPI;
                            // monitor layouts are hundreths
                            clientConfigKey.SetValue(String.Format("MonitorTable_Monitor[{0}]", i),
                                String.Format("{{{0},{1},{2},{3}}}:{{{4},{5},{6},{7}}}:{{{8}}}",
                                //{monitor bounds}:{virtual monitor layout}:{requested DPI}
                                left, top, right, bottom, // monitor bounds
                                left, top, right, bottom, // virtual monitor layout
                                DPI), RegistryValueKind.String);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GfxStatusIndicatorTracer.Cdf.TraceErr("VirtualDisplayLayoutSettings::SaveMonitorLayoutToRegistry : Error saving monitor layout settings to registry. {0}", ex.Message);
                    // revert to single monitor layout
                    virtualDisplayLayout = VirtualDisplayLayout.OneMonitor;
                }
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutSettings::SaveMonitorLayoutToRegistry : Exit");
        }

        /// <summary>
        /// Loads the monitor configuration.
        /// </summary>
        private void LoadMonitorLayoutFromRegistry()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutSettings::LoadMonitorLayoutFromRegistry : Entry");
            if (clientConfigKey != null)
            {
                try
                {
                    // Build a list of virtual displays (minimum of 1).
                    string sMonTable = (string)clientConfigKey.GetValue("MonitorTable");

                    // parse the string value {3,0}
                    Regex regexMonTable = new Regex(Regex.Escape("{") + "([1-8]),([0-7])" + Regex.Escape("}"));
                    // A missing value or a non-matching string makes a parse throw, and the catch
                    // then reverts to one monitor. A count of 9 or more does not match.
                    Match matchMon = regexMonTable.Match(sMonTable);
                    int numMonitors = int.Parse(matchMon.Groups[1].Value);
                    int primary = int.Parse(matchMon.Groups[2].Value);

                    bool setLayout = true;
                    List<VirtualDisplay> displays = new List<VirtualDisplay>();
                    for (int i = 0; i < numMonitors; i++)
                    {
                        //REG_SZ:  {monitor width,monitor height,position organisation top left x,position organisation top left y,position organisation bottom right x,position organisation bottom right y}:{position actual top left x ,position actual top left y,position actual bottom right x, position actual bottom right y}
                        //i.e. {25,60,125,160}:{10,11,12,13}:{96}
                        string sMonitor = (string)clientConfigKey.GetValue(string.Format("MonitorTable_Monitor[{0}]", i));

                        Regex regexMonitors = new Regex(Regex.Escape("{") + "(-?\\d+),(-?\\d+),(-?\\d+),(-?\\d+)" + Regex.Escape("}") + ":" +
                              Regex.Escape("{") + "(-?\\d+),(-?\\d+),(-?\\d+),(-?\\d+)" + Regex.Escape("}") + ":" +
                              Regex.Escape("{") + "(\\d+)" + Regex.Escape("}"));

                        Match matchMonitor = regexMonitors.Match(sMonitor);
                        int organisationTopLeftX = int.Parse(matchMonitor.Groups[1].Value);
                        int organisationTopLeftY = int.Parse(matchMonitor.Groups[2].Value);
                        int organisationBottomRightX = int.Parse(matchMonitor.Groups[3].Value);
                        int organisationBottomRightY = int.Parse(matchMonitor.Groups[4].Value);
                        // Group 9 is the DPI. Groups 5 to 8, the second rectangle, are ignored.
                        int DPI = int.Parse(matchMonitor.Groups[9].Value);

                        float left = organisationTopLeftX / 100f;
                        float top = organisationTopLeftY / 100f;
                        // Saving wrote right and bottom, so width is right minus left. For example
                        // {0,0,100,100} gives the unit square.
                        float width = (organisationBottomRightX - organisationTopLeftX) / 100f;
                        float height = (organisationBottomRightY - organisationTopLeftY) / 100f;
                        RectangleF displayRectangle = new RectangleF(left, top, width, height);
                        float dpi = DPI;

                        VirtualDisplay virtualDisplay = new VirtualDisplay(displayRectangle, dpi);

                        //Add to list of virtual displays.
                        displays.Add(virtualDisplay);
                    }
                    // Primary is not checked against numMonitors. A loaded layout always has
                    // SetLayout true.
                    virtualDisplayLayout = new VirtualDisplayLayout(displays.ToArray(), primary, setLayout);
                }
                catch (Exception ex)
                {
                    GfxStatusIndicatorTracer.Cdf.TraceErr("VirtualDisplayLayoutSettings::LoadMonitorLayoutFromRegistry : Error loading monitor layout settings from registry. {0}", ex.Message);
                    // revert to single monitor layout
                    virtualDisplayLayout = VirtualDisplayLayout.OneMonitor;
                }
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayLayoutSettings::LoadMonitorLayoutFromRegistry : Exit");
        }
    }
}
