/*
 * Result codes for remote console calls: a two-value action outcome, and a communication status in
 * which the negative values mark client or server errors.
 */
using System;

namespace Scanner.Console.Remote
{
    public enum ActionStatus
    {
        Failed = 0,
        Succeed = 1
    }

    public enum CommunicationStatus
    {
        ErrorClient = -2,
        ErrorServer = -1,
        Ok = 0,
        InvalidSession = 1,
        ExpairedSession = 2,
        InvalidArgumets = 3,
        TimeOut = 4
    }
}
