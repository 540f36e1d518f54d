/*
 * Exception raised when the login token request returns a non-success status.
 */
using System;
namespace Scope.MLog.Api.Exceptions
{
public class GetTokenException : Exception
{
    public GetTokenException(string message) : base(message)
    {
    }
}
}
