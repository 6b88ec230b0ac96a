/*
 * Holds the text formats and regular expressions for the dynamic token kinds, each marked by its
 * own delimiters: #...# and &...& for string operations, $Split(...)$ for splitting, !...! for
 * substrings, [Name(...)] for lookups and ##name## for named values. Each pattern returns its
 * pieces through named groups, with the text argument mostly in Parentheses. The lowercase type
 * constants name the operations the Type group may carry.
 */
namespace Dravenor.Vuem.Agent.DynamicTokens.Controller
{
    /// <summary>
    /// Token formats, patterns, group names and type names used by the DynamicTokensController.
    /// Each TOKEN_*_VARIABLE format rebuilds the text its *_PATTERN matched (apart from letter case),
    /// and each type and hash token name is lower case, as the controller compares them with ToLower().
    /// </summary>
    public static class DynamicTokensConstants
    {
        #region Regular expression group names

        /// <summary>
        /// The patterns also use the groups Parentheses1, Parentheses2 and Separator, which have no
        /// constant here, so they must be read by their literal names.
        /// </summary>
        public const string STRING_PARENTHESES = "Parentheses";
        public const string STRING_OPERATIONS_TYPE_SECTION = "Type";
        public const string STRING_OPERATIONS_COUNT_SECTION = "Count";
        public const string SPLIT_OPERATIONS_SELECTOR_SECTION = "Selector";

        #endregion

        #region String operations

        /// <summary>
        /// #Type(text,count)# : left, right, mid, trunc, modulo
        /// </summary>
        public const string TOKEN_STRING = "#{0}#";
        public const string TOKEN_STRING_VARIABLE = "#{0}({1},{2})#";
        /// <summary>
        /// The text part is lazy and may hold commas, but Count may not, so the last comma splits
        /// them: "#left(a,b,2)#" gives Type "left", Parentheses "a,b" and Count "2". A '#' inside
        /// the text stops the match.
        /// </summary>
        public const string STRING_OPERATIONS_PATTERN = @"#(?<Type>\w+)\((?<Parentheses>[^#]*?),(?<Count>[^,()#]+)\)#";

        /// <summary>
        /// &amp;Type(text)&amp; : trim, nospaces, env
        /// </summary>
        public const string TOKEN_SIMPLESTRING = "&{0}&";
        public const string TOKEN_SIMPLESTRING_VARIABLE = "&{0}({1})&";
        /// <summary>
        /// Parentheses takes everything up to the first ")&amp;", so "&amp;trim( a )&amp;" yields "
        /// a ". The text cannot contain '&amp;'.
        /// </summary>
        public const string SIMPLE_STRING_OPERATIONS_PATTERN = @"&(?<Type>\w+)\((?<Parentheses>[^&]*?)\)&";

        /// <summary>
        /// $Split(text,separator,selector)$
        /// </summary>
        public const string TOKEN_SPLIT = "${0}$";
        public const string TOKEN_SPLIT_VARIABLE = "${0}({1},{2},{3})$";
        /// <summary>
        /// Separator may be empty but can never be a comma, and Selector may not hold commas or
        /// parentheses: "$Split(a;b;c,;,1)$" gives Parentheses "a;b;c", Separator ";" and Selector
        /// "1". Formatting TOKEN_SPLIT_VARIABLE with "Split" as {0} rebuilds that text.
        /// </summary>
        public const string SPLIT_OPERATIONS_PATTERN = @"\$Split\((?<Parentheses>.*?),(?<Separator>[^,]*),(?<Selector>[^,()$]+)\)\$";

        /// <summary>
        /// !Type(text,start,length)! : substr, mid
        /// </summary>
        public const string TOKEN_SUBSTRING = "!{0}!";
        public const string TOKEN_SUBSTRING_VARIABLE = "!{0}({1},{2},{3})!";
        /// <summary>
        /// The start position goes into the Selector group and the length into Count, so
        /// "!substr(abcdef,2,3)!" gives Parentheses "abcdef", Selector "2" and Count "3".
        /// </summary>
        public const string SUBSTRING_OPERATIONS_PATTERN = @"!(?<Type>\w+)\((?<Parentheses>[^!]*?),(?<Selector>[^,()!]+),(?<Count>[^,()!]+)\)!";

        public const string STRING_LEFT_TYPE = "left";
        public const string STRING_RIGHT_TYPE = "right";
        /// <summary>
        /// "mid" is a valid Type for both STRING_OPERATIONS_PATTERN and
        /// SUBSTRING_OPERATIONS_PATTERN, so it can appear with either two or three arguments.
        /// </summary>
        public const string STRING_MID_TYPE = "mid";
        public const string STRING_TRUNC_TYPE = "trunc";
        public const string STRING_MODULO_TYPE = "modulo";
        public const string STRING_TRIM_TYPE = "trim";
        public const string STRING_NOSPACES_TYPE = "nospaces";
        public const string STRING_ENV_TYPE = "env";
        public const string STRING_SUBSTR_TYPE = "substr";

        #endregion

        #region Lookup tokens ([Name(arguments)])

        /// <summary>
        /// Formatting with a token name gives only the opening of a lookup token; for example,
        /// "RegistryEntry" becomes "[RegistryEntry".
        /// </summary>
        public const string TOKEN = "[{0}";

        /// <summary>
        /// [ADAttribute(attribute)] : attribute of the current user
        /// </summary>
        public const string TOKEN_VARIABLE = "[ADAttribute({0})]";
        public const string ADATTRIBUTES_USER_PATTERN = @"\[ADAttribute\((?<Parentheses>[^\]]*?)\)\]";

        /// <summary>
        /// [ADPrinterAttribute(printer,attribute)]
        /// </summary>
        public const string TOKEN_PRINTER_VARIABLE = "[ADPrinterAttribute({0},{1})]";
        /// <summary>
        /// The printer part may contain commas but the attribute part may not, so the last comma
        /// splits them: "[ADPrinterAttribute(P1,x,location)]" gives Parentheses1 "P1,x" and
        /// Parentheses "location".
        /// </summary>
        public const string ADATTRIBUTES_PRINTER_PATTERN = @"\[ADPrinterAttribute\((?<Parentheses1>[^\]]*?),(?<Parentheses>[^,\]]*?)\)\]";
        /// <summary>
        /// Uses the same character classes as ADATTRIBUTES_PRINTER_PATTERN but has no groups, so
        /// both match the same token text.
        /// </summary>
        public const string ADATTRIBUTES_PRINTER_TOKEN_PATTERN = @"\[ADPrinterAttribute\([^\]]*?,[^,\]]*?\)\]";

        /// <summary>
        /// [UserParentOU(index)] : zero-based index in the current user's OU list
        /// </summary>
        public const string TOKEN_USER_PARENT_OU_VARIABLE = "[UserParentOU({0})]";
        public const string USER_PARENT_OU_PATTERN = @"\[UserParentOU\((?<Selector>[^\]]*?)\)\]";

        /// <summary>
        /// [RegistryEntry(HKLM\key\value)]
        /// </summary>
        public const string TOKEN_REGISTRYENTRY_VARIABLE = "[RegistryEntry({0})]";
        public const string REGISTRYENTRY_PATTERN = @"\[RegistryEntry\((?<Parentheses>[^\]]*?)\)\]";

        /// <summary>
        /// [XmlEntry(file,name)]
        /// </summary>
        public const string TOKEN_XMLENTRY_VARIABLE = "[XmlEntry({0},{1})]";
        public const string XMLENTRY_PATTERN = @"\[XmlEntry\((?<Parentheses1>[^\]]*?),(?<Parentheses>[^,\]]*?)\)\]";

        /// <summary>
        /// [IniEntry(file,section,key)]
        /// </summary>
        public const string TOKEN_INIENTRY_VARIABLE = "[IniEntry({0},{1},{2})]";
        /// <summary>
        /// The file part comes first and may contain commas, but section and key may not, so the
        /// last two commas do the splitting: "[IniEntry(a,b,c,d)]" gives Parentheses1 "a,b",
        /// Parentheses2 "c" and Parentheses "d".
        /// </summary>
        public const string INIENTRY_PATTERN = @"\[IniEntry\((?<Parentheses1>[^\]]*?),(?<Parentheses2>[^,\]]*?),(?<Parentheses>[^,\]]*?)\)\]";

        /// <summary>
        /// Used both as a pattern and as literal text, so it holds no pattern characters.
        /// </summary>
        public const string TOKEN_USER_COMMENT_VARIABLE = "##UserComment##";

        #endregion

        #region Hash tokens (##Name##)

        public const string TOKEN_HASH = "##{0}##";
        /// <summary>
        /// Only word characters count, so a name containing a space or a hyphen is not matched.
        /// "##UserComment##" also matches this pattern, with Parentheses "UserComment".
        /// </summary>
        public const string HASH_TOKEN_PATTERN = @"##(?<Parentheses>\w+)##";

        public const string HASH_TOKEN_LOCALAPPDATA = "localappdata";
        /// <summary>
        /// Written in the %NAME% form of a Windows environment variable and listed next to the
        /// localappdata token name; HASH_TOKEN_ENVVAR_TEMP pairs with temp in the same way.
        /// </summary>
        public const string HASH_TOKEN_ENVVAR_LOCALAPPDATA = "%LOCALAPPDATA%";
        public const string HASH_TOKEN_TEMP = "temp";
        public const string HASH_TOKEN_ENVVAR_TEMP = "%TEMP%";
        public const string HASH_TOKEN_EUDS = "euds";
        public const string HASH_TOKEN_USERINITIALS = "userinit";
        public const string HASH_TOKEN_APPDATAROAMING = "appdataroaming";
        public const string HASH_TOKEN_APPDATALOCAL = "appdatalocal";
        public const string HASH_TOKEN_MYDOCUMENTS = "mydocuments";
        public const string HASH_TOKEN_DOCUMENTS = "documents";
        public const string HASH_TOKEN_DESKTOP = "desktop";
        public const string HASH_TOKEN_FAVORITES = "favorites";
        public const string HASH_TOKEN_MYMUSIC = "mymusic";
        public const string HASH_TOKEN_MYPICTURES = "mypictures";
        public const string HASH_TOKEN_MYVIDEOS = "myvideos";
        public const string HASH_TOKEN_DOWNLOADS = "downloads";
        public const string HASH_TOKEN_QUICKLAUNCH = "quicklaunch";
        public const string HASH_TOKEN_CONTACTS = "contacts";
        public const string HASH_TOKEN_SAVEDSEARCHES = "savedsearches";
        public const string HASH_TOKEN_TEMPLATES = "templates";
        public const string HASH_TOKEN_STARTMENU = "startmenu";
        public const string HASH_TOKEN_PROGRAMS = "programs";
        public const string HASH_TOKEN_COMMONPROGRAMS = "commonprograms";
        public const string HASH_TOKEN_COMPUTERNAME = "computername";
        public const string HASH_TOKEN_CLIENTNAME = "clientname";
        public const string HASH_TOKEN_CLIENTADDRESS = "clientaddress";
        public const string HASH_TOKEN_IPADDRESS = "ipaddress";
        public const string HASH_TOKEN_CURRENTSITE = "currentsite";
        public const string HASH_TOKEN_MACHINEOU = "machineou";
        public const string HASH_TOKEN_USEROU = "userou";
        public const string HASH_TOKEN_DIRECTORYPATH = "directorypath";
        public const string HASH_TOKEN_WINSTATIONNAME = "winstationname";
        public const string HASH_TOKEN_SESSIONNAME = "sessionname";
        public const string HASH_TOKEN_CLIENTOS = "clientos";
        public const string HASH_TOKEN_OSINFO = "osinfo";

        #endregion
    }
}
