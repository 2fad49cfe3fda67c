/*
 * Log detail levels from None at 0 up to Verbose at 6; a higher number means more detail.
 */
using Serilog.Events;
using System;

namespace CanopenTunnel.Model.Enum
{
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 3,
        Info = 4,
        Debug = 5,
        Verbose = 6
    }
}
