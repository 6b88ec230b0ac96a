/*
 * Checks LocalizationHelper, which is reached through AgentSettings after its components path is
 * pointed at a folder. Translations are read from a Translations subfolder holding one
 * UserActionMsg_<culture>.xml file per culture, and each Getstr method returns the text of a named
 * element from the loaded file. The loader picks the file for the exact culture, else one for the
 * same language, else en-US. A missing text or folder gives an empty string and an entry in the
 * logger's exception list rather than a thrown exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Xunit;

namespace Tests.DravenorAgentsConfiguration
{
    public class LocalizationTests
    {
        private sealed class ExceptionLogger : ILogger
        {
            public readonly List<string> Exceptions = new List<string>();
            public void AddException(string codePath, string message) { Exceptions.Add(message); }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        /// <summary>
        /// ComponentsPath is set before the helper is taken from the settings object, so the helper
        /// looks for its Translations folder under the given path.
        /// </summary>
        private static LocalizationHelper Helper(string componentsPath, ILogger logger)
        {
            var settings = new AgentSettings(logger);
            settings.RuntimeValues.ComponentsPath = componentsPath;
            return settings.LocalizationHelper;
        }

        [Fact]
        public void LookupFallsBackFromCultureToLanguageToEnglish()
        {
            // A fresh temp folder on each run keeps the test apart from installed translations,
            // and finally removes it.
            var root = Path.Combine(Path.GetTempPath(), "loc_" + Guid.NewGuid().ToString("N"));
            var folder = Path.Combine(root, "Translations");
            Directory.CreateDirectory(folder);
            try
            {
                foreach (var file in new[] { "en-US|Exit", "fr-FR|Quitter", "de-DE|Beenden" })
                {
                    var parts = file.Split('|');
                    // Each file holds only the exit menu text, which is all the lookups below
                    // need.
                    File.WriteAllText(Path.Combine(folder, "UserActionMsg_" + parts[0] + ".xml"),
                        "<UserActionMsg><AgentMnuExit>" + parts[1] + "</AgentMnuExit></UserActionMsg>");
                }
                var helper = Helper(root, new ExceptionLogger());

                helper.LoadTranslationFileOrDefaultEnglish("de-DE");
                Assert.Equal("Beenden", helper.GetstrUiAgentMenuItem(UiAgentMenuItems.ExitMenuItem));
                helper.LoadTranslationFileOrDefaultEnglish("fr-CA");
                Assert.Equal("Quitter", helper.GetstrUiAgentMenuItem(UiAgentMenuItems.ExitMenuItem));
                // fr-CA has no file, so the fr-FR file of the same language is loaded and reported
                // as the current language.
                Assert.Equal("fr-FR", helper.GetCurrentLanguage());
                helper.LoadTranslationFileOrDefaultEnglish("ja-JP");
                Assert.Equal("Exit", helper.GetstrUiAgentMenuItem(UiAgentMenuItems.ExitMenuItem));
                Assert.Equal("en-US", helper.GetCurrentLanguage());
            }
            finally { Directory.Delete(root, true); }
        }

        [Fact]
        public void ShippedDefaultFileHoldsEveryTextTheHelperReads()
        {
            var logger = new ExceptionLogger();
            // Uses the test output folder as the components path, so the translation files there
            // are read. No language is loaded first.
            var helper = Helper(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'), logger);

            Assert.NotEqual(string.Empty, helper.GetstrUiAgentMenuItem(UiAgentMenuItems.ExitMenuItem));
            // Calls every getter for every enum member. The returned texts are not compared; what
            // counts is that none is reported as missing.
            foreach (AgentProcess item in Enum.GetValues(typeof(AgentProcess))) helper.GetstrAgentProcessState(item);
            foreach (UiAgentMenuItems item in Enum.GetValues(typeof(UiAgentMenuItems))) helper.GetstrUiAgentMenuItem(item);
            foreach (UiAgentManagePrintersItems item in Enum.GetValues(typeof(UiAgentManagePrintersItems))) helper.GetstrUIAgentManagePrinterItem(item);
            foreach (UiAgentManageApplicationsItems item in Enum.GetValues(typeof(UiAgentManageApplicationsItems))) helper.GetstrUIAgentManageApplicationItem(item);
            foreach (UiAgentScreenCaptureItems item in Enum.GetValues(typeof(UiAgentScreenCaptureItems))) helper.GetstrUIAgentScreenCaptureItem(item);
            foreach (MaintenanceMessengerItem item in Enum.GetValues(typeof(MaintenanceMessengerItem))) helper.GetstrMaintenanceMessengerItem(item);
            foreach (UiAgentResetActionsItems item in Enum.GetValues(typeof(UiAgentResetActionsItems))) helper.GetstrUIAgentResetActionsItem(item);
            // A text missing from the file is logged as an exception by the getter.
            Assert.Empty(logger.Exceptions);
        }

        [Fact]
        public void MissingTranslationFolderGivesEmptyTextsWithoutThrowing()
        {
            var logger = new ExceptionLogger();
            var helper = Helper(Path.Combine(Path.GetTempPath(), "loc_missing_" + Guid.NewGuid().ToString("N")), logger);

            // Without a folder no file loads, so both the enum getter and the lookup by element
            // name return empty strings.
            Assert.Equal(string.Empty, helper.GetstrUiAgentMenuItem(UiAgentMenuItems.ExitMenuItem));
            Assert.Equal(string.Empty, helper.GetItemByName("AgentMnuExit"));
            Assert.NotEmpty(logger.Exceptions);
        }
    }
}
