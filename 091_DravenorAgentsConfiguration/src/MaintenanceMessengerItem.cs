/*
 * Keys for the maintenance messenger caption and text; each carries a Language attribute naming
 * the string constant to look up.
 */
using LanguageConst = Dravenor.Agents.Configuration.Internationalization.LanguageConstants;

namespace Dravenor.Agents.Configuration
{
    public enum MaintenanceMessengerItem
    {
        [Language(LanguageConst.MaintenanceMessengerCaptionstring)]
        MaintenanceMessengerCaption,

        [Language(LanguageConst.MaintenanceMessengerTextstring)]
        MaintenanceMessengerText
    }

}
