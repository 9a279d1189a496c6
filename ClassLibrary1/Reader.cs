/*
 * Reader runs a background loop that prints a numbered banner and passes a matching numbered
 * string to DoBusiness about once a second, until Stop aborts it; Processor and Dispatcher add
 * nothing to Component.
 */
using System;
using System.Threading;

using ClassContract;

namespace ClassLibrary1
{
    public class Reader : Component
    {
        private Thread _workThread = null;

        public override bool Start()
        {
            _workThread = new Thread(
                () =>
                {
                    int i = 0;
                    while (true)
                    {
                        Console.WriteLine();
                        // The counter starts at 0, so the first pass prints and sends number 1.
                        Console.WriteLine("*** {0} ***", i + 1);
                        string data = "Created MyObject in ClassLibrary1 No. " + (i + 1);
                        DoBusiness(data);
                        Thread.Sleep(1000);

                        ++i;
                    }
                });

            _workThread.Start();

            return true;
        }

        public override bool Stop()
        {
            // Skips the abort when Stop is called before Start.
            if (_workThread != null)
                _workThread.Abort();

            return true;
        }
    }

    public class Processor : Component
    {
    }

    public class Dispatcher : Component
    {
    }
}
