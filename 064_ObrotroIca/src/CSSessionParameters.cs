namespace Obrotro.Ica
{
	// Enums
    /// <summary>
    /// Mode in which the connection is made.
    /// </summary>
    public enum Connection_Mode
    {
		///<summary>
        /// Mode not defined.
        ///</summary>
        Undefined = 0,
		///<summary>
        /// Brokered mode.
        ///</summary>
        Brokered = 1,
		///<summary>
        /// Unbrokered mode.
        ///</summary>
        Unbrokered = 2,
		///<summary>
        /// Mode with a third-party brokered solution.
        ///</summary>
        ThirdPartyBroker = 3,
		///<summary>
        /// Mode with a third-party brokered solution and licensing.
        ///</summary>
        ThirdPartyBrokerWithLicensing = 4,
        ///<summary>
        /// A 'leased connection' is a specific form of unbrokered mode in which the client machine is required to launch
        /// into the specific server to which it has connected. It is used for several specific Obrotro scenarios that 
        /// involve the client machine launching directly into an application. When another new session is launched by the
        /// same server, or when an existing session is reconnected, it will use the unbrokered mode instead.
        ///</summary>
        LeasedConnection = 5,
        /// <summary>
        /// Mode for VDA high availability in which a controller or router is used in between client/VDA to redirect to VDA.
        ///</summary>
        VdaHighAvailabilityMode = 6,
    }

    /// <summary>
    /// The Encryption_Level enumeration.
    /// </summary>
    public enum Encryption_Level
    {
        /// <summary>
        /// Zero is the default value of this enum, so an unset field or default(Encryption_Level)
        /// reads as None rather than any RC5 level. Values are assigned explicitly, so integers
        /// cast to this type map by number; renumbering changes the meaning of stored or received
        /// values. A cast from an integer outside 0 to 6 does not throw and yields an unnamed
        /// value.
        /// </summary>
        None = 0,
        BasicNone = 1,
        BasicBasic = 2,
        RC5Login = 3,
        RC540 = 4,
        RC556 = 5,
        RC5128 = 6,
    }

    /// <summary>
    /// The Enum_CTX_Shadow enumeration.
    /// </summary>
    public enum Enum_CTX_Shadow
    {
        /// <summary>
        /// Zero is the default value, so an unset shadow setting reads as disabled.
        /// </summary>
        Ctx_Shadow_Disable = 0,
        /// <summary>
        /// Values 1 to 4 cover each pairing of input (Input or NoInput) with notification (Notify
        /// or NoNotify). Values are explicit, so reordering these members keeps their numbers, but
        /// changing a number alters what existing integer settings mean. An integer cast outside 0
        /// to 4 yields an unnamed value without an exception.
        /// </summary>
        Ctx_Shadow_EnableInputNotify = 1,
        Ctx_Shadow_EnableInputNoNotify = 2,
        Ctx_Shadow_EnableNoInputNotify = 3,
        Ctx_Shadow_EnableNoInputNoNotify = 4,
    }

    /// <summary>
    /// IP Address Family.
    /// </summary>
    public enum Ip_Address_Family
    {
		///<summary>
        /// IP Address family type 'Undefined' - Represents an IP address family that is unknown. 
        ///</summary>
		Undefined = 0,
		///<summary>
		/// IP Address protocol IPv4.
		///</summary>
		Ipv4 = 1,
		///<summary>
		/// IP Address protocol IPv6.
		///</summary>
		Ipv6 = 2,
	}

    /// <summary>
    /// Session protocol.
    /// </summary>
    public enum Protocol
    {
		///<summary>
        /// Undefined session protocol.
        ///</summary>
        Undefined = 0,
		///<summary>
        /// 'Console' session protocol.
        ///</summary>
        Console = 1,
		///<summary>
        /// 'ICA' session protocol.
        ///</summary>
        Ica = 2,
		///<summary>
        /// 'RDP' session protocol.
        ///</summary>
        Rdp = 3,
	}

    /// <summary>
    /// Session state.
    /// </summary>
    public enum Session_State
    {
		///<summary>
        /// Session state - undefined.
        ///</summary>
        Undefined = 0,
        ///<summary>
        /// User logged on the server but session is not yet disconnected.
        ///</summary>
        Connected = 1,
        /// <summary>
        /// 'Active' Session State.
        /// </summary>
        Active = 2,
		///<summary>
        /// Session is currently disconnected (for example, the network was lost).
        ///</summary>
        Disconnected = 3,
	}
}
