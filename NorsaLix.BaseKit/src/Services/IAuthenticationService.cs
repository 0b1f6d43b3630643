using System.Threading.Tasks;
using NorsaLix.BaseKit.DAL;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services
{
    public interface IAuthenticationService
    {
        /// <summary>
        /// The state comes back as a string, so callers compare text rather than enum values.
        /// </summary>
        Task<string> AuthenticationState();
        /// <summary>
        /// This sets the baseUrl which is used in all States
        /// </summary>
        /// <param name="companyKey"></param>
        /// <param name="onSuccess"></param>
        Task<AbstractResponse> AuthenticateCompanyAsync(string companyKey, System.Action onSuccess);

        /// <summary>
        /// Adds a failure callback that receives a string. Like the other overload, it must run
        /// before AuthenticateUser, which needs the base URL.
        /// </summary>
        Task<AbstractResponse> AuthenticateCompanyAsync(string companyKey, System.Action onSuccess, System.Action<string> onFailure);

        /// <summary>
        /// This authenticates a user
        /// in the Authenticated state, which means baseUrl is set before
        /// </summary>
        Task<AbstractResponse> AuthenticateUser(string user, string password, System.Action onSuccess);
        /// <summary>
        /// This authenticates a user with a previously received username/password token
        /// in the Authenticated state, which means baseUrl is set before
        /// </summary>
        Task AuthenticateUserByAuthToken(string token, System.Action onSucess);
    }
}
