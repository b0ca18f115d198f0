/*
 * Ends the process as soon as any exception, error or assert is logged, from any thread. setup
 * must run first because it creates the lock object and registers the threaded log callback;
 * teardown unregisters that callback.
 */
using System;
using UnityEngine;

public static class ErrorHandler
{
    private static object mutex;
    private static bool   hasShownError;

    public static void setup()
    {
        mutex                  =  new object();
        hasShownError          =  false;
        Application.logMessageReceivedThreaded += logMessageReceivedThreadedCallback;
    }

    public static void teardown()
    {
        Application.logMessageReceivedThreaded -= logMessageReceivedThreadedCallback;
    }

    public static void update()
    {
    }

    private static void logMessageReceivedThreadedCallback(string logEntry, string stackTrace, LogType logType)
    {
        if (logType != LogType.Exception && logType != LogType.Error && logType != LogType.Assert)
        {
            return;
        }

        // The lock keeps failures from two threads from mixing their output. The console streams
        // are flushed before the process exits with code 1.
        lock (mutex)
        {
            Debug.Log("FATAL ERRROR");
            Debug.Log(logEntry + "\n" + stackTrace);
            Debug.Log("\n\n");
            Console.Out.Flush();
            Console.Error.Flush();
            NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 1u);
        }
    }
}
