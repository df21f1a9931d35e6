/*
 * Holds message texts the thread managers pass to AppException or the logger for mismatched
 * argument counts, a repeated start, an empty queue, or cancelled tasks.
 */
using System;
using System.Threading.Tasks;

namespace GaldaLor.Framework.Threading.Constants
{
    public static class ThreadManagerConstants
    {
        public static string ArgumentLengthMismatch = "No of arguments for ThreadInputs and ActionMethods do not match.";
        public static string StartMethodAlreadyExecuted = "Thread already started.";
        public static string NothingToRun = "No Actions items to Run.";
        public static string ThreadExecutionCancelled = "Thread Execution was Cancelled with following Exception :- ";
        public static string TaskCancelled = "Task cancelled: ";
    }
}
