/*
 * Builds and starts all components, then waits for a key press.
 */
using System;

namespace DemoServiceProgram
{
    class Program
    {
        static void Main(string[] args)
        {
            Mediator.GetInstance().Init();
            Console.ReadKey();
        }
    }
}
