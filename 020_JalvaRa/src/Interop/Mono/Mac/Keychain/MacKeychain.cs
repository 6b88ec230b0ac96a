/*
 * Wraps macOS Keychain Services through P/Invoke to look up, delete and store passwords.
 * MacKeychain's public methods copy managed strings and attribute lists into unmanaged memory and
 * call the Security framework. They then copy the results back into managed strings, release the
 * returned Core Foundation references with CFRelease and free their HGlobal buffers.
 * SecKeychainAttribute, SecKeychainAttributeList and SecKeychainAttributeInfo each build their
 * native struct lazily and cache it, owning its buffers until Dispose. SecItemAttr and
 * SecItemClass turn four-character strings into the uint codes the API takes. Native failures come
 * back as SfResult values: either a fixed error code or MacErrorOffset plus the native status.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using JalvaRa.DataContracts;
using System.Reflection;
using JalvaRa.Utils;
using JalvaRa.SyncEngine;
using JalvaRa.Diagnostics;

namespace JalvaRa.Interop.Mono.Mac.Keychain
{
    /// <summary>
    /// Holds no state of its own. Every call passes IntPtr.Zero as the keychain argument, and each
    /// method releases the native references it obtains before returning.
    /// </summary>
    public class MacKeychain
    {
        /// <summary>
        /// Library path shared by every Security DllImport below. It is public, so other classes
        /// can bind to the same library.
        /// </summary>
        public const string SecurityLibrary = "/System/Library/Frameworks/Security.framework/security";

        private const string CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

        /// <summary>
        /// Status that Security calls return on success. Every native int result in this class is
        /// compared against it.
        /// </summary>
        private const int SecSuccess = 0;

        /// <summary>
        /// Added to a non-zero native status to turn it into an SfResult, as in
        /// (SfResult)(MacErrorOffset + status). The unchecked cast is needed because 0xA1000000 is
        /// larger than int.MaxValue, so it becomes a negative int.
        /// </summary>
        private const int MacErrorOffset = unchecked((int)0xA1000000);

        #region native methods

        /// <summary>
        /// Releases the search, item, trusted-application and access references that the Security
        /// calls hand back.
        /// </summary>
        [DllImport(CoreFoundationLibrary, EntryPoint = "CFRelease")]
        private static extern IntPtr CFRelease([In] IntPtr handle);

        [DllImport(SecurityLibrary)]
        static extern int SecKeychainItemDelete(IntPtr itemRef);

        /// <summary>
        /// Service and account names go in as byte arrays with explicit lengths and no terminator.
        /// The callee fills passwordLength, password and itemRef, and the password buffer must be
        /// freed with SecKeychainItemFreeContent.
        /// </summary>
        [DllImport(SecurityLibrary)]
        extern static int SecKeychainFindGenericPassword([In] IntPtr keyChainRef,
            [In] int serviceNameLength, 
            [In] byte[] serviceName,
            [In] int accountNameLength,
            [In] byte[] accountName, 
            [In][Out] ref int passwordLength, 
            [In][Out] ref IntPtr password,
            [In][Out] ref IntPtr itemRef); 

        [DllImport(SecurityLibrary)]
        static extern int SecKeychainItemFreeContent (IntPtr attrList, IntPtr data);

        /// <summary>
        /// Opens an iterator over items of the given class that match the native attribute list at
        /// attrs. The resulting searchRef must be released with CFRelease.
        /// </summary>
        [DllImport(SecurityLibrary)]
        static extern int SecKeychainSearchCreateFromAttributes([In] IntPtr keychainOrArray, [In] uint itemClass, [In] IntPtr attrs, out IntPtr searchRef); 

        [DllImport(SecurityLibrary)]
        static extern int SecKeychainSearchCopyNext([In] IntPtr searchRef, out IntPtr itemRef);

        /// <summary>
        /// pInfo selects which attributes to copy. The attribute list and data it returns must be
        /// freed with SecKeychainItemFreeAttributesAndData.
        /// </summary>
        [DllImport(SecurityLibrary)]
        static extern int SecKeychainItemCopyAttributesAndData([In] IntPtr itemRef, [In] IntPtr pInfo, out uint itemClass, out IntPtr pAttrList, out int length, out IntPtr outData);

        [DllImport(SecurityLibrary)]
        static extern int SecKeychainItemFreeAttributesAndData([In] IntPtr pAttrList, [In] IntPtr pData);

        /// <summary>
        /// Creates a keychain item from an attribute list plus raw data. initialAccess supplies the
        /// SecAccess that controls which applications may read the item.
        /// </summary>
        [DllImport(SecurityLibrary)] 
        static extern int SecKeychainItemCreateFromContent([In]uint secItemClass, [In]IntPtr attrList, [In]uint length, [In]IntPtr data, [In]IntPtr keychainRef, [In]IntPtr initialAccess, [In][Out]ref IntPtr itemRef);

        [DllImport(SecurityLibrary)]
        static extern int SecAccessCreate ([In]IntPtr descriptor, [In]IntPtr trustedList, out IntPtr accessRef);

        /// <summary>
        /// The path is a pointer to null-terminated bytes, which is why
        /// CreateSecurityAccessForAppPaths appends a zero byte.
        /// </summary>
        [DllImport(SecurityLibrary)]
        static extern int SecTrustedApplicationCreateFromPath ([In]IntPtr charArrayPath, out IntPtr app);

        #endregion

        #region public methods

        public MacKeychain()
        {

        }

        /// <summary>
        /// Searches internet-password items that match the given attributes and reads only the
        /// first match. Its data becomes the password and its account attribute becomes the user
        /// name. The method returns true only when the search creation, the first CopyNext and the
        /// attribute copy all succeed, because result holds the most recent status. On false, both
        /// outputs stay empty strings.
        /// </summary>
        public bool FindCredentialsForAttributes(SecKeychainAttributeList attributes, out string userName, out string password)
        {
            userName = string.Empty;
            password = string.Empty;

            IntPtr searchRef;
            // The attribute buffers are cached inside the caller's attributes object, which keeps
            // ownership of them. This method frees only pAttributes, the block holding the copied
            // outer struct.
            SecKeychainAttributeList._secKeychainAttributeList structAttr = attributes.GetNativeStructure();
            IntPtr pAttributes = Marshal.AllocHGlobal(Marshal.SizeOf(structAttr));
            Marshal.StructureToPtr(structAttr, pAttributes, false);

            int result = SecKeychainSearchCreateFromAttributes(IntPtr.Zero, SecItemClass.kSecInternetPasswordItemClass.Value, pAttributes, out searchRef);
            if (result == SecSuccess)
            { 
                IntPtr itemRef; 
                // Only the first matching item is read. Any further matches are ignored.
                result = SecKeychainSearchCopyNext(searchRef, out itemRef); 

                if (result == SecSuccess) 
                { 
                    SecKeychainAttributeList attrList = null;
                    SecKeychainAttributeInfo keychainAttributeInfo = null;

                    try
                    {
                        // Requests a single attribute, the account, in string format. That is why
                        // List[0] is read as the user name below.
                        keychainAttributeInfo = new SecKeychainAttributeInfo(new SecItemAttr[] { SecItemAttr.kSecAccountItemAttr }, new CSSM_DB_ATTRIBUTE_FORMAT[] { CSSM_DB_ATTRIBUTE_FORMAT.CSSM_DB_ATTRIBUTE_FORMAT_STRING });
                        SecKeychainAttributeInfo._secKeychainAttributeInfo keychainAttributeInfoStruct = keychainAttributeInfo.GetNativeStruct();
                        IntPtr pAttributeInfo = Marshal.AllocHGlobal(Marshal.SizeOf(keychainAttributeInfoStruct));
                        Marshal.StructureToPtr(keychainAttributeInfoStruct, pAttributeInfo, false);

                        IntPtr pAttrList = IntPtr.Zero;
                        IntPtr outData = IntPtr.Zero;
                        int length = 0;
                        uint itemClass = 0;

                        result = SecKeychainItemCopyAttributesAndData(itemRef, pAttributeInfo, out itemClass, out pAttrList, out length, out outData);
                        if (result == SecSuccess)
                        {
                            // Decoded with an explicit length because the returned data has no
                            // terminator. Passwords are decoded as ANSI here, while
                            // RetrievePasswordInternal uses UTF-8.
                            password = Marshal.PtrToStringAnsi(outData, length);

                            // FromNativeStructure copies every value into managed strings, so the
                            // native attribute list and data can be freed right after. The new
                            // list's own native buffer stays zero, so disposing it frees nothing
                            // native.
                            attrList = SecKeychainAttributeList.FromNativeStructure((SecKeychainAttributeList._secKeychainAttributeList)Marshal.PtrToStructure(pAttrList, typeof(SecKeychainAttributeList._secKeychainAttributeList)));
                            // The cast holds because FromNativeStructure turns an account tag into
                            // a string.
                            userName = (string)attrList.List[0].Data;
                            
                            // Freed only after both the password and the user name have been
                            // copied out.
                            SecKeychainItemFreeAttributesAndData(pAttrList, outData);
                        }

                        if (pAttributeInfo != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(pAttributeInfo);
                        }
                    }
                    finally
                    {
                        if (attrList != null)
                        {
                            attrList.Dispose();
                        }

                        if (keychainAttributeInfo != null)
                        {
                            keychainAttributeInfo.Dispose();
                        }
                    }
                } 

                //release memory
                if (itemRef != IntPtr.Zero)
                {
                    // The item reference is released only after its content has been copied.
                    CFRelease(itemRef);
                }
            } 

            if (searchRef != IntPtr.Zero)
            {
                CFRelease(searchRef);
            }
            
            //release memory
            Marshal.FreeHGlobal(pAttributes);

            // Returns true only when the most recent native status was SecSuccess.
            if (result == SecSuccess)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Looks up a generic password by service and account name. The item reference is needed
        /// only by the internal call, so it is released at once. Returns SfSuccess, or
        /// SfError_FileNotFound for any native failure.
        /// </summary>
        public SfResult RetrivePassword(string serviceName, string accountName, out string password)
        {
            IntPtr pItemRef = IntPtr.Zero;

            SfResult result = RetrievePasswordInternal(serviceName, accountName, out password, out pItemRef);

            //release memory
            if (pItemRef != IntPtr.Zero)
            {
                CFRelease(pItemRef);
            }

            return result;
        }

        /// <summary>
        /// Reuses the lookup to obtain the item reference, then deletes the item and releases the
        /// reference. The value returned is the lookup result, and SecKeychainItemDelete's status
        /// does not affect it.
        /// </summary>
        public SfResult RemovePassword(string serviceName, string accountName)
        {
            IntPtr pItemRef = IntPtr.Zero;
            string password = string.Empty;
            SfResult result = RetrievePasswordInternal(serviceName, accountName, out password, out pItemRef);

            if (pItemRef != IntPtr.Zero)
            {
                SecKeychainItemDelete(pItemRef);

                //release memory
                CFRelease(pItemRef);
            }

            return result;
        }

        /// <summary>
        /// Finds a generic password and hands back the item reference, which the caller then owns
        /// and must release with CFRelease. Any non-zero native status maps to
        /// SfError_FileNotFound, and password stays empty.
        /// </summary>
        private SfResult RetrievePasswordInternal(string serviceName, string accountName, out string password, out IntPtr itemRef)
        {
            FunctionTrace trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());

            SfResult retVal = SfResult.SfError_FileNotFound;
            password = string.Empty;

            serviceName.TrimEnd('\0');
            accountName.TrimEnd('\0');

            trace.Log("Retrieving password for service name {0} and account name {1}.", serviceName, accountName);

            // Both names are passed as UTF-8 bytes with explicit lengths, so no terminator is
            // added.
            byte[] byte_servicename = Encoding.UTF8.GetBytes(serviceName);
            byte[] byte_accountName = Encoding.UTF8.GetBytes(accountName);
            int passwordLength = 0;
            IntPtr password_param = IntPtr.Zero;
            itemRef = IntPtr.Zero;

            int result = SecKeychainFindGenericPassword(IntPtr.Zero, byte_servicename.Length, byte_servicename, byte_accountName.Length, byte_accountName, ref passwordLength, ref password_param, ref itemRef);
            if (result == SecSuccess)
            {
                // Copies exactly passwordLength bytes before decoding. For example, a returned
                // length of 5 copies five bytes, which decode to a five-byte UTF-8 string.
                byte[] bytes = new byte[passwordLength];
                Marshal.Copy(password_param, bytes, 0, passwordLength);
                password = Encoding.UTF8.GetString(bytes);

                // Frees only the password buffer. itemRef stays valid for the caller.
                SecKeychainItemFreeContent(IntPtr.Zero, password_param);

                retVal = SfResult.SfSuccess;
            }
            else
            {
                trace.Error("SecKeychainFindGenericPassword returned {0}.", result);
            }

            trace.Exit();
            return retVal;
        }

        /// <summary>
        /// Builds an access object that trusts each path in appPaths, then creates a
        /// generic-password item with account and service attributes and the UTF-8 password as its
        /// data. Success is judged by a non-zero item reference, not by the status. A failure
        /// returns MacErrorOffset plus the native status, or the error from building the access
        /// object.
        /// </summary>
        public SfResult AddGenericPassword(String serviceName, String accountName, String password, List<String> appPaths)
        {
            FunctionTrace trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            SecCFObject secAccess = null;
            SecKeychainAttributeList attrList = null;

            try
            {
                trace.Log("Getting Security Descriptors");
                // The description string becomes the access object's description in
                // SecAccessCreate.
                SfResult researt = CreateSecurityAccessForAppPaths("SFSyncEngineAccess", appPaths, out secAccess);
                if (researt != SfResult.SfSuccess)
                {
                    trace.Error("There was an error creating the security descriptor. {0}", researt.ToString());
                    trace.Exit();
                    return researt;
                }
                
                //create attibute list
                attrList = new SecKeychainAttributeList(new SecKeychainAttribute[]{
                        new SecKeychainAttribute(SecItemAttr.kSecAccountItemAttr, accountName),
                        new SecKeychainAttribute(SecItemAttr.kSecServiceItemAttr, serviceName),
                        });

                // attrList owns the native array built here, and the finally block disposes it.
                SecKeychainAttributeList._secKeychainAttributeList attrListNative = attrList.GetNativeStructure();
                IntPtr pAttrList = Marshal.AllocHGlobal(Marshal.SizeOf(attrListNative));
                Marshal.StructureToPtr(attrListNative, pAttrList, true);

                //add password string to pointer
                byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
                // The password goes in as raw bytes with an explicit length and no terminator. An
                // empty password allocates zero bytes.
                IntPtr pPasswordData = Marshal.AllocHGlobal(passwordBytes.Length);
                Marshal.Copy(passwordBytes, 0, pPasswordData, passwordBytes.Length);

                IntPtr itemRef = IntPtr.Zero;
                int result = SecKeychainItemCreateFromContent(SecItemClass.kSecGenericPasswordItemClass.Value, pAttrList, (uint)passwordBytes.Length, pPasswordData, IntPtr.Zero, secAccess.Handle, ref itemRef);

                // Both buffers are freed right after the call, whatever its outcome.
                if (pAttrList != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pAttrList);
                }

                if (pPasswordData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pPasswordData);
                }

                if (itemRef != IntPtr.Zero)
                {
                    trace.Log("Password added successfuly.");
                    // Only the status of the creation matters, so the returned item reference is
                    // released immediately.
                    CFRelease(itemRef);
                    itemRef = IntPtr.Zero;
                    trace.Exit();
                    return SfResult.SfSuccess;
                }
                else
                {
                    trace.Error("There was an error trying to store the password. Error:{0}", result.ToString());
                    trace.Exit();
                    // For example, a native status s is returned as (SfResult)(MacErrorOffset +
                    // s).
                    return (SfResult)(MacErrorOffset + result);
                }
            }
            finally
            {
                // Runs on every return path, including the early return after a failed access
                // creation, where attrList is still null.
                if (attrList != null)
                {
                    attrList.Dispose();
                }
                if (secAccess != null)
                {
                    secAccess.Dispose();
                }
            }

        }

        /// <summary>
        /// Turns each path into a trusted-application object, then creates one access object that
        /// lists them all under the given description. An empty appPaths list produces an empty
        /// trusted list. The first path that fails stops the loop and returns SfError_NoMemory or
        /// MacErrorOffset plus the status. secAccess is set only on success.
        /// </summary>
        private SfResult CreateSecurityAccessForAppPaths(string description, List<string> appPaths, out SecCFObject secAccess)
        {
            FunctionTrace trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());

            List<CFObject> trustedAppList = new List<CFObject>();
            secAccess = null;
            int result = 0;
            foreach (string appPath in appPaths)
            {
                trace.Log("Creating Security Object for {0}",appPath);
                IntPtr pTrustedApp = IntPtr.Zero;
                IntPtr pAppPath = IntPtr.Zero;

                // Appends a zero byte to make a C string. For example, a 7-byte path becomes an
                // 8-byte buffer.
                List<byte> pathList = new List<byte>(Encoding.UTF8.GetBytes(appPath));
                pathList.Add(0);

                try
                {
                    pAppPath = Marshal.AllocHGlobal(pathList.Count);
                    Marshal.Copy(pathList.ToArray(), 0, pAppPath, pathList.Count);
                }
                catch (Exception e)
                {
                    trace.Error("There was a problem allocating memory for this call.");
                    trace.Except(e);
                    trace.Exit();

                    return SfResult.SfError_NoMemory;
                }

                result = SecTrustedApplicationCreateFromPath(pAppPath, out pTrustedApp);

                // Success is judged by a non-null handle rather than by the returned status.
                if (pTrustedApp != IntPtr.Zero)
                {
                    // FromHandle takes over the reference returned by the create call without
                    // retaining it again.
                    trustedAppList.Add(SecCFObject.FromHandle(pTrustedApp));
                    Marshal.FreeHGlobal(pAppPath);
                }
                else
                {
                    trace.Error("There was a problem trying to create the trusted app object for path {0}. Error {1}.", appPath, result.ToString());
                    trace.Exit();
                    return (SfResult)(MacErrorOffset + result);
                }

            }

            // The array and the description string are both disposed when the using blocks end,
            // after SecAccessCreate has used them.
            using (CFArray trustedList = CFArray.Create(trustedAppList.ToArray()))
            {
                using (CFString cfDescription = CFString.Create(description))
                {
                    IntPtr secAccessRef = IntPtr.Zero;
                    result = SecAccessCreate(cfDescription.Handle, trustedList.Handle, out secAccessRef);

                    if (secAccessRef != IntPtr.Zero)
                    {
                        // Ownership of the access reference passes to the caller, which disposes
                        // it (AddGenericPassword does so in its finally block).
                        secAccess = SecCFObject.FromHandle(secAccessRef);
                    }
                    else
                    {
                        trace.Error("There was a problem trying to create the new Security object for {0}. Error {1}.", cfDescription.ToString(), result.ToString());
                        trace.Exit();
                        return (SfResult)(MacErrorOffset + result);
                    }

                    trace.Exit();
                    return SfResult.SfSuccess;

                }

            }
        }


        #endregion
    }

    /// <summary>
    /// CFObject wrapper for references that Security create functions return. FromHandle passes
    /// retain as false to the base, so the wrapper adopts the existing reference.
    /// </summary>
    internal class SecCFObject : CFObject
    {
        private SecCFObject(IntPtr handle, bool retain)
            : base(handle, retain)
        {

        }

        public static SecCFObject FromHandle(IntPtr handle)
        {
            return new SecCFObject(handle, false);
        }
    }

    #region helper classes

    /// <summary>
    /// Each instance's Value is the four-character code packed from the first four ASCII bytes of
    /// its string by MacUtils.CreateFourCharCode. The constructor is private, so only these static
    /// instances exist, and GetNativeStructure can therefore compare tags by reference.
    /// </summary>
    public sealed class SecItemAttr
    {
        private SecItemAttr(string value)
        {
            // Requires at least four ASCII characters. A shorter string would throw when indexing
            // bytes.
            byte[] bytes = Encoding.ASCII.GetBytes(value);
            Value = MacUtils.CreateFourCharCode(bytes[0], bytes[1], bytes[2], bytes[3]);
        }

        public uint Value
        {
            get;
            private set;
        }

        // 'cdat'
        public static readonly SecItemAttr kSecCreationDateItemAttr = new SecItemAttr("cdat");

        // 'mdat'
        public static readonly SecItemAttr kSecModDateItemAttr = new SecItemAttr("mdat");

        // 'desc'
        public static readonly SecItemAttr kSecDescriptionItemAttr = new SecItemAttr("desc");

        // 'icmt'
        public static readonly SecItemAttr kSecCommentItemAttr = new SecItemAttr("icmt");

        // 'crtr'
        public static readonly SecItemAttr kSecCreatorItemAttr = new SecItemAttr("crtr");

        // 'type'
        public static readonly SecItemAttr kSecTypeItemAttr = new SecItemAttr("type");

        // 'scrp'
        public static readonly SecItemAttr kSecScriptCodeItemAttr = new SecItemAttr("scrp");

        // 'labl'
        public static readonly SecItemAttr kSecLabelItemAttr = new SecItemAttr("labl");

        // 'invi'
        public static readonly SecItemAttr kSecInvisibleItemAttr = new SecItemAttr("invi");

        // 'nega'
        public static readonly SecItemAttr kSecNegativeItemAttr = new SecItemAttr("nega");

        // 'cusi'
        public static readonly SecItemAttr kSecCustomIconItemAttr = new SecItemAttr("cusi");


        // 'acct'
        public static readonly SecItemAttr kSecAccountItemAttr = new SecItemAttr("acct");

        // 'svce'
        public static readonly SecItemAttr kSecServiceItemAttr = new SecItemAttr("svce");

        // 'gena'
        public static readonly SecItemAttr kSecGenericItemAttr = new SecItemAttr("gena");

        // 'sdmn'
        public static readonly SecItemAttr kSecSecurityDomainItemAttr = new SecItemAttr("sdmn");

        // 'srvr'
        public static readonly SecItemAttr kSecServerItemAttr = new SecItemAttr("srvr");

        // 'atyp'
        public static readonly SecItemAttr kSecAuthenticationTypeItemAttr = new SecItemAttr("atyp");

        // 'port'
        public static readonly SecItemAttr kSecPortItemAttr = new SecItemAttr("port");

        // 'path'
        public static readonly SecItemAttr kSecPathItemAttr = new SecItemAttr("path");

        // 'vlme'
        public static readonly SecItemAttr kSecVolumeItemAttr = new SecItemAttr("vlme");

        // 'addr'
        public static readonly SecItemAttr kSecAddressItemAttr = new SecItemAttr("addr");

        // 'ssig'
        public static readonly SecItemAttr kSecSignatureItemAttr = new SecItemAttr("ssig");

        // 'ptcl'
        public static readonly SecItemAttr kSecProtocolItemAttr = new SecItemAttr("ptcl");


        // 'ctyp'
        public static readonly SecItemAttr kSecCertificateType = new SecItemAttr("ctyp");

        // 'cenc'
        public static readonly SecItemAttr kSecCertificateEncoding = new SecItemAttr("cenc");

        // 'crtp'
        public static readonly SecItemAttr kSecCrlType = new SecItemAttr("crtp");

        // 'crnc'
        public static readonly SecItemAttr kSecCrlEncoding = new SecItemAttr("crnc");

        // 'alis'
        public static readonly SecItemAttr kSecAlias = new SecItemAttr("alis");


    }

    /// <summary>
    /// Item-class codes built the same way as SecItemAttr. Value is the uint passed as the item
    /// class to the search and create calls.
    /// </summary>
    internal sealed class SecItemClass
    {
        private SecItemClass(string value)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(value);
            Value = MacUtils.CreateFourCharCode(bytes[0], bytes[1], bytes[2], bytes[3]);
        }

        public uint Value
        {
            get;
            private set;
        }

        public static readonly SecItemClass kSecInternetPasswordItemClass = new SecItemClass("inet");

        public static readonly SecItemClass kSecGenericPasswordItemClass = new SecItemClass("genp");

        //extra item types
        public static readonly SecItemClass kSecAppleSharePasswordItemClass = new SecItemClass("ashp");
    }


    /// <summary>
    /// Pairs a tag with a managed value and lazily builds the native form. _pData is the buffer the
    /// native struct points at, and it is freed by Dispose or the finalizer.
    /// </summary>
    public class SecKeychainAttribute : IDisposable
    {
        /// <summary>
        /// Prevents a second Dispose from freeing _pData twice.
        /// </summary>
        private bool disposed;
        private IntPtr _pData = IntPtr.Zero;

        public SecItemAttr Tag
        {
            get;
            private set;
        }

        public object Data
        {
            get;
            private set;
        }

        public SecKeychainAttribute(SecItemAttr tag, object data)
        {
            this.Tag = tag;
            this.Data = data;
        }

        /// <summary>
        /// The first call allocates _pData and fills it according to the tag, and later calls reuse
        /// it. Server, account and service expect a string and are written as UTF-8; port expects
        /// an int and protocol a SecProtocolType, both written as 32-bit values. Any other tag
        /// leaves data at zero. Note that length is set only when the buffer is first allocated, so
        /// a repeat call returns length 0.
        /// </summary>
        public _secKeychainAttribute GetNativeStructure()
        {
            _secKeychainAttribute retVal = new _secKeychainAttribute();

            if (_pData == IntPtr.Zero)
            {
                if (Tag == SecItemAttr.kSecServerItemAttr)
                {
                    string data = (string)Data;
                    // For example, the account "bob" gives a length of 3 and a 3-byte buffer with
                    // no terminator.
                    retVal.length = (uint)Encoding.UTF8.GetByteCount(data);
                    _pData = Marshal.AllocHGlobal((int)retVal.length);
                    Marshal.Copy(Encoding.UTF8.GetBytes(data), 0, _pData, (int)retVal.length);
                }
                else if (Tag == SecItemAttr.kSecPortItemAttr)
                {
                    int data = (int)Data;
                    // Marshal.SizeOf of an int is 4.
                    retVal.length = (uint)Marshal.SizeOf(data);
                    _pData = Marshal.AllocHGlobal((int)retVal.length);
                    Marshal.WriteInt32(_pData, data);
                }
                else if (Tag == SecItemAttr.kSecProtocolItemAttr)
                {
                    // Data must hold a SecProtocolType, otherwise the cast throws.
                    SecProtocolType protocol = (SecProtocolType)Data;
                    retVal.length = 4;
                    _pData = Marshal.AllocHGlobal(4);
                    Marshal.WriteInt32(_pData, (int)protocol.Value);
                }
                else if (Tag == SecItemAttr.kSecAccountItemAttr)
                {
                    string data = (string)Data;
                    retVal.length = (uint)Encoding.UTF8.GetByteCount(data);
                    _pData = Marshal.AllocHGlobal((int)retVal.length);
                    Marshal.Copy(Encoding.UTF8.GetBytes(data), 0, _pData, (int)retVal.length);
                }
                else if (Tag == SecItemAttr.kSecServiceItemAttr)
                {
                    string data = (string)Data;
                    retVal.length = (uint)Encoding.UTF8.GetByteCount(data);
                    _pData = Marshal.AllocHGlobal((int)retVal.length);
                    Marshal.Copy(Encoding.UTF8.GetBytes(data), 0, _pData, (int)retVal.length);
                }

            }
            // The tag and pointer are set on every call, even when no buffer was allocated.
            retVal.tag = Tag.Value;
            retVal.data = _pData;

            return retVal;
        }

        /// <summary>
        /// Reads a native attribute back into managed values. Only server, account, port and
        /// protocol tags are recognized, and any other tag, including service, yields null. The
        /// data is copied, so the native buffer can be freed afterwards.
        /// </summary>
        public static SecKeychainAttribute FromNativeStructure(_secKeychainAttribute nativeStruct)
        {
            SecKeychainAttribute retVal = null;

            if (nativeStruct.tag == SecItemAttr.kSecServerItemAttr.Value)
            {
                SecItemAttr tag = SecItemAttr.kSecServerItemAttr;
                // Decoded as ANSI using the stored length, because the value has no terminator.
                string data = Marshal.PtrToStringAnsi(nativeStruct.data, (int)nativeStruct.length);
                retVal = new SecKeychainAttribute(tag, data);
            }
            else if (nativeStruct.tag == SecItemAttr.kSecAccountItemAttr.Value)
            {
                SecItemAttr tag = SecItemAttr.kSecAccountItemAttr;
                string data = Marshal.PtrToStringAnsi(nativeStruct.data, (int)nativeStruct.length);
                retVal = new SecKeychainAttribute(tag, data);
            }
            else if (nativeStruct.tag == SecItemAttr.kSecPortItemAttr.Value)
            {
                SecItemAttr tag = SecItemAttr.kSecPortItemAttr;
                int data = Marshal.ReadInt32(nativeStruct.data);
                retVal = new SecKeychainAttribute(tag, data);
            }
            else if (nativeStruct.tag == SecItemAttr.kSecProtocolItemAttr.Value)
            {
                SecItemAttr tag = SecItemAttr.kSecProtocolItemAttr;
                // The protocol comes back as a plain uint, not a SecProtocolType.
                uint data = (uint)Marshal.ReadInt32(nativeStruct.data);
                retVal = new SecKeychainAttribute(tag, data);
            }

            return retVal;
        }

        /// <summary>
        /// Frees _pData at most once, as guarded by disposed, whether it is called from Dispose or
        /// from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if(_pData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_pData);
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SecKeychainAttribute()
        {
            Dispose(false);
        }

        /// <summary>
        /// Field order and types are chosen so it marshals as the native keychain attribute: tag,
        /// length, then a data pointer.
        /// </summary>
        public struct _secKeychainAttribute
        {
            public uint tag;
            public uint length;
            public IntPtr data;
        }
    }

    /// <summary>
    /// Describes which attributes to copy out of an item. It holds two parallel native arrays of
    /// 32-bit tag codes and format codes, built on first use.
    /// </summary>
    internal class SecKeychainAttributeInfo : IDisposable
    {
        private IntPtr _pTags = IntPtr.Zero;
        private IntPtr _pFormats = IntPtr.Zero;

        public SecKeychainAttributeInfo(SecItemAttr[] attributeTags, CSSM_DB_ATTRIBUTE_FORMAT[] formats)
        {
            AttributeTags = attributeTags;
            Formats = formats;
        }

        public SecItemAttr[] AttributeTags
        {
            get;
            private set;
        }

        public CSSM_DB_ATTRIBUTE_FORMAT[] Formats
        {
            get;
            private set;
        }

        /// <summary>
        /// Writes each tag and format as a 32-bit int at a stride of 4. For example, one tag and
        /// one format take 4 bytes each. The count comes from AttributeTags, so Formats is expected
        /// to have the same length.
        /// </summary>
        public _secKeychainAttributeInfo GetNativeStruct()
        {
            _secKeychainAttributeInfo retVal = new _secKeychainAttributeInfo();

            if (_pTags == IntPtr.Zero)
            {
                // _pTags doubles as the "already built" flag for both arrays.
                _pTags = Marshal.AllocHGlobal(AttributeTags.Length * 4);
                _pFormats = Marshal.AllocHGlobal(Formats.Length * 4);

                for (int i = 0; i < AttributeTags.Length; i++)
                {
                    Marshal.WriteInt32(_pTags, i * 4, (int)AttributeTags[i].Value);
                }

                for (int i = 0; i < Formats.Length; i++)
                {
                    Marshal.WriteInt32(_pFormats, i * 4, (int)Formats[i]);
                }
            }

            retVal.count = AttributeTags.Length;
            retVal.tag   = _pTags;
            retVal.format = _pFormats;


            return retVal;
        }

        /// <summary>
        /// Frees both arrays. There is no disposed flag here, unlike SecKeychainAttribute.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_pTags != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_pTags);
            }

            if (_pFormats != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_pFormats);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SecKeychainAttributeInfo()
        {
            Dispose(false);
        }

        /// <summary>
        /// Marshals as count, pointer to tags, pointer to formats, matching the native
        /// attribute-info layout.
        /// </summary>
        internal struct _secKeychainAttributeInfo
        {
            public int count;
            public IntPtr tag;
            public IntPtr format;
        }
    }

    /// <summary>
    /// Holds managed attributes and, once GetNativeStructure has run, one contiguous native array
    /// of their structs in _attrs.
    /// </summary>
    public class SecKeychainAttributeList : IDisposable
    {
        private IntPtr _attrs = IntPtr.Zero;

        public List<SecKeychainAttribute> List
        {
            get;
            private set;
        }

        public SecKeychainAttributeList()
        {
            List = new List<SecKeychainAttribute>();
        }

        public SecKeychainAttributeList(SecKeychainAttribute[] attributes)
        {
            List = new List<SecKeychainAttribute>(attributes);
        }

        /// <summary>
        /// Builds each attribute's native struct, then copies the structs back to back into a
        /// single HGlobal block. For example, two attributes on a 64-bit process use 16-byte
        /// structs, so they take 32 bytes at offsets 0 and 16. The block is built only once, so
        /// List should not change after the first call.
        /// </summary>
        public _secKeychainAttributeList GetNativeStructure()
        {
            _secKeychainAttributeList retVal = new _secKeychainAttributeList();

            if (_attrs == IntPtr.Zero)
            {
                List<SecKeychainAttribute._secKeychainAttribute> structList = new List<SecKeychainAttribute._secKeychainAttribute>();
                foreach (SecKeychainAttribute attr in List)
                {
                    structList.Add(attr.GetNativeStructure());
                }

                // pData is a moving cursor, and _attrs keeps the start of the block for later
                // calls and for Dispose.
                IntPtr pData = _attrs = Marshal.AllocHGlobal(structList.Count * Marshal.SizeOf(default(SecKeychainAttribute._secKeychainAttribute)));
                for (int i = 0; i < structList.Count; i++)
                {
                    Marshal.StructureToPtr(structList[i], pData, false);
                    // Advances the cursor by one struct size to reach the next slot.
                    pData = new IntPtr(pData.ToInt64() + Marshal.SizeOf(default(SecKeychainAttribute._secKeychainAttribute)));
                }
            }

            retVal.count = (uint)List.Count;
            retVal.attr = _attrs;

            return retVal;
        }

        /// <summary>
        /// Walks count structs at one struct-size stride from attr and converts each with
        /// SecKeychainAttribute.FromNativeStructure. Unrecognized tags add null entries. The native
        /// memory is only read, never freed here.
        /// </summary>
        public static SecKeychainAttributeList FromNativeStructure(_secKeychainAttributeList nativeStruct)
        {
            SecKeychainAttributeList retVal = new SecKeychainAttributeList();

            IntPtr pData = nativeStruct.attr;
            for(int i = 0; i < nativeStruct.count; i++)
            {
                SecKeychainAttribute._secKeychainAttribute attribute = default(SecKeychainAttribute._secKeychainAttribute);
                attribute = (SecKeychainAttribute._secKeychainAttribute)Marshal.PtrToStructure(pData, typeof(SecKeychainAttribute._secKeychainAttribute));
                retVal.List.Add(SecKeychainAttribute.FromNativeStructure(attribute));
                pData = new IntPtr(pData.ToInt64() + Marshal.SizeOf(attribute));
            }

            return retVal;
        }

        /// <summary>
        /// Frees only the struct array in _attrs. The buffers that belong to each attribute are
        /// freed by the attributes themselves.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_attrs != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_attrs);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SecKeychainAttributeList()
        {
            Dispose(false);
        }

        /// <summary>
        /// Marshals as the native attribute list: an element count followed by a pointer to the
        /// first struct.
        /// </summary>
        public struct _secKeychainAttributeList
        {
            public uint count;
            public IntPtr attr;
        }
    }

    #endregion
}
