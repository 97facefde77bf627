/*
 * Carries a step's name and its state as event data; both are set once in the constructor and
 * read-only outside.
 */
using System;
using TeldaLin.Assist.Client.Utilities;

namespace TeldaLin.Assist.Core
{
    public class TaskProgressEventArgs : EventArgs
    {
        public TaskProgressEventArgs(string name, StatusTypes status)
        {
            Name = name;
            Status = status;
        }

        public string Name { get; private set; }
        public StatusTypes Status { get; private set; }
    }
}
