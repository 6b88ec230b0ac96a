// Stand-in for the identity validation types of the maker's cloud sign-in client library
// (Obrotro.CloudServices.Security.CCAuth.Security).
namespace Obrotro.CloudServices.Security.CCAuth.Security
{
    public enum AuthorizationCode
    {
        Success,
        MissingCredentials,
        InvalidCredentials,
        Unverifiable
    }

    public class IdentityValidationContext
    {
        public string CustomerId { get; set; }
        public bool RejectCustomAdministrators { get; set; }
    }

    public class IdentityValidationResult
    {
        public IdentityValidationResult(AuthorizationCode code)
        {
            AuthorizationCode = code;
        }

        public AuthorizationCode AuthorizationCode { get; }
        public bool IsSuccessAuthorizationCode => AuthorizationCode == AuthorizationCode.Success;
    }
}
