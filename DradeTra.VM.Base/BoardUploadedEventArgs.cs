/*
 * Carries whether a board setup upload succeeded; BoardUploadModel raises it with the send's
 * result.
 */
using System;

namespace DradeTra.VM.Base
{
    public sealed class BoardUploadedEventArgs : EventArgs
    {
        public bool IsSucceded
        {
            get;
            private set;
        }

        public BoardUploadedEventArgs(bool isSucceded)
        {
            this.IsSucceded = isSucceded;
        }
    }
}
