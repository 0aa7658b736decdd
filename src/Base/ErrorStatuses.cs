/*
 * Codes for ErrorResponse: None is zero, access and request failures take 1000s, and server, login
 * and registration failures run from 10000 upward.
 */
namespace ObdaLin.Base
{
    public enum ErrorStatuses
    {
        None = 0,
        LicenceExpired = 1000, OperationNotAllowed = 1001, AdminPermissionCancelled = 1002, InvalidDataRequest = 1003, UserNotFound = 1004, WrongRequestHash = 1005, ServerError = 10000, Login_Failed = 10001, Register_EmailTaken = 10002, Register_PasswordsNotMatching = 10003, Group_OverCapacity = 10004 
    }
}
