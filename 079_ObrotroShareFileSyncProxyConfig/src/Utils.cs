namespace Obrotro.ShareFile.Sync.ProxyConfig
{
    using System.Globalization;
    using System.Text.RegularExpressions;

    internal class Utils
    {
        public static string RegexStringToStandardString(string regexString)
        {
            // The wildcard class is replaced before unescaping, because Unescape would turn its
            // "\-" into "-" and the match would fail. "[a-zA-Z0-9\-]+\.example\.com$" becomes
            // "*.example.com".
            var domainWithAsterisk = regexString.Replace("[a-zA-Z0-9\\-]+", "*");

            if (domainWithAsterisk.EndsWith("$", false, CultureInfo.InvariantCulture))
            {
                domainWithAsterisk = domainWithAsterisk.TrimEnd(new[] { '$' });
            }

            return Regex.Unescape(domainWithAsterisk);
        }

        public static string StandardStringToRegexString(string standardString)
        {
            const string wildCardRegex = "[a-zA-Z0-9\\-]+";
            const string wildCardEscaped = "\\*";
            // "*.example.com" becomes "[a-zA-Z0-9\-]+\.example\.com$". A trailing wildcard, as in
            // "host*", gets no "$".
            var regex = Regex.Escape(standardString);
            regex = regex.Replace(wildCardEscaped, wildCardRegex);

            //Convert wildcard to have end of line anchor ($); there could be other symbols at the end, 
            //thus append to the end if it already doesn't have ("$"; "+" => escaped).
            if (!regex.EndsWith("$", false, CultureInfo.InvariantCulture) &&
                !regex.EndsWith("+", false, CultureInfo.InvariantCulture))
            {
                regex = regex + "$";
            }
            return regex;
        }
    }
}
