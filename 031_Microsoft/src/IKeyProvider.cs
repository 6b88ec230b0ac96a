/*
 * Declares a single member that returns an ICipherStatus for the key.
 */
using System.Security.Cryptography;

internal interface IKeyProvider
{
	ICipherStatus GetKeyStatus();
}
