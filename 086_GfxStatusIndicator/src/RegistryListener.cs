using System;
using System.Management;
using GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator
{
	  internal class RegistryListener
   {
       private ManagementEventWatcher regWatcher = null;

       public delegate void RegDelegate(Object sender, EventArrivedEventArgs e);

       /// <summary>
       /// Opens a WMI watcher for one registry value; a ManagementException is traced and
       /// swallowed, leaving regWatcher null.
       /// </summary>
       public void StartRegistryListener(string regPath, string regValue, RegDelegate regdelegate, string hive)
       {
           GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::RegistryPathListener : Entry");
           try
           {    
               // Each argument is escaped so a backslash or quote in a key path or value name
               // cannot end the WQL string literal early.
               WqlEventQuery RegEvent = new WqlEventQuery(String.Format("SELECT * FROM RegistryValueChangeEvent WHERE Hive='{0}'"
                                                                     + "AND KeyPath='{1}' " + "AND ValueName='{2}'", EscapeWql(hive), EscapeWql(regPath), EscapeWql(regValue)));
			             // Initialize an event watcher and subscribe to events      
				           // that match this query
               regWatcher = new ManagementEventWatcher(RegEvent);
               // set it to raise an event each time a Dword value is changed. 
				       // In this case, each time the registry value is changed.
               regWatcher.EventArrived += new EventArrivedEventHandler(regdelegate);
					     // Start listening for events
               regWatcher.Start();
           }
           catch (ManagementException failed)
           {
              GfxStatusIndicatorTracer.Cdf.TraceErr("GfxStatusIndicatorForm::RegistryPathListener listner failed {0}", failed.Message);
           }
           GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::RegistryPathListener : Exit");
       }

       /// <summary>
       /// Throws if StartRegistryListener never ran or failed to build the watcher, because
       /// regWatcher stays null then.
       /// </summary>
       public void StopRegistryListener()
       {
           regWatcher.Stop();
       }

       /// <summary>
       /// Doubles backslashes before escaping quotes, so the backslashes added for quotes are not
       /// doubled again; null passes through.
       /// </summary>
       private static string EscapeWql(string value)
       {
           return value == null ? value : value.Replace(@"\", @"\\").Replace("'", @"\'");
       }
   }
}
