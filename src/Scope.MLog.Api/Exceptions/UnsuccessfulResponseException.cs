/*
 * Raised by Execute for non-success HTTP responses; Reason holds the raw response body, or null
 * when none is given.
 */
using System;
namespace Scope.MLog.Api.Exceptions
{
public class UnsuccessfulResponseException : Exception
{
    public string Reason { get; }

    public UnsuccessfulResponseException(string message, string reason = null)
        : base(message)
    {
        Reason = reason;
    }
}
}
