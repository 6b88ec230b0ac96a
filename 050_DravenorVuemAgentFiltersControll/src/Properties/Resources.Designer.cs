namespace Dravenor.Vuem.Agent.Filters.Controllers {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   The condition checks and their log messages read it unqualified, so it stands in the
    ///   controllers' namespace.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dravenor.Vuem.Agent.Filters.Controllers.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Value_.
        /// </summary>
        internal static string _Value_ {
            get {
                return ResourceManager.GetString("_Value_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active Directory site name:.
        /// </summary>
        internal static string ad_siteName {
            get {
                return ResourceManager.GetString("ad_siteName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to retrieve the Active Directory site name.
        /// </summary>
        internal static string ad_siteName_failure {
            get {
                return ResourceManager.GetString("ad_siteName_failure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active Directory attribute {0} has value: {1}.
        /// </summary>
        internal static string adAttribute_nameValue {
            get {
                return ResourceManager.GetString("adAttribute_nameValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Available.
        /// </summary>
        internal static string available {
            get {
                return ResourceManager.GetString("available", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot retrieve the client address under the system account, skipping the condition.
        /// </summary>
        internal static string cannot_retreive_clientAddress_forSystemAccount {
            get {
                return ResourceManager.GetString("cannot_retreive_clientAddress_forSystemAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot retrieve the client name under the system account, skipping the condition.
        /// </summary>
        internal static string cannot_retrieve_clientName {
            get {
                return ResourceManager.GetString("cannot_retrieve_clientName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot retrieve the published resource name under the system account, skipping the condition.
        /// </summary>
        internal static string cannot_retrieve_publishedResourceName {
            get {
                return ResourceManager.GetString("cannot_retrieve_publishedResourceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to retrieve the user platform.
        /// </summary>
        internal static string cannot_retrieve_userPlatform {
            get {
                return ResourceManager.GetString("cannot_retrieve_userPlatform", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot retrieve the user country under the system account, skipping the condition.
        /// </summary>
        internal static string canNot_retrieveUserCountryCode_inSystem {
            get {
                return ResourceManager.GetString("canNot_retrieveUserCountryCode_inSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot check the HKCU hive under the system account, skipping the condition.
        /// </summary>
        internal static string cannotCheck_hkcu_system {
            get {
                return ResourceManager.GetString("cannotCheck_hkcu_system", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot test group membership under the system account, skipping the condition.
        /// </summary>
        internal static string canNotTest_ifSystemAccount {
            get {
                return ResourceManager.GetString("canNotTest_ifSystemAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot test the user's Active Directory attribute under the system account, skipping the condition.
        /// </summary>
        internal static string cannotTestUserAdAttribute_ifInSystemAccount {
            get {
                return ResourceManager.GetString("cannotTestUserAdAttribute_ifInSystemAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot test the user's Active Directory path under the system account, skipping the condition.
        /// </summary>
        internal static string cannotTestUserAdPath_ifInSystemAccount {
            get {
                return ResourceManager.GetString("cannotTestUserAdPath_ifInSystemAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Checking string value:.
        /// </summary>
        internal static string checkingStringValue {
            get {
                return ResourceManager.GetString("checkingStringValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client name:.
        /// </summary>
        internal static string client_name {
            get {
                return ResourceManager.GetString("client_name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client address:.
        /// </summary>
        internal static string clientAddress {
            get {
                return ResourceManager.GetString("clientAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The client address is not a valid IP address.
        /// </summary>
        internal static string clientAddress_invalid {
            get {
                return ResourceManager.GetString("clientAddress_invalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client OS:.
        /// </summary>
        internal static string clientOs {
            get {
                return ResourceManager.GetString("clientOs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot retrieve the client OS under the system account, skipping the condition.
        /// </summary>
        internal static string clientOs_cannot_retrieveForSystemAccount {
            get {
                return ResourceManager.GetString("clientOs_cannot_retrieveForSystemAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client OS name:.
        /// </summary>
        internal static string clientOsName {
            get {
                return ResourceManager.GetString("clientOsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client OS name matches the condition:.
        /// </summary>
        internal static string clientOsName_greaterThanWin8 {
            get {
                return ResourceManager.GetString("clientOsName_greaterThanWin8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client OS name does not match the condition:.
        /// </summary>
        internal static string clientOsName_notGreaterThanWin8 {
            get {
                return ResourceManager.GetString("clientOsName_notGreaterThanWin8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Computer name:.
        /// </summary>
        internal static string computer_name {
            get {
                return ResourceManager.GetString("computer_name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection state:.
        /// </summary>
        internal static string connectionState {
            get {
                return ResourceManager.GetString("connectionState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot test the session resource type under the system account, skipping the condition.
        /// </summary>
        internal static string const_cantTest_UserSbcCcpType_inSystem {
            get {
                return ResourceManager.GetString("const_cantTest_UserSbcCcpType_inSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connected.
        /// </summary>
        internal static string const_connectivityState_connected {
            get {
                return ResourceManager.GetString("const_connectivityState_connected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disconnected.
        /// </summary>
        internal static string const_connectivityState_disconnected {
            get {
                return ResourceManager.GetString("const_connectivityState_disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Private.
        /// </summary>
        internal static string const_pvsState_private {
            get {
                return ResourceManager.GetString("const_pvsState_private", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shared.
        /// </summary>
        internal static string const_pvsState_shared {
            get {
                return ResourceManager.GetString("const_pvsState_shared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device Session.
        /// </summary>
        internal static string const_subTab_devicesession {
            get {
                return ResourceManager.GetString("const_subTab_devicesession", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Session.
        /// </summary>
        internal static string const_subTab_userSession {
            get {
                return ResourceManager.GetString("const_subTab_userSession", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Directory {0} exists.
        /// </summary>
        internal static string directoryPath_exists {
            get {
                return ResourceManager.GetString("directoryPath_exists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dynamic value:.
        /// </summary>
        internal static string dynamicValue {
            get {
                return ResourceManager.GetString("dynamicValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enabled.
        /// </summary>
        internal static string enabled {
            get {
                return ResourceManager.GetString("enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End date/time from filter rule: {0} is invalid.
        /// </summary>
        internal static string endDateTimeFromFilterRule_isNot_proper {
            get {
                return ResourceManager.GetString("endDateTimeFromFilterRule_isNot_proper", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Environment variable:.
        /// </summary>
        internal static string environmentVariable {
            get {
                return ResourceManager.GetString("environmentVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Environment variable not found for the user, reading the machine value:.
        /// </summary>
        internal static string environmentVariable_fetchForMachineTarget {
            get {
                return ResourceManager.GetString("environmentVariable_fetchForMachineTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reading environment variable:.
        /// </summary>
        internal static string environmentVariable_isPresent {
            get {
                return ResourceManager.GetString("environmentVariable_isPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File or folder {0} was not found.
        /// </summary>
        internal static string fileOrFolderPath_notFound {
            get {
                return ResourceManager.GetString("fileOrFolderPath_notFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File {0} exists.
        /// </summary>
        internal static string filePath_exists {
            get {
                return ResourceManager.GetString("filePath_exists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP address {0} is not within range {1} - {2}.
        /// </summary>
        internal static string ipAddregss_notWithinRange {
            get {
                return ResourceManager.GetString("ipAddregss_notWithinRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP address {0} is within range {1} - {2}.
        /// </summary>
        internal static string ipAddregss_withinRange {
            get {
                return ResourceManager.GetString("ipAddregss_withinRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detected IP address:.
        /// </summary>
        internal static string ipAddress_detected {
            get {
                return ResourceManager.GetString("ipAddress_detected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP address match found:.
        /// </summary>
        internal static string ipAddress_matchFound {
            get {
                return ResourceManager.GetString("ipAddress_matchFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No IP address match found:.
        /// </summary>
        internal static string ipAddress_noMatchFound {
            get {
                return ResourceManager.GetString("ipAddress_noMatchFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Testing IP address range {0} - {1}.
        /// </summary>
        internal static string ipAddressCompliance_test {
            get {
                return ResourceManager.GetString("ipAddressCompliance_test", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to is not a correct day of week.
        /// </summary>
        internal static string is_notCorrect {
            get {
                return ResourceManager.GetString("is_notCorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Network connection is {0}.
        /// </summary>
        internal static string isConnected {
            get {
                return ResourceManager.GetString("isConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Member data {0} found in the list.
        /// </summary>
        internal static string nameValueList_SuccessCheckedMemberData {
            get {
                return ResourceManager.GetString("nameValueList_SuccessCheckedMemberData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Non-null check: the value is present.
        /// </summary>
        internal static string nonNullCheck {
            get {
                return ResourceManager.GetString("nonNullCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Available.
        /// </summary>
        internal static string notAvailable {
            get {
                return ResourceManager.GetString("notAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No wildcard detected, comparing values.
        /// </summary>
        internal static string noWildcardDetected {
            get {
                return ResourceManager.GetString("noWildcardDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Published resource name:.
        /// </summary>
        internal static string publishedResource_name {
            get {
                return ResourceManager.GetString("publishedResource_name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PVS image type:.
        /// </summary>
        internal static string pvsState {
            get {
                return ResourceManager.GetString("pvsState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registry key {0} is not present.
        /// </summary>
        internal static string registry_rootKeyNotPresent {
            get {
                return ResourceManager.GetString("registry_rootKeyNotPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registry key:.
        /// </summary>
        internal static string registry_rootValue {
            get {
                return ResourceManager.GetString("registry_rootValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registry value name:.
        /// </summary>
        internal static string registry_valueName {
            get {
                return ResourceManager.GetString("registry_valueName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registry value {0} is not present.
        /// </summary>
        internal static string registry_valueNameNotPresent {
            get {
                return ResourceManager.GetString("registry_valueNameNotPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retrieved file version:.
        /// </summary>
        internal static string retrievedFileVersion {
            get {
                return ResourceManager.GetString("retrievedFileVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Session initial program:.
        /// </summary>
        internal static string sbcCcp {
            get {
                return ResourceManager.GetString("sbcCcp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The session initial program cannot be retrieved.
        /// </summary>
        internal static string sbcTkInitProgramVar_cantBeRetireved {
            get {
                return ResourceManager.GetString("sbcTkInitProgramVar_cantBeRetireved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start date/time from filter rule: {0} is invalid.
        /// </summary>
        internal static string startDateTimeFromFilterRule_isNot_proper {
            get {
                return ResourceManager.GetString("startDateTimeFromFilterRule_isNot_proper", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The condition value did not load properly.
        /// </summary>
        internal static string testResult_didNot_laodProperly {
            get {
                return ResourceManager.GetString("testResult_didNot_laodProperly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Today's day of week:.
        /// </summary>
        internal static string todaysDayOfWeek {
            get {
                return ResourceManager.GetString("todaysDayOfWeek", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User UI language:.
        /// </summary>
        internal static string uiCountry {
            get {
                return ResourceManager.GetString("uiCountry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot retrieve the user UI language under the system account, skipping the condition.
        /// </summary>
        internal static string uiCountry_cantBeRetrieved_inSystem {
            get {
                return ResourceManager.GetString("uiCountry_cantBeRetrieved_inSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to get the Active Directory information.
        /// </summary>
        internal static string unableToGetAdInformation {
            get {
                return ResourceManager.GetString("unableToGetAdInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User is not member of any of {0}.
        /// </summary>
        internal static string user_notMemberOfSpecifiedNt {
            get {
                return ResourceManager.GetString("user_notMemberOfSpecifiedNt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User country:.
        /// </summary>
        internal static string userCountry {
            get {
                return ResourceManager.GetString("userCountry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User DN:.
        /// </summary>
        internal static string userDN {
            get {
                return ResourceManager.GetString("userDN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User is member of {0} (from {1}).
        /// </summary>
        internal static string userMemberOfSpecifiedNt {
            get {
                return ResourceManager.GetString("userMemberOfSpecifiedNt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User platform:.
        /// </summary>
        internal static string userPlatform {
            get {
                return ResourceManager.GetString("userPlatform", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The condition value contains a wildcard.
        /// </summary>
        internal static string userValue_containsWildCard {
            get {
                return ResourceManager.GetString("userValue_containsWildCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} was not found in {1}.
        /// </summary>
        internal static string userValue_didNot_foundInTestNameValue {
            get {
                return ResourceManager.GetString("userValue_didNot_foundInTestNameValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} does not match {1}.
        /// </summary>
        internal static string userValue_didNot_foundInTestValue {
            get {
                return ResourceManager.GetString("userValue_didNot_foundInTestValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} was found in {1}.
        /// </summary>
        internal static string userValue_foundInTestNameValue {
            get {
                return ResourceManager.GetString("userValue_foundInTestNameValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} matches {1}.
        /// </summary>
        internal static string userValue_foundInTestValue {
            get {
                return ResourceManager.GetString("userValue_foundInTestValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connecting to WMI on {0}.
        /// </summary>
        internal static string wmi_connectTarget {
            get {
                return ResourceManager.GetString("wmi_connectTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The WMI query returned no result.
        /// </summary>
        internal static string wmi_noResult {
            get {
                return ResourceManager.GetString("wmi_noResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Checking WMI query {0} on {1}.
        /// </summary>
        internal static string wmi_queryCheck {
            get {
                return ResourceManager.GetString("wmi_queryCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WMI query failed:.
        /// </summary>
        internal static string wmi_retrieveFailure {
            get {
                return ResourceManager.GetString("wmi_retrieveFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong path or file name, the file does not exist.
        /// </summary>
        internal static string wrongPathOrFileName_doesntExist {
            get {
                return ResourceManager.GetString("wrongPathOrFileName_doesntExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Published-app farm name:.
        /// </summary>
        internal static string xenApp_tkFarmName {
            get {
                return ResourceManager.GetString("xenApp_tkFarmName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Published-app server version:.
        /// </summary>
        internal static string xenApp_tkVersion {
            get {
                return ResourceManager.GetString("xenApp_tkVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Published-app zone name:.
        /// </summary>
        internal static string xenApp_tkZoneName {
            get {
                return ResourceManager.GetString("xenApp_tkZoneName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Desktop farm name:.
        /// </summary>
        internal static string xenDesktop_name {
            get {
                return ResourceManager.GetString("xenDesktop_name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Desktop group name:.
        /// </summary>
        internal static string xenDesktop_tkGroupName {
            get {
                return ResourceManager.GetString("xenDesktop_tkGroupName", resourceCulture);
            }
        }
    }
}
