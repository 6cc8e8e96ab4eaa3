namespace JALRINIX.Common.Model.DAO.IOblezaSyncStateDaoData
{
    /// <summary>
    /// Granted outcomes are zero or positive and refusals are negative, so a sign test separates
    /// success from failure. CallError sits far from the other codes to mark a technical failure
    /// rather than a contention outcome. The values are explicit, so renumbering would change any
    /// integer that callers compare or store.
    /// </summary>
    public enum LockResult { 
        /// <summary>
        /// Lock-Anforderung wurde unmittelbar oder nach einer Wartezeit synchron
        /// (d.h. die Ressource ist gleichzeitig nicht noch einmal für andere Anforderungen bzw. Transaktionen freigegeben) erteilt.
        /// </summary>
        GrantedSync = 0, 
        /// <summary>
        /// Lock-Anforderung wurde angenommen und unmittelbar oder nach einer Wartezeit asychron erteilt;
        /// (d.h. die Ressource kann gleichzeitig für andere Anforderungen bzw. Transaktionen freigegeben werden).
        /// </summary>
        GrantedAsync = 1,

        /// <summary>
        /// Anforderung wurde aufgrund von Zeitüberschreitung abgelehnt.
        /// </summary>
        TimedOut  = -1, 
        /// <summary>
        /// Anforderung wurde aufgehoben, z.B. die Transaktion wurde zurückgesetzt.
        /// </summary>
        Canceled  = -2, 
        /// <summary>
        /// Es wurde ein Transaktionskonflikt aufgelöst, indem die Transaktion dabei zurückgesetzt wurde.
        /// </summary>
        DeadlockVictim  = -3,
        /// <summary>
        /// Lock-Anforderung ist technisch gescheitert (Aufrufsparameter sind falsch oder, es ist ein technischer Fehler aufgetreten).
        /// </summary>
        CallError = -999,
        SUCCESS = GrantedSync,
        OBJECTINUSE = GrantedAsync,
        TIMEOUT = TimedOut,
        LockTimeout = TimedOut,
        PARAMETER_FAILURE = Canceled,
        LockAbort = Canceled,
        DEADLOCKVICTIM = DeadlockVictim,
        LockDeadlock = DeadlockVictim,
        INVALID_CALL = CallError,
        LockCallError = CallError,
    }
}
