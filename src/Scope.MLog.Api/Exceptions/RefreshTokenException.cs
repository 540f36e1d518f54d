/*
 * Plain exception that carries a caller-supplied message and nothing else.
 */
using System;
namespace Scope.MLog.Api.Exceptions
{
public class RefreshTokenException : Exception
{
    public RefreshTokenException(string message) : base(message)
    {
    }
}
}
