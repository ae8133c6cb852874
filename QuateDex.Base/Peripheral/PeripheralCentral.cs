using System;

namespace QuateDex.Base.Peripheral
{
    /// <summary>
    /// Provides notification when scan state is changed.
    /// </summary>
    public class ScanEventArgs : EventArgs
    {
        /// <summary>
        /// New scan state.
        /// </summary>
        public readonly bool IsScan;
        /// <summary>
        /// Requested scan state was changed successfully or not.
        /// </summary>
        public readonly bool Status;
        /// <summary>
        /// Reason of failure if Status equals to <c>false</c>.
        /// </summary>
        public readonly string Reason;

        /// <summary>
        /// Callers that succeed pass String.Empty as Reason, as the stub does.
        /// </summary>
        public ScanEventArgs(bool isScan, bool status, string reason)
        {
            IsScan = isScan;
            Status = status;
            Reason = reason;
        }
    }

    /// <summary>
    /// Provides notification when peripheral collection is changes.
    /// </summary>
    public class PeripheralsEventArgs : EventArgs
    {
        public readonly IPeripheralBase[] Inserted;
        public readonly IPeripheralBase[] Deleted;

        /// <summary>
        /// Arrays are stored as given, not copied, so handlers share them with the raiser.
        /// </summary>
        public PeripheralsEventArgs(IPeripheralBase[] inserted, IPeripheralBase[] deleted)
        {
            Inserted = inserted;
            Deleted = deleted;
        }
    }
}
