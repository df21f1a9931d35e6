/*
 * Entry point: runs DownloadProcessor once and exits with code 0, or with code 1 when Ctrl+C is
 * pressed.
 */
using System;
using Galdalor.CmDownload.Processor;

namespace Galdalor.CmDownload
{
    public class CmDownload
    {
        public static void Main(string[] args)
        {
           Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs eventArgs)
            {
                // Cancelling the default termination and then exiting explicitly makes an
                // interrupted run end with code 1.
                eventArgs.Cancel = true;
                Environment.Exit(1);
            };
            DownloadProcessor downloadProcessor = new DownloadProcessor();
            downloadProcessor.Start(args);
            Environment.Exit(0);
        }

    }
}
