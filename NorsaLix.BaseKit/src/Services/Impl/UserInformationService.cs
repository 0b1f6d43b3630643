using System;
using System.Threading.Tasks;
using XLabs.Ioc;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;

namespace NorsaLix.BaseKit.Services.Impl
{
    /// <summary>
    /// Reads and updates the signed-in user's profile and e-mail verification state on the backend.
    /// </summary>
    public class UserInformationService : IUserInformationService
    {
        protected ITMatixClient NorsaLixClient { get; private set; }

        protected ApplicationData ApplicationData { get; private set; }

        public UserInformationService(ApplicationData applicationData, ITMatixClient norsalixClient)
        {
            ApplicationData = applicationData;
            NorsaLixClient = norsalixClient;
        }

        /// <summary>
        /// Stores the current user id under the URL placeholder key before the request, so the user
        /// data URL can be filled in with it.
        /// </summary>
        public async Task<UserDetailGetResponse> GetUserDetails()
        {
            IKeyValueStoreService keyValueStore = Resolver.Resolve<IKeyValueStoreService>();

            User currentUser = Resolver.Resolve<ITMatixClient>().GetCurrentUser();

            if (currentUser != null)
            {
                keyValueStore.Save(DefaultSettings.UrlPlaceholderUserId, currentUser.UserId.ToString());
            }

            // A null response here makes the following property reads throw, so callers never see
            // a null result from this method.
            UserDetailGetResponse userDetailsGetResponse = await NorsaLixClient.GetDataAsync<UserDetailGetResponse>(DefaultSettings.UserDataUrl);

            // A fresh ApplicationData is loaded and saved here, separate from the injected
            // instance, so only the stored copy gets the new e-mail and phone.
            ApplicationData appData = new ApplicationData();
            appData.Load();
            appData.UserEmail = userDetailsGetResponse.Email;
            appData.UserPhone = userDetailsGetResponse.MobilePhoneNumber;
            appData.Save();

            return userDetailsGetResponse;
        }

        public async Task<string> GetEmailVerificationStatus()
        {
            var userDetail = await GetUserDetails();

            return userDetail.VerificationStatus;
        }

        /// <summary>
        /// Sends a "verify me" request to the Backend for the given email address
        /// </summary>
        /// <returns>the response of the backend</returns>
        public async Task<AbstractResponse> SendEmailVerificationLink(string emailAddress)
        {
            // The address is trimmed and lower-cased before sending; a null address throws here.
            VerifyEmailRequest verifyEmailRequest = new VerifyEmailRequest() { UserName = ApplicationData.Credentials.UserName, Email = emailAddress.Trim().ToLower() };

            AbstractResponse response = await NorsaLixClient.PostDataAsync<VerifyEmailRequest, AbstractResponse>(DefaultSettings.VerifyEmailUrl, verifyEmailRequest);

            return response;
        }

        /// <summary>
        /// Returns true when the PUT reports an error and false otherwise; the local e-mail is
        /// updated only after a successful PUT.
        /// </summary>
        public async Task<bool> RegisterUser(UserDetailRequest userDetailRequest)
        {
            UserDetailGetResponse currentUserDetails = await GetUserDetails();

            if (currentUserDetails == null) return false;

            AbstractResponse userDetailResponse = await NorsaLixClient.PutDataAsync<UserDetailRequest, UserDetailGetResponse>(DefaultSettings.UserDataUrl, userDetailRequest);
            if (userDetailResponse.IsError()) return true;

            // Stores the e-mail sent in the request.
            this.ApplicationData.UserEmail = userDetailRequest.Email;
            this.ApplicationData.Save();
            return false;
        }

        /// <summary>
        /// Returns a complete "Put Request" with a new email Address, which can then be sent to the
        /// Portal via PUT. Will basically update only the email field (not yet verified) - the rest is unchanged.
        /// </summary>
        /// <param name="currentUserDetail">Details of the user, gathered from the server</param>
        /// <param name="email">new email address, that is requested to be updated</param>
        /// <returns>PUT Request or null, if no user details or no email address was given</returns>
        public UserDetailRequest GenerateUserDetailRequest_UpdateEmailField(UserDetailGetResponse currentUserDetail, string email)
        {
            if (currentUserDetail == null || String.IsNullOrEmpty(email)) return null;

            UserDetailRequest updatedDetailRequest = UserDetailRequest.FromUserDetailResponse(currentUserDetail);

            string sanitized_email = email.Trim();
            // The new address is applied only when it differs from the user name; otherwise the
            // request keeps the current details unchanged.
            if (!currentUserDetail.UserName.Equals(sanitized_email))
            {
                updatedDetailRequest.Email = sanitized_email;
                // Zero is sent as the verification flag together with the changed address.
                updatedDetailRequest.VerificationNeeded = 0;

                return updatedDetailRequest;
            }

            return updatedDetailRequest;
        }

    }
}
