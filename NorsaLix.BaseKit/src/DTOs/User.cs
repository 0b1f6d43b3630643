/*
 * Plain model of a user with a numeric id, a name, a session id and a CSRF token string.
 */
namespace NorsaLix.BaseKit.DTOs
{
    public class User
    {
        #region Public Properties

        public int UserId { get; set; }
        public string SessionId { get; set; }
        public string UserName { get; set; }
        public string CsrfToken { get; set; }

        #endregion
    }
}
