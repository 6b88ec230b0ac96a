namespace Dravenor.Vuem.Agent.DynamicTokens.Controller
{
    #region Namespaces

    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Dravenor.Agents.Configuration;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Extensions;
    using Dravenor.Utilities.Microsoft.RDS;
    using Dravenor.Utilities.Microsoft.Windows.Helpers;
    using Dravenor.Utilities.Microsoft.Windows.Shell;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Agent.Libraries.Common;

    #endregion

    /// <summary>
    /// Class that contains all the functionality associated with the dynamic tokens replacement, including string operations functionality.
    /// </summary>
    public class DynamicTokensController
    {
        #region Variables

        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;
        private readonly RemoteClientHelper _remoteClientHelper;
        /// <summary>
        /// This field holds the text being worked on. Every Replace method reads it and writes it,
        /// and ReplaceDynamicTokens must set it before any of them runs. If it is still null, the
        /// first Split in any of those methods throws NullReferenceException. Two calls to
        /// ReplaceDynamicTokens running at the same time on one instance would overwrite each
        /// other's text, so each concurrent caller needs its own instance.
        /// </summary>
        private string _stringValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DynamicTokensController class.
        /// </summary>
        /// <param name="logger">The Dravenor common logging library Log instance.</param>
        /// <param name="agentSettings">The Dravenor agent configuration library AgentSettings instance.</param>
        public DynamicTokensController(ILogger logger, IAgentSettings agentSettings)
        {
            _logger = logger;
            _agentSettings = agentSettings;
            // The remote client helper is created once per controller and shared by all
            // client-name, address and OS lookups.
            _remoteClientHelper = new RemoteClientHelper(_logger, _agentSettings);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Method that will replace the string operations value.
        /// </summary>
        public void ReplaceStringOperations()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('#').Where(v => v.Length != 0))
            {
                // TOKEN_STRING turns the fragment back into candidate token text. A fragment that
                // isn't a valid operation simply fails to match and changes nothing.
                ReplaceStringOperationsValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_STRING, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplaceStringOperationsValue(string.Empty);
        }

        /// <summary>
        /// An empty or null item means the cached _stringValue itself is matched. Only the first
        /// match is handled per call.
        /// </summary>
        public void ReplaceStringOperationsValue(string item = "")
        {
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.STRING_OPERATIONS_PATTERN, RegexOptions.IgnoreCase);

            if (!evalMatcher.Success)
            {
                return;
            }

            string strTokenType = evalMatcher.Groups[DynamicTokensConstants.STRING_OPERATIONS_TYPE_SECTION].Value;
            // int.Parse uses the current culture. It throws FormatException if the count group is
            // not a number and OverflowException if the count is beyond Int32.
            int intCount = int.Parse(evalMatcher.Groups[DynamicTokensConstants.STRING_OPERATIONS_COUNT_SECTION].Value);
            string strToken = evalMatcher.Groups[DynamicTokensConstants.STRING_PARENTHESES].Value;
            // The token is rebuilt from the captured groups rather than taken from the match. The
            // later Replace only finds it when TOKEN_STRING_VARIABLE reproduces the original text
            // exactly, apart from letter case. A count written as "05" is rebuilt as "5", so such
            // a token is not found.
            string strTokenToReplace = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_STRING_VARIABLE, strTokenType, strToken, intCount);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_STRING_OPERATIONS_DETECTED, strTokenType, strToken, intCount));
            }

            // ToLower uses the current culture, so the type constants must be lower case to match.
            switch (strTokenType.ToLower())
            {
                case DynamicTokensConstants.STRING_LEFT_TYPE:
                    strToken = MiscUtils.Left(strToken, intCount);
                    // .NET Framework string.Replace has no StringComparison overload, so this
                    // resolves to the extension in Dravenor.Utilities.Extensions. Every identical
                    // token in the text is replaced in one pass.
                    _stringValue = _stringValue.Replace(strTokenToReplace, strToken, StringComparison.InvariantCultureIgnoreCase);
                    break;
                case DynamicTokensConstants.STRING_RIGHT_TYPE:
                    strToken = MiscUtils.Right(strToken, intCount);
                    _stringValue = _stringValue.Replace(strTokenToReplace, strToken, StringComparison.InvariantCultureIgnoreCase);
                    break;
                case DynamicTokensConstants.STRING_MID_TYPE:
                    strToken = MiscUtils.Mid(strToken, intCount);
                    _stringValue = _stringValue.Replace(strTokenToReplace, strToken, StringComparison.InvariantCultureIgnoreCase);
                    break;
                case DynamicTokensConstants.STRING_TRUNC_TYPE:
                    strToken = MiscUtils.Truncate(strToken, intCount);
                    _stringValue = _stringValue.Replace(strTokenToReplace, strToken, StringComparison.InvariantCultureIgnoreCase);
                    break;
                case DynamicTokensConstants.STRING_MODULO_TYPE:
                    // For the modulo case, a token that is not an integer is left in the text
                    // unchanged and nothing is logged.
                    int iValue;
                    if (!int.TryParse(strToken, out iValue))
                    {
                        break;
                    }

                    // With 17 and a count of 5 the result is 2. The sign follows the left operand,
                    // so -7 with 3 gives -1. A count of 0 throws DivideByZeroException.
                    int iResult = int.Parse(strToken) % intCount;
                    // The result is formatted with InvariantCulture so that no culture-specific
                    // digits or signs reach the output.
                    strToken = iResult.ToString(CultureInfo.InvariantCulture);
                    _stringValue = _stringValue.Replace(strTokenToReplace, strToken, StringComparison.InvariantCultureIgnoreCase);
                    break;
                default:
                    ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                    {
                        // This message is shared with the math error text. It logs the token
                        // content, not the unrecognised type.
                        _logger.AddEvent(
                            MiscUtils.GetCodePath(),
                            Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_ERROR_INVALID_MATH_OPERATION_TYPE + strToken);
                    }

                    break;
            }

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_STRING_OPERATIONS_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that will replace the string operations value.
        /// </summary>
        public void ReplaceSimpleStringOperations()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('&').Where(v => v.Length != 0))
            {
                ReplaceSimpleStringOperationsValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_SIMPLESTRING, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplaceSimpleStringOperationsValue(string.Empty);
        }

        public void ReplaceSimpleStringOperationsValue(string item = "")
        {
            // The match runs against the item when it is given and against the cached text
            // otherwise. Only the first match is handled per call.
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.SIMPLE_STRING_OPERATIONS_PATTERN, RegexOptions.IgnoreCase);

            if (!evalMatcher.Success)
            {
                return;
            }

            string strTokenType = evalMatcher.Groups[DynamicTokensConstants.STRING_OPERATIONS_TYPE_SECTION].Value;
            string strToken = evalMatcher.Groups[DynamicTokensConstants.STRING_PARENTHESES].Value;
            // The token is rebuilt from its type and content. It must reproduce the matched text
            // exactly, apart from letter case, for the Replace below to find it.
            string strTokenToReplace = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_SIMPLESTRING_VARIABLE, strTokenType, strToken);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_SIMPLE_STRING_OPERATIONS_DETECTED, strTokenType, strToken));
            }

            // Type constants must be lower case. ToLower runs in the current culture.
            switch (strTokenType.ToLower())
            {
                case DynamicTokensConstants.STRING_TRIM_TYPE:
                    // String.Trim removes leading and trailing whitespace only. Inner spaces stay.
                    strToken = strToken.Trim();
                    _stringValue = _stringValue.Replace(strTokenToReplace, strToken, StringComparison.InvariantCultureIgnoreCase);
                    break;
                case DynamicTokensConstants.STRING_NOSPACES_TYPE:
                    strToken = MiscUtils.RemoveWhiteSpaces(strToken);
                    _stringValue = _stringValue.Replace(strTokenToReplace, strToken, StringComparison.InvariantCultureIgnoreCase);
                    break;
                case DynamicTokensConstants.STRING_ENV_TYPE:
                    // Expansion runs on a separate controller instance, so the cached text of this
                    // instance is not touched during the call.
                    DynamicTokensController dynamicTokensController = new DynamicTokensController(_logger, _agentSettings);
                    strToken = dynamicTokensController.ExpandEnvironmentVariables(strToken); 
                    _stringValue = _stringValue.Replace(strTokenToReplace, strToken, StringComparison.InvariantCultureIgnoreCase);
                    break;
                default:
                    ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                    {
                        _logger.AddEvent(
                            MiscUtils.GetCodePath(),
                            Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_ERROR_INVALID_MATH_OPERATION_TYPE + strToken);
                    }

                    break;
            }

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_STRING_OPERATIONS_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that will replace the split operations values.
        /// </summary>
        public void ReplaceSplitOperations()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('$').Where(v => v.Length != 0))
            {
                ReplaceSplitOperationsValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_SPLIT, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplaceSplitOperationsValue(string.Empty);
        }

        public void ReplaceSplitOperationsValue(string item = "")
        {
            // Singleline lets '.' in the pattern match line breaks, so content and separators may
            // contain newlines.
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.SPLIT_OPERATIONS_PATTERN, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            
            if (!evalMatcher.Success)
            {
                return;
            }

            // The selector is zero-based. int.Parse throws on a non-numeric or overflowing value.
            int intSelector = int.Parse(evalMatcher.Groups[DynamicTokensConstants.SPLIT_OPERATIONS_SELECTOR_SECTION].Value);
            string strToken = evalMatcher.Groups[DynamicTokensConstants.STRING_PARENTHESES].Value;
            // This group name is a literal here, unlike the constants used for the other groups.
            // It must stay equal to the name used in SPLIT_OPERATIONS_PATTERN.
            string strSeparator = evalMatcher.Groups["Separator"].Value;
            // The name "Split" is put back in as a literal. Replace ignores case, so a token
            // written in a different case is still found.
            string strTokenToReplace = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_SPLIT_VARIABLE, "Split", strToken, strSeparator, intSelector);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_SPLIT_OPERATIONS_DETECTED, "Split", strToken, strSeparator, intSelector));
            }

            // Regex.Unescape lets the separator be written with escapes such as \t. The unescaped
            // separator is then used as a regex pattern, so '.', '|' and similar characters act as
            // pattern syntax. Example: "a-b-c" with "-" and selector 1 gives "b". A selector at or
            // past the number of parts throws IndexOutOfRangeException.
            string strTokenSplitted = Regex.Split(strToken, Regex.Unescape(strSeparator))[intSelector];
            _stringValue = _stringValue.Replace(strTokenToReplace, strTokenSplitted, StringComparison.InvariantCultureIgnoreCase);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_SPLIT_OPERATIONS_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that will replace the substring operations values.
        /// </summary>
        public void ReplaceSubStringOperations()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('!').Where(v => v.Length != 0))
            {
                ReplaceSubStringOperationsValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_SUBSTRING, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplaceSubStringOperationsValue(string.Empty);
        }

        public void ReplaceSubStringOperationsValue(string item = "")
        {
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.SUBSTRING_OPERATIONS_PATTERN, RegexOptions.IgnoreCase);

            if (!evalMatcher.Success)
            {
                return;
            }

            string strTokenType = evalMatcher.Groups[DynamicTokensConstants.STRING_OPERATIONS_TYPE_SECTION].Value;
            // The first number is read from the group that split operations use for their
            // selector. The second is read from the count group. Both go through int.Parse and
            // throw on non-numeric or overflowing input.
            int intStart = int.Parse(evalMatcher.Groups[DynamicTokensConstants.SPLIT_OPERATIONS_SELECTOR_SECTION].Value);
            int intLength = int.Parse(evalMatcher.Groups[DynamicTokensConstants.STRING_OPERATIONS_COUNT_SECTION].Value);
            string strToken = evalMatcher.Groups[DynamicTokensConstants.STRING_PARENTHESES].Value;
            // Both numbers are put back in the order they were captured. TOKEN_SUBSTRING_VARIABLE
            // has to follow that order for the Replace to find the token.
            string strTokenToReplace = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_SUBSTRING_VARIABLE, strTokenType, strToken, intStart, intLength);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_SUBSTRING_OPERATIONS_DETECTED, strTokenType, strToken, intStart, intLength));
            }

            string strTokenSubstring;

            switch (strTokenType.ToLower())
            {
                case DynamicTokensConstants.STRING_SUBSTR_TYPE:
                    // String.Substring takes a zero-based start and a length. "ABCDEF" with 1 and
                    // 3 gives "BCD". A start plus length past the end throws
                    // ArgumentOutOfRangeException.
                    strTokenSubstring = strToken.Substring(intStart, intLength);
                    _stringValue = _stringValue.Replace(strTokenToReplace, strTokenSubstring, StringComparison.InvariantCultureIgnoreCase);
                    break;
                case DynamicTokensConstants.STRING_MID_TYPE:
                    strTokenSubstring = MiscUtils.Mid(strToken, intStart, intLength);
                    _stringValue = _stringValue.Replace(strTokenToReplace, strTokenSubstring, StringComparison.InvariantCultureIgnoreCase);
                    break;
                default:
                    ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                    {
                        _logger.AddEvent(
                            MiscUtils.GetCodePath(),
                            Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_ERROR_INVALID_SUBSTRING_OPERATION_TYPE + strToken);
                    }

                    break;
            }

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_SUBSTRING_OPERATIONS_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that will replace a dynamic token by corresponding Active Directory attribute value of current User.
        /// </summary>
        public void ReplaceUserAttributes()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('[').Where(v => v.Length != 0))
            {
                ReplaceUserAttributesValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplaceUserAttributesValue(string.Empty);
        }

        public void ReplaceUserAttributesValue(string item = "")
        {
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.ADATTRIBUTES_USER_PATTERN, RegexOptions.IgnoreCase);

            if (!evalMatcher.Success)
            {
                return;
            }

            string strToken = evalMatcher.Groups[DynamicTokensConstants.STRING_PARENTHESES].Value;
            // The rebuilt token must equal the original text, apart from letter case, for the
            // Replace below to hit.
            string strTokenToEvaluate = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_VARIABLE, strToken);
            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMICS_USER_ATTRIBUTE_TOKEN, strToken));
            }

            // The lookup uses Environment.UserName and UserDomainName, which describe the account
            // the agent process runs under.
            string strTokenValue = DirectoryServicesHelper.GetActiveDirectoryUserAttribute(Environment.UserName, Environment.UserDomainName, strToken);
            _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMICS_USER_ATTRIBUTE_TOKENS_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that will replace a dynamic token by corresponding Active Directory attribute value of a given Printer.
        /// </summary>
        public void ReplacePrinterAttributes()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('[').Where(v => v.Length != 0))
            {
                ReplacePrinterAttributesValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplacePrinterAttributesValue(string.Empty);
        }

        public void ReplacePrinterAttributesValue(string item = "")
        {
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.ADATTRIBUTES_PRINTER_PATTERN, RegexOptions.IgnoreCase);
            if (!evalMatcher.Success)
            {
                return;
            }

            // Environment variables in the first group are expanded before the directory lookup.
            string strPrinterName = ExpandEnvironmentVariables(evalMatcher.Groups["Parentheses1"].Value);
            string strPrinterAttribute = evalMatcher.Groups[DynamicTokensConstants.STRING_PARENTHESES].Value;
            string strTokenToEvaluate = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_PRINTER_VARIABLE, evalMatcher.Groups["Parentheses1"].Value, strPrinterAttribute);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_PRINTER_ATTRIBUTE_TOKEN, strPrinterAttribute));
            }

            // Only the printer name comes from the token. The domain is always the current user's
            // domain.
            string strTokenValue = DirectoryServicesHelper.GetActiveDirectoryPrinterAttribute(strPrinterName, Environment.UserDomainName, strPrinterAttribute);
            _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_PRINTER_ATTRIBUTE_TOKENS_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that replaces the user's parent OU in the string provided.
        /// </summary>
        public void ReplaceUserParentOu()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('[').Where(v => v.Length != 0))
            {
                ReplaceUserParentOuValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplaceUserParentOuValue(string.Empty);
        }

        public void ReplaceUserParentOuValue(string item = "")
        {
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.USER_PARENT_OU_PATTERN, RegexOptions.IgnoreCase);
            if (!evalMatcher.Success)
            {
                return;
            }

            // The index is read from the group that split operations use for their selector.
            string strParentheses = evalMatcher.Groups[DynamicTokensConstants.SPLIT_OPERATIONS_SELECTOR_SECTION].Value;
            string strTokenToEvaluate = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_USER_PARENT_OU_VARIABLE, strParentheses);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_USER_DN_TOKEN, strParentheses));
            }

            string[] parentOUs = DirectoryServicesHelper.GetCurrentUserOrganisationalUnitsList().ToArray();

            // The index is zero-based into the list from GetCurrentUserOrganisationalUnitsList. A
            // non-numeric value throws FormatException, and an index past the end throws
            // IndexOutOfRangeException.
            string strTokenValue = parentOUs[int.Parse(strParentheses)];
            _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_USER_DN_TOKEN_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that replaces the registry entries.
        /// </summary>
        public void ReplaceRegistryEntry()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('[').Where(v => v.Length != 0))
            {
                ReplaceRegistryEntryValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplaceRegistryEntryValue(_stringValue);
        }

        public void ReplaceRegistryEntryValue(string item = "")
        {
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.REGISTRYENTRY_PATTERN, RegexOptions.IgnoreCase);
            if (!evalMatcher.Success)
            {
                return;
            }

            string strParentheses = evalMatcher.Groups[DynamicTokensConstants.STRING_PARENTHESES].Value;
            string strTokenToEvaluate = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_REGISTRYENTRY_VARIABLE, strParentheses);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_REGISTRY_ENTRY_TOKEN, strParentheses));
            }

            // A new helper is created for each token.
            var helper = new VuemAgentHelper(_logger, _agentSettings);
            string strTokenValue = helper.GetRegistryValueFromStringPath(strParentheses);
            _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_REGISTRYENTRY_TOKENS_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that replaces the value of a given Xml File tag.
        /// </summary>
        public void ReplaceXmlEntry()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('[').Where(v => v.Length != 0))
            {
                ReplaceXmlEntryValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplaceXmlEntryValue(_stringValue);
        }

        public void ReplaceXmlEntryValue(string item = "")
        {
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.XMLENTRY_PATTERN, RegexOptions.IgnoreCase);
            if (!evalMatcher.Success)
            {
                return;
            }

            // Environment variables in the file path are expanded before the file is checked or
            // loaded.
            string strXmlFilePath = ExpandEnvironmentVariables(evalMatcher.Groups["Parentheses1"].Value);
            string strValueName = evalMatcher.Groups[DynamicTokensConstants.STRING_PARENTHESES].Value;
            string strTokenToEvaluate = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_XMLENTRY_VARIABLE, evalMatcher.Groups["Parentheses1"].Value, strValueName);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_XML_ENTRY_TOKEN, strValueName, strXmlFilePath));
            }

            var helper = new VuemAgentHelper(_logger, _agentSettings);
            // A missing file returns early, which leaves the token in the text.
            if (!helper.TestXmlFileExistence(strXmlFilePath))
            {
                return;
            }

            XmlDocument xmlDocument = helper.LoadXmlFile(strXmlFilePath);
            var xmlValuePairsCollection = helper.GetValuePairsByName(xmlDocument, strValueName);

            // If no value pairs are found, the token stays in place. The warning is written only
            // in debug mode.
            if ((xmlValuePairsCollection == null) || (xmlValuePairsCollection.Count == 0))
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddWarning(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_WARNING_DYNAMIC_XML_ENTRY_EMPTY);
                }

                return;
            }

            // When several values match, only the first pair's InnerText is used.
            string strTokenValue = xmlValuePairsCollection.FirstOrDefault().Value.InnerText;
            _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_XMLENTRY_TOKENS_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that replaces the ini file entries.
        /// </summary>
        public void ReplaceIniEntry()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('[').Where(v => v.Length != 0))
            {
                ReplaceIniEntryValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplaceIniEntryValue(_stringValue);
        }

        public void ReplaceIniEntryValue(string item = "")
        {
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.INIENTRY_PATTERN, RegexOptions.IgnoreCase);
            if (!evalMatcher.Success)
            {
                return;
            }

            // Environment variables are expanded in the file path and in the second group. The
            // key, the third group, is used as written.
            string strIniFilePath = ExpandEnvironmentVariables(evalMatcher.Groups["Parentheses1"].Value);
            string strIniSection = ExpandEnvironmentVariables(evalMatcher.Groups["Parentheses2"].Value);
            string strIniKey = evalMatcher.Groups[DynamicTokensConstants.STRING_PARENTHESES].Value;
            string strTokenToEvaluate = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_INIENTRY_VARIABLE, evalMatcher.Groups["Parentheses1"].Value, evalMatcher.Groups["Parentheses2"].Value, strIniKey);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_INI_ENTRY_TOKEN, strIniKey, strIniFilePath, strIniSection));
            }

            var helper = new VuemAgentHelper(_logger, _agentSettings);
            // A missing INI file returns early, which leaves the token in the text.
            if (!helper.TestIniFileExistence(strIniFilePath))
            {
                return;
            }

            string strTokenValue = helper.GetValueFromIniFile(strIniFilePath, strIniSection, strIniKey);
            _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);

            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_INIENTRY_TOKENS_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that will replace a dynamic token by said associated system type.
        /// </summary>
        public void ReplaceHashTags()
        {
            // Split in case of multiple tokens
            foreach (var item in _stringValue.Split('#', '#').Where(v => v.Length != 0))
            {
                ReplaceHashTagsValue(string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_HASH, item));
            }

            // Cleanup the tag in case not processed because of flags
            ReplaceHashTagsValue(_stringValue);
        }

        public void ReplaceHashTagsValue(string item = "")
        {
            Match evalMatcher = Regex.Match(string.IsNullOrEmpty(item) ? _stringValue : item, DynamicTokensConstants.HASH_TOKEN_PATTERN, RegexOptions.IgnoreCase);
            if (!evalMatcher.Success)
            {
                return;
            }

            // This starts empty so that cases which find nothing, such as USERINIT without both
            // names, replace the token with an empty string.
            string strTokenValue = string.Empty;
            string strToken = evalMatcher.Groups[DynamicTokensConstants.STRING_PARENTHESES].Value;

            string strTokenToEvaluate = string.Format(CultureInfo.CurrentCulture, DynamicTokensConstants.TOKEN_HASH, strToken);
            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    string.Format(CultureInfo.CurrentCulture, Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_HASH_TOKEN, strToken));
            }

            // Case labels must be lower-case constants. ToLower uses the current culture.
            switch (strToken.ToLower())
            {
                // LOCALAPPDATA
                case DynamicTokensConstants.HASH_TOKEN_LOCALAPPDATA:
                    // The environment variable name in the constant is expanded on a separate
                    // instance. The cached text of this instance is not touched.
                    DynamicTokensController dynamicTokensController = new DynamicTokensController(_logger, _agentSettings);
                    strTokenValue = dynamicTokensController.ExpandEnvironmentVariables(DynamicTokensConstants.HASH_TOKEN_ENVVAR_LOCALAPPDATA);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // TEMP
                case DynamicTokensConstants.HASH_TOKEN_TEMP:
                    DynamicTokensController dynamicTokensController2 = new DynamicTokensController(_logger, _agentSettings);
                    strTokenValue = dynamicTokensController2.ExpandEnvironmentVariables(DynamicTokensConstants.HASH_TOKEN_ENVVAR_TEMP);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // EUDS
                case DynamicTokensConstants.HASH_TOKEN_EUDS:
                    strTokenValue = DirectoryServicesHelper.GetActiveDirectoryFullUserName(
                        Environment.UserName,
                        Environment.UserDomainName);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // USERINIT
                case DynamicTokensConstants.HASH_TOKEN_USERINITIALS:
                    string strUserInitials = DirectoryServicesHelper.GetActiveDirectoryUserFirstName(
                        Environment.UserName, Environment.UserDomainName);
                    string strUserLastName = DirectoryServicesHelper.GetActiveDirectoryUserLastName(
                        Environment.UserName, Environment.UserDomainName);
                    // Both the first and the last name must be non-empty. With first name "Ada"
                    // and last name "Lee" the value is "AL". If either is empty, the token becomes
                    // an empty string.
                    if ((strUserInitials.Length > 0) && (strUserLastName.Length > 0))
                    {
                        strTokenValue = MiscUtils.Left(strUserInitials, 1) + MiscUtils.Left(strUserLastName, 1);
                    }

                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // APPDATAROAMING
                case DynamicTokensConstants.HASH_TOKEN_APPDATAROAMING:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.RoamingAppData);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // APPDATALOCAL
                case DynamicTokensConstants.HASH_TOKEN_APPDATALOCAL:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.LocalAppData);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // MYDOCUMENTS
                case DynamicTokensConstants.HASH_TOKEN_MYDOCUMENTS:
                // Both token names resolve to the same Documents folder.
                case DynamicTokensConstants.HASH_TOKEN_DOCUMENTS:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Documents);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // DESKTOP
                case DynamicTokensConstants.HASH_TOKEN_DESKTOP:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Desktop);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // FAVORITES
                case DynamicTokensConstants.HASH_TOKEN_FAVORITES:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Favorites);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // MYMUSIC
                case DynamicTokensConstants.HASH_TOKEN_MYMUSIC:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Music);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // MYPICTURES
                case DynamicTokensConstants.HASH_TOKEN_MYPICTURES:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Pictures);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // MYVIDEOS
                case DynamicTokensConstants.HASH_TOKEN_MYVIDEOS:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Videos);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // DOWNLOADS
                case DynamicTokensConstants.HASH_TOKEN_DOWNLOADS:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Downloads);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // QUICKLAUNCH
                case DynamicTokensConstants.HASH_TOKEN_QUICKLAUNCH:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Links);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // CONTACTS
                case DynamicTokensConstants.HASH_TOKEN_CONTACTS:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Contacts);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // SAVEDSEARCHES
                case DynamicTokensConstants.HASH_TOKEN_SAVEDSEARCHES:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.SavedSearches);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // TEMPLATES
                case DynamicTokensConstants.HASH_TOKEN_TEMPLATES:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Templates);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // STARTMENU
                case DynamicTokensConstants.HASH_TOKEN_STARTMENU:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.StartMenu);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // PROGRAMS
                case DynamicTokensConstants.HASH_TOKEN_PROGRAMS:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Programs);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // COMMONPROGRAMS  
                case DynamicTokensConstants.HASH_TOKEN_COMMONPROGRAMS:
                    strTokenValue = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.CommonPrograms);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // COMPUTERNAME
                case DynamicTokensConstants.HASH_TOKEN_COMPUTERNAME:
                    strTokenValue = Environment.MachineName;
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // CLIENTNAME
                case DynamicTokensConstants.HASH_TOKEN_CLIENTNAME:
                    strTokenValue = _remoteClientHelper.GetClientName();
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // CLIENTADDRESS
                case DynamicTokensConstants.HASH_TOKEN_CLIENTADDRESS:
                    strTokenValue = _remoteClientHelper.GetClientIpAddress();
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // IPADDRESS
                case DynamicTokensConstants.HASH_TOKEN_IPADDRESS:
                    // The value is the first IPv4 address that DNS returns for this machine's
                    // name. IPv6 addresses are skipped.
                    IPAddress address = Dns.GetHostAddresses(Environment.MachineName).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                    if (address == null)
                    {
                        // With no IPv4 address, the token is left in the text.
                        break;
                    }

                    strTokenValue = address.ToString();
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // CURRENTSITE
                case DynamicTokensConstants.HASH_TOKEN_CURRENTSITE:
                    string strCurrentSite = null;
                    if (!DirectoryServicesHelper.GetCurrentADSiteName(ref strCurrentSite))
                    {
                        // If the site name cannot be read, the token is left in the text.
                        break;
                    }

                    strTokenValue = strCurrentSite;
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // MACHINEOU
                case DynamicTokensConstants.HASH_TOKEN_MACHINEOU:
                    // This token is always replaced with an empty string.
                    strTokenValue = string.Empty;
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // USEROU
                case DynamicTokensConstants.HASH_TOKEN_USEROU:
                    string strUserDnValue = null;
                    if (!DirectoryServicesHelper.GetCurrentUserDN(ref strUserDnValue))
                    {
                        // This failure is logged whether or not debug mode is on, and the token is
                        // left in the text.
                        _logger.AddException(MiscUtils.GetCodePath(), Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_DYNAMIC_GET_USER_DN_ERROR);
                        break;
                    }

                    strTokenValue = strUserDnValue;
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);

                    break;

                // DIRECTORY PATH
                case DynamicTokensConstants.HASH_TOKEN_DIRECTORYPATH:
                    // The value comes from the agent's runtime settings, not from the file system.
                    strTokenValue = _agentSettings.RuntimeValues.ComponentsPath;
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // WINSTATIONNAME
                case DynamicTokensConstants.HASH_TOKEN_WINSTATIONNAME:
                    // This token gets the numeric session id, formatted with InvariantCulture.
                    strTokenValue = RdsHelper.GetCurrentRdsSessionId().ToString(CultureInfo.InvariantCulture);
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // SESSIONNAME
                case DynamicTokensConstants.HASH_TOKEN_SESSIONNAME:
                    // This token gets the window station name.
                    strTokenValue = RdsHelper.GetCurrentWinStaName();
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                // CLIENTOS
                case DynamicTokensConstants.HASH_TOKEN_CLIENTOS:
                    strTokenValue = _remoteClientHelper.GetClientRemoteOs();
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                case DynamicTokensConstants.HASH_TOKEN_OSINFO:
                    strTokenValue = SystemHelper.getOSInfo();
                    _stringValue = _stringValue.Replace(strTokenToEvaluate, strTokenValue, StringComparison.InvariantCultureIgnoreCase);
                    break;

                default:
                    ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                    {
                        _logger.AddEvent(
                            MiscUtils.GetCodePath(),
                            Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_HASH_TOKEN_NOT_FOUND + strToken);
                    }

                    break;
            }
            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_HASH_TOKENS_RESULT + _stringValue);
            }
        }

        /// <summary>
        /// Method that replaces all the dynamic tokens in the string provided.
        /// </summary>
        /// <param name="strValue">The string provided.</param>
        /// <returns>The string after replacing the dynamic tokens.</returns>
        public string ReplaceDynamicTokens(string strValue)
        {
            // Cache the string value for all replace operation functions to work
            _stringValue = strValue;

            // The stages run in a fixed order: hash tokens, user attributes, printer attributes,
            // parent OU, registry, XML, INI, simple string operations, split, string operations
            // and substring. Each stage sees the text as the earlier stages left it. A string,
            // split or substring operation written around a hash or lookup token therefore works
            // on the resolved value, not on the raw token. Moving the operation stages ahead of
            // the lookups would change results.
            if (Regex.Match(_stringValue, DynamicTokensConstants.HASH_TOKEN_PATTERN, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_HASH_TOKEN_REPLACE + _stringValue);
                }

                ReplaceHashTags();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_HASH_TOKEN_NOT_FOUND_OR_DISABLED + _stringValue);
                }
            }

            if (Regex.Match(_stringValue, DynamicTokensConstants.ADATTRIBUTES_USER_PATTERN, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_ATTRIBUTE_TOKEN_USER_REPLACE + _stringValue);
                }

                ReplaceUserAttributes();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_ATTRIBUTE_TOKEN_USER_INF_TOKEN + _stringValue);
                }
            }

            // The test here uses ADATTRIBUTES_PRINTER_TOKEN_PATTERN. ReplacePrinterAttributesValue
            // matches with ADATTRIBUTES_PRINTER_PATTERN. Both constants decide whether printer
            // tokens get processed, so a change to one has to be checked against the other.
            if (Regex.Match(_stringValue, DynamicTokensConstants.ADATTRIBUTES_PRINTER_TOKEN_PATTERN, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_ATTRIBUTE_TOKEN_PRINTER_REPLACE + _stringValue);
                }

                ReplacePrinterAttributes();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_ATTRIBUTE_TOKEN_PRINTER_INF_TOKEN + _stringValue);
                }
            }

            if (Regex.Match(_stringValue, DynamicTokensConstants.USER_PARENT_OU_PATTERN, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_USER_DN_TOKEN_REPLACE + _stringValue);
                }

                ReplaceUserParentOu();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_USER_DN_TOKEN_INF_TOKEN + _stringValue);
                }
            }

            if (Regex.Match(_stringValue, DynamicTokensConstants.REGISTRYENTRY_PATTERN, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_REGISTRFYENTRY_TOKEN_REPLACE + _stringValue);
                }

                ReplaceRegistryEntry();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_REGISTRFYENTRY_TOKEN_INF_TOKEN + _stringValue);
                }
            }

            if (Regex.Match(_stringValue, DynamicTokensConstants.XMLENTRY_PATTERN, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_XMLENTRY_TOKEN_REPLACE + _stringValue);
                }

                ReplaceXmlEntry();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_XMLENTRY_TOKEN_INF_TOKEN + _stringValue);
                }
            }

            if (Regex.Match(_stringValue, DynamicTokensConstants.INIENTRY_PATTERN, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_INIENTRY_TOKEN_REPLACE + _stringValue);
                }

                ReplaceIniEntry();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_INIENTRY_TOKEN_INF_TOKEN + _stringValue);
                }
            }

            if (Regex.Match(_stringValue, DynamicTokensConstants.SIMPLE_STRING_OPERATIONS_PATTERN, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_SIMPLEFORMULA_TOKEN_REPLACE + _stringValue);
                }

                ReplaceSimpleStringOperations();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_SIMPLEFORMULA_TOKEN_INF_TOKEN + _stringValue);
                }
            }

            // Singleline is passed here as it is in ReplaceSplitOperationsValue. That way this
            // test and the later extraction agree on text that spans line breaks.
            if (Regex.Match(_stringValue, DynamicTokensConstants.SPLIT_OPERATIONS_PATTERN, RegexOptions.IgnoreCase | RegexOptions.Singleline).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_SPLIT_TOKEN_REPLACE + _stringValue);
                }

                ReplaceSplitOperations();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_SPLIT_TOKEN_INF_TOKEN + _stringValue);
                }
            }

            if (Regex.Match(_stringValue, DynamicTokensConstants.STRING_OPERATIONS_PATTERN, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_FORMULA_TOKEN_REPLACE + _stringValue);
                }

                ReplaceStringOperations();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_FORMULA_TOKEN_INF_TOKEN + _stringValue);
                }
            }

            if (Regex.Match(_stringValue, DynamicTokensConstants.SUBSTRING_OPERATIONS_PATTERN, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_SUBSTRING_TOKEN_REPLACE + _stringValue);
                }

                ReplaceSubStringOperations();
            }
            else
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        Dravenor.Vuem.Agent.Libraries.Strings.AgentMessages.MSG_PROCESS_DYNAMIC_SUBSTRING_TOKEN_INF_TOKEN + _stringValue);
                }
            }

            // Tokens whose lookup fails or whose type is not recognised stay in the returned text
            // unchanged. The exceptions are the cases that substitute an empty value, such as the
            // machine OU and missing user initials.
            return _stringValue;
        }

        /// <summary>
        /// Method that replaces all the environment variables in the string provided.
        /// </summary>
        /// <param name="strValue">The string provided.</param>
        /// <returns>The expanded string after replace the environment variables.</returns>
        public string ExpandEnvironmentVariables(string strValue)
        {
            // A new reader is created on every call, and no state is kept between expansions.
            return new Dravenor.Utilities.Utils.EnvironmentReader(strValue).GetExpandedEnvironmentVariables();
        }

        public string GetEnvironmentVariable(string strValue, EnvironmentVariableTarget target)
        {
            // Only the named variable is read, from the given target scope.
            return new Dravenor.Utilities.Utils.EnvironmentReader(strValue, target).GetVariableValue();
        }
        
        public string ReplaceUserComment(string strValue, string userComment)
        {
            // The same constant is used here as a regex pattern and on the next line as literal
            // text. It therefore must not contain characters that mean something different in a
            // pattern.
            if (Regex.Match(strValue, DynamicTokensConstants.TOKEN_USER_COMMENT_VARIABLE, RegexOptions.IgnoreCase).Success)
            {
                ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        "Replacing User Comment tokens in: " + strValue);
                }

                // Every occurrence is replaced, ignoring letter case.
                return strValue.Replace(DynamicTokensConstants.TOKEN_USER_COMMENT_VARIABLE, userComment, StringComparison.InvariantCultureIgnoreCase);
            }
            ////If agent debug mode is enabled in settings, detailed logs will be logged in agent event viewer logs.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    "No dynamic tokens for User Comment replacement found in: " + strValue);
            }

            return strValue;
        }

        public bool IsUserCommentTagPresent(string strValue)
        {
            // IsNullOrWhiteSpace already covers null and empty, so any blank input returns false.
            if (string.IsNullOrEmpty(strValue) || string.IsNullOrWhiteSpace(strValue))
            {
                return false; 
            }

            return Regex.Match(strValue, DynamicTokensConstants.TOKEN_USER_COMMENT_VARIABLE, RegexOptions.IgnoreCase).Success;
        }

        #endregion
    }
}
