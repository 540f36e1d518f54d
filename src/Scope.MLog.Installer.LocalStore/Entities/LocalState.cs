namespace Scope.MLog.Installer.LocalStore.Entities
{
    /// <summary>
    /// Sync state of a stored job or attachment. The names that share a value are one state:
    /// stored jobs start Not_started; work finished offline waits to be sent (Cached); a sent one
    /// is Synchronized; a refused one is Failed; Completed marks a job completed online.
    /// </summary>
    public enum LocalState
    {
        Not_started = 0,
        Cached = 1,
        None = Cached,
        Pending = Cached,
        Waiting_to_sync = Cached,
        Created = Cached,
        Synchronized = 2,
        Failed = 3,
        Error = Failed,
        Faulted = Failed,
        Conflict = Failed,
        SyncError = Failed,
        Completed = 4
    }
}
