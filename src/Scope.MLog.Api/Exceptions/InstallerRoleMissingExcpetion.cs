/*
 * Raised when the signed-in user's tenant type is not CoAdmin; the parameterless constructor
 * supplies a default message.
 */
using System;
namespace Scope.MLog.Api.Exceptions
{
public class InstallerRoleMissingExcpetion : Exception
{
    public InstallerRoleMissingExcpetion()
        : base("User missing installer role")
    {
    }

    public InstallerRoleMissingExcpetion(string message)
        : base(message)
    {
    }
}
}
