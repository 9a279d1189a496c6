/*
 * Integration tests run Mediator.Init inside IsolatedMediator, so each test gets its own
 * singleton, watchers and threads, which go on Dispose. They check the chain built from
 * configuration and its downstream links, that copying another library over the watched DLL
 * replaces every component, that identical or unloadable bytes leave the chain alone, and that
 * what cannot be created or linked is left out with console messages. Tests that overwrite
 * ClassLibrary1.dll restore its original bytes in finally through Files.Write, which retries while
 * the file is in use.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace DemoServiceProgram.Tests
{
    public class MediatorTests
    {
        [Fact]
        public void InitCreatesLinksAndStartsTheConfiguredChain()
        {
            // Started from another working folder, as a service is.
            string workingFolder = Environment.CurrentDirectory;
            // The chain below must still load from a working folder that does not hold the
            // libraries; the old folder is restored in finally.
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                using (IsolatedMediator mediator = new IsolatedMediator(Files.ProgramConfig))
                {
                    // Each entry reads Name@Assembly>Downstreams; Dispatcher has no downstream, so
                    // nothing follows its ">".
                    Assert.Equal(new[] { "Reader@ClassLibrary1>Processor", "Processor@ClassLibrary1>Dispatcher", "Dispatcher@ClassLibrary1>" }, mediator.Probe.Chain());
                    // StartsWith because the item number depends on how far the reader got before
                    // NextData subscribed.
                    Assert.StartsWith("Created MyObject in ClassLibrary1 No. ", mediator.Probe.NextData("Dispatcher"));
                }
            }
            finally
            {
                Environment.CurrentDirectory = workingFolder;
            }
        }

        [Fact]
        public void CopyingClassLibrary2OverTheWatchedLibraryReplacesEveryComponent()
        {
            string watched = Path.Combine(Files.Folder, "ClassLibrary1.dll");
            byte[] original = File.ReadAllBytes(watched);
            try
            {
                using (IsolatedMediator mediator = new IsolatedMediator(Files.ProgramConfig))
                {
                    File.Copy(Path.Combine(Files.Folder, "ClassLibrary2.dll"), watched, true);

                    // WaitFor polls up to ten seconds; the probe's console output becomes the
                    // failure message.
                    Assert.True(Files.WaitFor(() => mediator.Probe.Chain().All(c => c.Contains("@ClassLibrary2>"))), mediator.Probe.Output);
                    // Sorted before comparing, so the order in which replacements land in the list
                    // is not asserted.
                    Assert.Equal(new[] { "Dispatcher@ClassLibrary2>", "Processor@ClassLibrary2>Dispatcher", "Reader@ClassLibrary2>Processor" }, mediator.Probe.Chain().OrderBy(c => c));
                    Assert.Contains("Created MyObject in ClassLibrary2 No. ", mediator.Probe.NextData("Dispatcher"));
                }
            }
            finally
            {
                Files.Write(watched, original);
            }
        }

        [Fact]
        public void OnlyChangedBytesThatLoadReplaceComponents()
        {
            string watched = Path.Combine(Files.Folder, "ClassLibrary1.dll");
            byte[] original = File.ReadAllBytes(watched);
            try
            {
                using (IsolatedMediator mediator = new IsolatedMediator(Files.ProgramConfig))
                {
                    string[] chain = mediator.Probe.Chain();

                    // Rewriting identical bytes raises a file change; two seconds give the watcher
                    // time to react, and no update message is expected.
                    File.WriteAllBytes(watched, original);
                    Thread.Sleep(2000);
                    Assert.DoesNotContain("Update component", mediator.Probe.Output);

                    // Three bytes are not a loadable assembly, so re-creating Reader must fail.
                    Files.Write(watched, new byte[] { 1, 2, 3 });
                    Assert.True(Files.WaitFor(() => mediator.Probe.Output.Contains("Error when re-create component Reader")), mediator.Probe.Output);
                    // After the failed load the chain is the same and data still flows from
                    // ClassLibrary1.
                    Assert.Equal(chain, mediator.Probe.Chain());
                    Assert.Contains("Created MyObject in ClassLibrary1 No. ", mediator.Probe.NextData("Dispatcher"));
                }
            }
            finally
            {
                Files.Write(watched, original);
            }
        }

        [Fact]
        public void InitLeavesOutWhatItCannotLoadOrLink()
        {
            using (IsolatedMediator mediator = new IsolatedMediator("rules.config"))
            {
                // Ghost and Missing are not created, Processor keeps only Dispatcher as downstream
                // after dropping Nowhere and itself, and Reader is absent.
                Assert.Equal(new[] { "Processor@ClassLibrary1>Dispatcher", "Dispatcher@ClassLibrary1>" }, mediator.Probe.Chain());
                string output = mediator.Probe.Output;
                Assert.Contains("Cannot find next business class: Nowhere", output);
                Assert.Contains("Removed self [Processor] from downstreams", output);
                Assert.Contains("Error to create component: Ghost", output);
                Assert.Contains("Error to create component: Missing", output);
                Assert.Contains("Started: Dispatcher", output);
            }
        }
    }
}
