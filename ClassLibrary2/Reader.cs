/*
 * Runs a background loop that calls the inherited DoBusiness once a second with a numbered
 * message; Start launches it and Stop aborts it.
 */
using System;
using System.Threading;
using ClassContract;

namespace ClassLibrary1
{
    public class Reader : Component
    {
        private Thread _workThread;

        public override bool Start()
        {
            _workThread = new Thread(() =>
            {
                // The counter starts at zero, so the first pass prints "*** 1 ***" and sends "No.
                // 1".
                int i = 0;
                while (true)
                {
                    Console.WriteLine();
                    Console.WriteLine("*** {0} ***", i + 1);
                    DoBusiness("Created MyObject in ClassLibrary2 No. " + (i + 1));
                    Thread.Sleep(1000);

                    i++;
                }
            });

            _workThread.Start();
            return true;
        }

        public override bool Stop()
        {
            // If Stop runs before Start, the field is still null, so it returns true without doing
            // anything.
            if (_workThread != null)
            {
                _workThread.Abort();
            }

            return true;
        }
    }
}
