/*
 * User account operations: read details, check email verification, register, and send a
 * verification link. The one synchronous member builds an update request from current details and
 * a new email.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;

namespace NorsaLix.BaseKit.Services
{
    public interface IUserInformationService
    {
        Task<UserDetailGetResponse> GetUserDetails();

        Task<string> GetEmailVerificationStatus();

        Task<bool> RegisterUser(UserDetailRequest userDetailRequest);

        UserDetailRequest GenerateUserDetailRequest_UpdateEmailField(UserDetailGetResponse currentUserDetail, string email);

        Task<AbstractResponse> SendEmailVerificationLink(string email);
    }
}
