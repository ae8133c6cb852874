/*
 * Event data that carries the BoardItemCommand an event reports.
 */
using System;
using DradeTra.Model.Entities;

namespace DradeTra.VM.Base
{
    public sealed class BoardItemCommandEventArgs : EventArgs
    {
        public BoardItemCommand Command { get; }

        public BoardItemCommandEventArgs(BoardItemCommand command)
        {
            Command = command;
        }
    }
}
