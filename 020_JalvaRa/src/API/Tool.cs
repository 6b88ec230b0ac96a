/*
 * Builds the identity strings a client presents to the service: a tool ID and a user agent that
 * pair a platform name with the packed assembly version, and a shared secret taken from policy or
 * from a per-platform constant. Running under Mono counts as Mac; anything else counts as Windows.
 */
using JalvaRa.Diagnostics;
using JalvaRa.Policies;
using JalvaRa.Utils;
using System;
using System.Reflection;

namespace JalvaRa.API
{
	public class Tool
	{
		private const string ToolWindows = "sync2Win";
		private const string SharedSecretWindows = "WINDOWS_SHARED_SECRET_PLACEHOLDER";

		private const string ToolMac = "sync2Mac";
		private const string SharedSecretMac = "MAC_SHARED_SECRET_PLACEHOLDER";
		
		private const string UserAgentString = "DesktopSync";

		public static string GetToolId()
		{
			FunctionTrace t = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);

			String result = string.Empty;
            string toolName = ToolWindows;
            if (CommonUtils.IsMono)
                toolName = ToolMac;
            result = string.Format("{0}.{1}", toolName, GetVersionString());

			t.Log(FunctionTraceLevel.Short, "ToolID = {0}", result);

			t.Exit();
			return result;
		}

		public static string GetUserAgentString()
		{
			return UserAgentString + "/" + GetVersionString() + " (" + Environment.OSVersion.ToString() + ")";	
		}

		/// <summary>
		/// Pass 1 tries the policy-supplied custom secret and, when one is found, sets
		/// bTryAgainOnError so the caller can retry with another pass; any other pass, or an empty
		/// custom secret, falls back to the platform constant, so the result is never empty.
		/// </summary>
		public static string GetSharedSecret(int pass, out bool bTryAgainOnError, bool bImpersonated = false)
		{
			FunctionTrace t = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);

			bTryAgainOnError = false;

			string result = String.Empty;

			if (pass == 1)
			{
				string secret = GetCustomSharedSecret(bImpersonated);
				if (!string.IsNullOrEmpty(secret))
				{
					bTryAgainOnError = true;
					result = secret;
				}
			}

			if (String.IsNullOrEmpty(result))
			{
				result = GetDefaultSharedSecret();
			}

			t.Exit();

			return result;
		}

		static String GetDefaultSharedSecret()
		{
			FunctionTrace t = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);

			String result = SharedSecretWindows;
			if (CommonUtils.IsMono)
				result = SharedSecretMac;

			t.Exit();

			return result;
		}

		/// <summary>
		/// Policy failures are logged and swallowed, returning an empty string so GetSharedSecret
		/// falls back to the default.
		/// </summary>
		public static string GetCustomSharedSecret(bool bImpersonated = false)
		{
			FunctionTrace t = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);

			string result = string.Empty;

			try
			{
				string secret = string.Empty;
				t.Log("bImpersonated = {0}", bImpersonated);
				secret = Policy.GetCustomSharedSecret(bImpersonated);
				
				if (!string.IsNullOrEmpty(secret))
				{
					result = secret;
				}
			}
			catch (Exception ex)
			{
				t.Error("Failed to get CustomSharedSecret.");
				t.Except(ex);
			}

			t.Exit();

			return result;
		}

		public static string GetVersionString()
		{
			// product version obtained from the executing assembly
			Version buildVersion = Assembly.GetExecutingAssembly().GetName().Version;

			return String.Format("{0,2:D2}{1,2:D2}{2,3:D3}{3,1:D1}",
				buildVersion.Major, // 2 digits
				buildVersion.Minor, // 2 digits
				buildVersion.Build, // 3 digits
				buildVersion.Revision);// 1 digit
		}

	}
}
