/*
 * Reads the printers visible to the current user, remembers a user-chosen default printer name in
 * the current user's registry hive and applies it as the system default. GetUserPrinters turns the
 * spooler's PRINTER_INFO_2 records into managed printer objects. AdjustUserDefaultPrinter uses
 * that list to resolve the stored name to a printer name before SetUserDefaultPrinter applies it.
 * SetUserManagedDefaultPrinter drives the whole flow for the UI agent and only starts it after the
 * shared printers-processing signal is set or ten minutes pass. Every public method logs and
 * swallows its own exceptions, reporting failure as false or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{

    /// <summary>
    /// Holds no state besides the injected logger and settings, so its methods can be called in any
    /// order.
    /// </summary>
    public class PrintersSelfServiceController
    {
      
      #region ** fields **

      private readonly ILogger _logger;

      /// <summary>
      /// Supplies the debug-logging switch, the registry key path and value name for the stored
      /// default, the self-service option and the running agent type.
      /// </summary>
      private readonly IAgentSettings _agentSettings;

      #endregion
    

      #region ** ctor **

      public PrintersSelfServiceController(ILogger logger, IAgentSettings agentSettings)
      {
        this._logger = logger;
        this._agentSettings = agentSettings;
      }

      #endregion


      #region ** public interface **

      /// <summary>
      /// Returns true with an empty list when enumeration throws or finds nothing, because that
      /// exception is caught and logged before infos is tested. Only a failure while building the
      /// list returns false, and the out list then holds the printers added so far.
      /// </summary>
      public bool GetUserPrinters(out IList<VUEMAgentManagedPrinterObject> usrPrinters)
      {
        NetworkPrinterUtils.PRINTER_INFO_2[] infos;

        bool result = true;

        var managedPrinters = new List<VUEMAgentManagedPrinterObject>();

        try
        {

          infos = null;

          try
          {
            // Asks for both local printers and the user's printer connections in one call.
            infos = NetworkPrinterUtils.EnumPrinters(NetworkPrinterUtils.PrinterEnumFlags.PRINTER_ENUM_LOCAL |
                                                          NetworkPrinterUtils.PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS);
          }
          catch (Exception ex)
          {
            this._logger.AddException(MiscUtils.GetCodePath(), ex.Message);
          }

          if (infos != null && infos.Length > 0)
          {

            if (this._agentSettings.AgentLogs.AgentDebugMode) this._logger.AddEvent(MiscUtils.GetCodePath(), "User printers processing flow is started...");

            String dftPrnName;

            try
            {
              // A new PrinterSettings starts with the current default printer's name, which is how
              // the default is found here.
              var printSetts = new PrinterSettings();
              dftPrnName = printSetts.PrinterName;
            }
            catch (Exception ex)
            {
              if (this._agentSettings.AgentLogs.AgentDebugMode) this._logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
              // With an empty default name, no printer is flagged as default, since no printer
              // gets an empty name from a non-null source.
              dftPrnName = string.Empty;
            }

            foreach (var info in infos)
            {

              string value;

              var managedPrinter = new VUEMAgentManagedPrinterObject();

              value = info.pPrinterName;
              managedPrinter.Name = value ?? string.Empty;

              if (this._agentSettings.AgentLogs.AgentDebugMode) this._logger.AddEvent(MiscUtils.GetCodePath(), $"Evaluating printer: {managedPrinter.Name}");

              value = info.pShareName;
              // Falls back to the printer name when there is no share name, e.g. a local printer
              // with a null share name gets Caption equal to its Name.
              managedPrinter.Caption = !String.IsNullOrEmpty(value) ? value : managedPrinter.Name;

              value = info.pLocation;
              managedPrinter.Location = value ?? string.Empty;

              // Compares case-insensitively, so "Office-HP" on record matches "office-hp" as
              // default.
              managedPrinter.DefaultState = info.pPrinterName != null && dftPrnName != null && String.Equals(dftPrnName, managedPrinter.Name, StringComparison.OrdinalIgnoreCase);
              if (this._agentSettings.AgentLogs.AgentDebugMode) this._logger.AddEvent(MiscUtils.GetCodePath(), $"DefaultPrinter: {dftPrnName}, IsDefault: {managedPrinter.DefaultState}");

              value = info.pComment;
              managedPrinter.Comment = value ?? string.Empty;
             
              managedPrinters.Add(managedPrinter);
             
            }
          }
          else
          {
            if (this._agentSettings.AgentLogs.AgentDebugMode) this._logger.AddEvent(MiscUtils.GetCodePath(), "No printers exist on agent running system.");
          }

        }
        catch (Exception ex)
        {
          this._logger.AddException(MiscUtils.GetCodePath(), ex.Message);
          result = false;
        }

        usrPrinters = managedPrinters;

        return result;

      }

      /// <summary>
      /// Returns an empty string when the key or value is absent or the read throws, so callers
      /// treat empty as "nothing stored".
      /// </summary>
      public string GetUserSelectedDefaultPrinter()
      {
        var dftPrnName = string.Empty;

        try
        {
          using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.UserPrintersManagementLocation))
          {
            if (subKey != null)
            {
              dftPrnName = subKey.GetValue(this._agentSettings.AgentValues.UserPrintersManagementDefaultPrnValueName, string.Empty).ToString();
              if (this._agentSettings.AgentLogs.AgentDebugMode) this._logger.AddEvent(MiscUtils.GetCodePath(), $"UserSelectedDefaultPrinter: {this._agentSettings.AgentValues.UserPrintersManagementDefaultPrnValueName} -> {dftPrnName}");
            }
          }
        }
        catch (Exception e)
        {
          this._logger.AddException(MiscUtils.GetCodePath(), e.Message);
        }

        return dftPrnName;
      }

      /// <summary>
      /// Returns false when the write throws, for instance on a null name, since
      /// RegistryKey.SetValue rejects a null value.
      /// </summary>
      public bool SetUserSelectedDefaultPrinter(string dftPrnName)
      {
        bool result = true;

        try
        {
          // CreateSubKey opens the key, or creates it when it is absent, before the value is
          // written.
          using (RegistryKey subKey = Registry.CurrentUser.CreateSubKey(this._agentSettings.AgentValues.UserPrintersManagementLocation, RegistryKeyPermissionCheck.ReadWriteSubTree))
          {
            if (subKey != null)
            {
              if (this._agentSettings.AgentLogs.AgentDebugMode) this._logger.AddEvent(MiscUtils.GetCodePath(), $"Setting UserSelectedDefaultPrinter: {this._agentSettings.AgentValues.UserPrintersManagementDefaultPrnValueName} -> {dftPrnName}");
              subKey.SetValue(this._agentSettings.AgentValues.UserPrintersManagementDefaultPrnValueName, dftPrnName, RegistryValueKind.String);
            }
          }
        }
        catch (Exception e)
        {
          this._logger.AddException(MiscUtils.GetCodePath(), e.Message);
          result = false;
        }

        return result;
      }

      /// <summary>
      /// Returns false both when SetDftPrinter reports failure and when it throws, logging each
      /// case as an exception.
      /// </summary>
      public bool SetUserDefaultPrinter(string dftPrnName)
      {
        bool result = true;

        try
        {
          if (this._agentSettings.AgentLogs.AgentDebugMode) this._logger.AddEvent(MiscUtils.GetCodePath(), "Configuring user system default printer: " + dftPrnName);
          if (!NetworkPrinterUtils.SetDftPrinter(dftPrnName, true))
          {
            this._logger.AddException(MiscUtils.GetCodePath(), $"Failed to set default printer: {dftPrnName}");
            result = false;
          }
        }
        catch (Exception ex)
        {
          this._logger.AddException(MiscUtils.GetCodePath(), ex.Message);
          result = false;
        }

        return result;
      }

      /// <summary>
      /// Tries to replace the stored name with the name of a listed printer, then hands whichever
      /// name it ends with to SetUserDefaultPrinter. If no printer qualifies or the printer list
      /// cannot be read, the stored name is applied unchanged. A null name makes Regex.Match throw,
      /// which is caught and gives false.
      /// </summary>
      public bool AdjustUserDefaultPrinter(string dftPrnName)
      { 
        bool result;

        try
        {

          // Without Multiline, ^ and $ tie the fragment to the whole string, so a single-line name
          // such as "HP-Floor2" matches once and yields the fragment "HP-Floor2".
          var startRegx = new Regex("(?:^)(?<OutputFragment>.*?)(?:$)", RegexOptions.IgnoreCase);
          var endRegx = new Regex(@"(?:^)(?<OutputFragment>.*?)(?:$)", RegexOptions.IgnoreCase);

          var startRegxm = startRegx.Match(dftPrnName);
          var endRegxm = endRegx.Match(dftPrnName);

          if (startRegxm.Success || endRegxm.Success)
          {

            #region ** adjust default printer with start/end pattern evaluation **

            string selPrnFragment = string.Empty;

            IList<VUEMAgentManagedPrinterObject> usrPrinters;

            if (this.GetUserPrinters(out usrPrinters))
            {

              string matchType = string.Empty;

              if (startRegxm.Success)
              {

                // NextMatch resumes at the end of the previous match, where ^ no longer holds, so
                // the loop normally keeps the one whole-string fragment.
                for (; startRegxm.Success; startRegxm = startRegxm.NextMatch())
                  selPrnFragment = startRegxm.Groups["OutputFragment"].Value;

                // The pattern text is kept as the match type both for IsMatchingPrinter and for
                // choosing which regex re-checks each candidate below.
                matchType = startRegx.ToString();
                
              }
              else
              {

                while (endRegxm.Success)
                {

                  selPrnFragment = endRegxm.Groups["OutputFragment"].Value;
                  endRegxm = endRegxm.NextMatch();

                }

                matchType = endRegx.ToString();

              }

              // Printers with an empty name are skipped before IsMatchingPrinter is called on
              // them.
              if (usrPrinters.Any(prnr => !string.IsNullOrEmpty(prnr.Name) && prnr.Name.IsMatchingPrinter(selPrnFragment, matchType)))
              {
                foreach (var matchedPrinter in usrPrinters.Where(prnr => !string.IsNullOrEmpty(prnr.Name) && prnr.Name.IsMatchingPrinter(selPrnFragment, matchType))
                                                          .Select(prnr => new
                                                                            {
                                                                              prnr,
                                                                              match = prnr.Name == null ? null : startRegx.ToString() == matchType ? startRegx.Match(prnr.Name) : endRegx.Match(prnr.Name)
                                                                            })
                                                          .Where(prnrMatch => prnrMatch.match != null && prnrMatch.match.Success)
                                                          .Select(prnrMatch => prnrMatch.prnr))
                {
                  // The first printer that passes both tests wins, so list order decides between
                  // several candidates.
                  dftPrnName = matchedPrinter.Name;
                  break;
                }
              }

            }

            #endregion

          }

          result = this.SetUserDefaultPrinter(dftPrnName);
         
        }
        catch (Exception ex)
        {
          this._logger.AddException(MiscUtils.GetCodePath(), ex.Message);
          result = false;
        }

        return result;
      }
        
      /// <summary>
      /// Returns false only when adjusting the default fails. A disabled option, a non-UI agent or
      /// a missing stored name all log and return true.
      /// </summary>
      public bool SetUserManagedDefaultPrinter()
      {
        if (this._agentSettings.UiAgentOptions.AgentAllowUsersToManagePrinters)
        {

          if (this._agentSettings.RuntimeValues.RunningAgentType == VuemAgentType.Ui)
          {

            this._logger.AddEvent(MiscUtils.GetCodePath(), "Waiting until managed user printers pre-processing will be completed.");
            // The wait returns on the signal or after ten minutes, and the flow goes on either
            // way, so after a timeout the printer list may still be incomplete.
            this._agentSettings.VuemPrintersProcessingCompleted.Wait(timeout: TimeSpan.FromMinutes(10));
            this._logger.AddEvent(MiscUtils.GetCodePath(), "User managed printers pre-processing is completed.");

            var dftPrnName = this.GetUserSelectedDefaultPrinter();
            if (!string.IsNullOrEmpty(dftPrnName))
            {
              if (!this.AdjustUserDefaultPrinter(dftPrnName)) { this._logger.AddWarning(MiscUtils.GetCodePath(), "Failed to adjust user selected default printer."); return false; }
            }
            else
            {
              this._logger.AddWarning(MiscUtils.GetCodePath(), "User selected default printer is not defined.");
            }
          }
          else
          {
            // Other agent types leave the default alone and only record that it is applied later
            // during the user session.
            this._logger.AddEvent(MiscUtils.GetCodePath(), "User selected default printer will be set during user session processing.");
          }
        }
        else
        {
          this._logger.AddEvent(MiscUtils.GetCodePath(), "Usability printers management is not pre-configured.");
        }

        return true;
      }

      #endregion

    }

}
