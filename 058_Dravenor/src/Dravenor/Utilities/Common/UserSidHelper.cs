using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Dravenor.Utilities.Extensions;
using Environment = System.Environment;

namespace Dravenor.Utilities.Common
{
	/// <summary>
	/// Converts between account names and security identifiers one at a time or in bulk, and
	/// classifies identifiers as valid, account, local or well known.
	/// </summary>
	public static class UserSidHelper
	{
		/// <summary>
		/// Translates the sid from <see cref="string"/> format to its NT account name.
		/// <para>Returns input parameter in case of any exception.</para>
		/// </summary>
		/// <param name="sid">The string containing sid.</param>
		/// <returns>The NT account name of the sid.</returns>
		public static string GetNtAccountFromStringSid(string sid)
		{
			try
			{
				// Translate may throw IdentityNotMappedException when the account cannot be
				// resolved; the catch below turns that into the input string.
				return
					new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
			}
			catch (Exception)
			{
				return sid;
			}
		}

		/// <summary>
		/// Translates all the sids from <see cref="string"/> format to NT account names.
		/// </summary>
		/// <param name="sids">The list of sids.</param>
		/// <returns>The list of NT account names.</returns>
		public static List<string> GetUserNamesFromStringSids(List<string> sids)
		{
			// Order and count match the input, because each failed translation yields the original
			// string rather than being dropped.
			return sids.Select(GetNtAccountFromStringSid).ToList();
		}

		/// <summary>
		/// Translates the NT account to its sid in <see cref="string"/> format.
		/// <para>Returns input parameter in case of any exception.</para>
		/// </summary>
		/// <param name="ntAccount">String containing NT account.</param>
		/// <returns>The sid in string form.</returns>
		public static string GetSidFromStringNtAccount(string ntAccount)
		{
			try
			{
				// Unresolved names come back unchanged, so a caller cannot tell a failed
				// translation from a sid by the return type alone.
				return (new NTAccount(ntAccount)).Translate(typeof(SecurityIdentifier)).ToString();
			}
			catch (Exception)
			{
				return ntAccount;
			}
		}

		/// <summary>
		/// Checks if the item is in sid format.
		/// </summary>
		/// <param name="itemSid">The sid to check.</param>
		/// <returns>
		/// True if item is in account sid format; False otherwise.
		/// </returns>
		public static bool IsInSidFormat(string itemSid)
		{
			try
			{
				SecurityIdentifier sid = new SecurityIdentifier(itemSid);
				// A parseable sid that is not an account sid, such as a well known group, still
				// returns false here.
				return sid.IsAccountSid();
			}
			catch (ArgumentException)
			{
				// Only ArgumentException is caught; a null input throws from the constructor with
				// a different exception type and propagates.
				return false;
			}
		}


		/// <summary>
		/// Translates all NT Accounts to SID in further format.
		/// </summary>
		/// <param name="ntAccountsList">NT Accounts in string format.</param>
		/// <returns>List of SIDs</returns>
		public static List<string> GetSidsFromStringNtAccounts(List<string> ntAccountsList)
		{
			IdentityReferenceCollection sidsCollection =
				GetTranslatedSecurityIdentifiersCollection(ntAccountsList);

			List<string> ntAccounts = new List<string>(sidsCollection.Count);

			sidsCollection.ToList().ForEach(n =>ntAccounts.Add(n.ToString()));

			return ntAccounts;
		}

		/// <summary>
		/// Gets the translated security identifiers collection.
		/// </summary>
		/// <param name="ntAccountsList">The nt accounts list.</param>
		public static IdentityReferenceCollection GetTranslatedSecurityIdentifiersCollection(List<string> ntAccountsList)
		{
			IdentityReferenceCollection ntAccountsCollection =
				GetNtAccountsCollectionFromStringList(ntAccountsList);
			return TranslateNtAccountsCollectionToSidsCollection(ntAccountsCollection);
		}

		/// <summary>
		/// Translates to SIDS collection from NT accounts collection.
		/// </summary>
		/// <param name="ntAccountsCollection">The nt accounts collection.</param>
		public static IdentityReferenceCollection TranslateNtAccountsCollectionToSidsCollection(
			IdentityReferenceCollection ntAccountsCollection)
		{
			IdentityReferenceCollection foundSidsCollection = new IdentityReferenceCollection(ntAccountsCollection.Count);
			// Translation runs in batches of 20000 references so a single Translate call never
			// receives the whole list.
			foreach (var partition in ntAccountsCollection.Partition(20000))
			{
				IdentityReferenceCollection collection = new IdentityReferenceCollection();
				partition.ToList().ForEach(identityReference => collection.Add(identityReference));
				// Passing false means unmapped references do not throw; every batch returns one
				// result per input, so the output keeps the input order.
				collection.Translate(typeof (SecurityIdentifier),false).ToList().ForEach(foundSidsCollection.Add);
			}
			return foundSidsCollection;
		}

		/// <summary>
		/// Gets the nt accounts collection from string list.
		/// </summary>
		/// <param name="ntAccountsList">The nt accounts list.</param>
		public static IdentityReferenceCollection GetNtAccountsCollectionFromStringList(List<string> ntAccountsList)
		{
			IdentityReferenceCollection ntAccountsCollection = new IdentityReferenceCollection(ntAccountsList.Count);
			// NTAccount rejects an empty or null name, so one bad entry throws for the whole list
			// before any translation.
			ntAccountsList.ToList().ForEach(item => ntAccountsCollection.Add(new NTAccount(item)));
			return ntAccountsCollection;
		}
		
		/// <summary>
		/// Translates Sids to NT accounts in string format.
		/// </summary>
		/// <param name="sidLists">List of SIDs.</param>
		/// <returns>List of NT accounts in string format.</returns>
		public static List<string> GetNtAccountsFromStringSids(List<string> sidLists)
		{
			IdentityReferenceCollection ntAccountsCollection =
				GetTranslatedNtAccountsCollection(sidLists);

			List<string> users = new List<string>(ntAccountsCollection.Count);

			ntAccountsCollection.ToList().ForEach(n=>users.Add(n.ToString()));

			return users;
		}

		/// <summary>
		/// Gets the translated NT accounts collection.
		/// </summary>
		/// <param name="sidLists">The sid lists.</param>
		public static IdentityReferenceCollection GetTranslatedNtAccountsCollection(List<string> sidLists)
		{
			IdentityReferenceCollection sidsCollection =
				GetSidsCollectionFromStringList(sidLists);
			return TranslateSidsCollectionToNtAccountsCollection(sidsCollection);
		}

		/// <summary>
		/// Translates to NT accounts collection from SIDS collection.
		/// </summary>
		/// <param name="sidsCollection">The sids collection.</param>
		public static IdentityReferenceCollection TranslateSidsCollectionToNtAccountsCollection(
			IdentityReferenceCollection sidsCollection)
		{
			IdentityReferenceCollection foundAccountsCollection = new IdentityReferenceCollection(sidsCollection.Count);
			foreach (var partition in sidsCollection.Partition(20000))
			{
				IdentityReferenceCollection collection = new IdentityReferenceCollection();
				partition.ToList().ForEach(identityReference => collection.Add(identityReference));
				// As with the reverse direction, false keeps unmapped sids in the result instead
				// of throwing, preserving order and count.
				collection.Translate(typeof (NTAccount),false).ToList().ForEach(foundAccountsCollection.Add);
			}
			return foundAccountsCollection;
		}

		/// <summary>
		/// Gets the sids collection from string list.
		/// </summary>
		/// <param name="sidLists">The sid lists.</param>
		public static IdentityReferenceCollection GetSidsCollectionFromStringList(List<string> sidLists)
		{
			IdentityReferenceCollection sidsCollection = new IdentityReferenceCollection(sidLists.Count);
			// An entry that is not a valid sid string throws here, so the whole batch fails rather
			// than skipping it.
			sidLists.ToList().ForEach(item => sidsCollection.Add(new SecurityIdentifier(item)));
			return sidsCollection;
		}

		/// <summary>
		/// Returns true if sid passed is a local user; False otherwise.
		/// </summary>
		/// <param name="sid">User sid.</param>
		/// <returns>True if sid passed is a local user; False otherwise.</returns>
		public static bool IsLocalUser(string sid)
		{
			// Throws on an invalid sid string and, through Translate, on a sid that cannot be
			// mapped.
			return IsLocalUser(new SecurityIdentifier(sid));
		}

		/// <summary>
		/// Returns true if sid passed is a local user; False otherwise.
		/// </summary>
		/// <param name="sid">The user sid.</param>
		/// <returns>True if sid passed is a local user; False otherwise.</returns>
		public static bool IsLocalUser(SecurityIdentifier sid)
		{
			// Translate sid to username which consists of string and if computername not contained in result it should be domain.
			return sid.Translate(typeof(NTAccount)).Value.Contains(Environment.MachineName) || IsWellKnownLocalSid(sid);
		}

		/// <summary>
		/// Returns true if sid passed is a well known local user; False otherwise.
		/// </summary>
		/// <param name="sid">User sid.</param>
		/// <returns>True if sid passed is a well known local user; False otherwise.</returns>
		public static bool IsWellKnownLocalSid(string sid)
		{
			return IsWellKnownLocalSid(new SecurityIdentifier(sid));
		}

		/// <summary>
		/// Returns true if sid passed is a well known local user; False otherwise.
		/// </summary>
		/// <param name="sid">The user sid.</param>
		/// <returns>True if sid passed is a well known local user; False otherwise.</returns>
		public static bool IsWellKnownLocalSid(SecurityIdentifier sid)
		{
			// Only LocalSystem, NetworkService and LocalService count; other well known sids
			// return false.
			return sid.IsWellKnown(WellKnownSidType.LocalSystemSid) ||
			       sid.IsWellKnown(WellKnownSidType.NetworkServiceSid) ||
			       sid.IsWellKnown(WellKnownSidType.LocalServiceSid);
		}

		/// <summary>
		/// Translates byte array to string sid.
		/// <para>
		/// Returns string.empty if something goes wrong.
		/// </para>
		/// </summary>
		/// <param name="byteArrSid">The sid in byte[] form.</param>
		/// <returns>The sid in string form.</returns>
		public static string GetStringSidFromByteArray(byte[] byteArrSid)
		{
			try
			{
				// Reads the binary sid from offset 0; a malformed or short array yields an empty
				// string.
				return new SecurityIdentifier(byteArrSid, 0).ToString();
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Checks that sid is valid.
		/// <para>
		/// Return true if yes; otherwise false.
		/// </para>
		/// </summary>
		public static bool IsValidSid(string sid)
		{
			try
			{
				new SecurityIdentifier(sid);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks that sid is valid account sid
		/// <para>
		/// Return true if sid is valid account sid; otherwise false.
		/// </para>
		/// <para>
		/// Return true in localAccount if sid is valid local account sid; otherwise false.
		/// </para>
		/// </summary>
		public static bool IsValidAccountSid(string sid, out bool localAccount )
		{
			localAccount = false;
			try
			{
				// Guards the constructor, which throws on null or empty input, so empty input is
				// plainly false.
				if (string.IsNullOrEmpty(sid))
				{
					return false;
				}

				SecurityIdentifier securityIdentifier = new SecurityIdentifier(sid);
				if (!securityIdentifier.IsAccountSid())
				{
					return false;
				}

				string account = securityIdentifier.Translate(typeof(NTAccount)).Value;

				if (string.IsNullOrEmpty(account))
				{
					return false;
				}

				if (account.StartsWith(@Environment.MachineName + @"\"))
				{
					localAccount = true;
				}
				return true;
			}
			catch{}
			return false;
		}

		/// <summary>
		/// Returns true if identity passed is a local user; False otherwise.
		/// </summary>
		/// <param name="userIdentity">The user WindowsIdentity.</param>
		/// <returns>True if identity passed is a local user; False otherwise.</returns>

		public static bool IsLocalUser(WindowsIdentity userIdentity)
		{
			return userIdentity.Name.StartsWith(@Environment.MachineName + @"\");
		}
	}
}
