/*
 * Decides whether a board feature is available. One implementation returns a fixed answer; the
 * other compares a firmware version register against a minimum version each time it is asked.
 */
using System;
using QuateDex.Base.Board;
using QuateDex.Base.Peripheral;

namespace QuateDex.Carrier.Board
{
    internal interface IBoardAvailability
    {
        bool IsAvailable { get; }
    }

    sealed class BoardConstantAvailability : IBoardAvailability
    {
        public bool IsAvailable { get; }

        public BoardConstantAvailability(bool value = true)
        {
            IsAvailable = value;
        }
    }

    sealed class BoardVersionAvailability : IBoardAvailability
    {
        readonly IReadableRegister<FirmwareVersion> version;
        readonly FirmwareVersion unlockVersion;

        /// <summary>
        /// Reads the register on every access, so the answer follows the current version. An equal
        /// version counts as available.
        /// </summary>
        public bool IsAvailable => version.Value.CompareTo(unlockVersion) >= 0;

        public BoardVersionAvailability(IReadableRegister<FirmwareVersion> version, FirmwareVersion unlockVersion)
        {
            this.unlockVersion = unlockVersion;
            this.version = version;
        }
    }
}
