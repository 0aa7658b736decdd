/*
 * Application error codes sent as HTTP statuses; the controller's authorization check returns 465,
 * 466 and 467.
 */
namespace ObdaLin.Base
{
    /// <summary>
    /// Application specific error codes.
    /// </summary>
    public enum ApiHttpErrors
    {
        EmailTaken = 469,
        PasswordsNotMatching = 468,
        LicenceExpired = 467,
        OperationNotAllowed = 466,
        AdminPermissionCancelled = 465,
        InvalidOperation = 464
    }
}
