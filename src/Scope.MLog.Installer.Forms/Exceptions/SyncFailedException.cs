/*
 * Exception subclass that adds nothing beyond the message handed to the base.
 */
using System;

namespace Scope.MLog.Installer.Forms.Exceptions
{
    public class SyncFailedException : Exception
    {
        public SyncFailedException(string message) : base(message)
        {

        }
    }
}
