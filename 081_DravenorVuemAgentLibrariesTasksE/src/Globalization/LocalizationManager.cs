namespace Dravenor.Common.Globalization
{
    /// <summary>
    /// Looks up the agent's localized messages by key. The message tables are not part of the
    /// sources, so every key is handed back as it is.
    /// </summary>
    public class LocalizationManager
    {
        private static readonly LocalizationManager _instance = new LocalizationManager();

        public static LocalizationManager Instance
        {
            get { return _instance; }
        }

        public string GetLocalizedString(string key)
        {
            return key;
        }
    }
}
