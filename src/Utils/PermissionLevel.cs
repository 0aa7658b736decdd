/*
 * Permission tiers ordered by value, from none (0) to licence owner (3).
 */
namespace ObdaLin.Utils
{
    public enum PermissionLevel { NoPermission = 0, StandardPermission = 1, FullPermission = 2, LicenceOwner = 3 }

}
