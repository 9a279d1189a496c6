/*
 * Unit tests for one Component and for ComponentManager, reading configuration sections from files
 * in the test output folder through Files.Section. They check that DoBusiness hands its data to
 * AfterBusiness handlers, how absent attributes read, that CreateInstance returns null for an
 * unknown class or file, and that a Reader keeps raising numbered items until stopped.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using ClassContract;
using Xunit;

namespace DemoServiceProgram.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void DoBusinessRaisesAfterBusinessWithTheSameData()
        {
            Component component = new Component();
            object data = new object();
            object handed = null;
            // The handler keeps e.Data so Assert.Same can check that the very object passed to
            // DoBusiness reached it.
            component.AfterBusiness += (sender, e) => handed = e.Data;

            Assert.True(component.DoBusiness(data));
            Assert.Same(data, handed);
        }

        [Fact]
        public void AbsentAttributesReadAsUpgradableWithNoDownstreams()
        {
            // The Dispatcher entry in rules.config leaves out both attributes, so this reads their
            // defaults.
            ComponentConfigurationElement dispatcher = Files.Section("rules.config").Components["Dispatcher"];

            Assert.True(dispatcher.IsUpgradable);
            Assert.Null(dispatcher.Downstreams);
        }

        [Fact]
        public void CreateInstanceReturnsNullWhenTheClassOrTheFileIsMissing()
        {
            ComponentConfigurationElementCollection components = Files.Section("rules.config").Components;
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Swapped so the error text CreateInstance writes to the console can be asserted.
            Console.SetOut(output);
            try
            {
                Assert.Null(new ComponentManager { ComponentConfiguration = components["Ghost"] }.CreateInstance());
                Assert.Contains("Error when create instance of ClassLibrary1.Ghost", output.ToString());
                Assert.Null(new ComponentManager { ComponentConfiguration = components["Missing"] }.CreateInstance());
            }
            finally
            {
                // Restored in finally so a failing assert does not leave later tests writing into
                // the StringWriter.
                Console.SetOut(console);
            }
        }

        [Fact]
        public void CreateInstanceReadsALibraryThatAnotherManagerIsReading()
        {
            ComponentManager manager = new ComponentManager { ComponentConfiguration = Files.Section(Files.ProgramConfig).Components["Processor"] };
            // The library stays open for reading while CreateInstance loads it, so loading must
            // tolerate another open handle.
            using (File.OpenRead(Path.Combine(Files.Folder, "ClassLibrary1.dll")))
            {
                Assert.NotNull(manager.CreateInstance());
            }
        }

        [Fact]
        public void EnableMonitorBeforeComponentConfigurationThrows()
        {
            // Assert.Throws matches the exact type, so a subclass of Exception would fail this
            // test.
            Assert.Throws<Exception>(() => new ComponentManager().EnableMonitor = true);
        }

        [Fact]
        public void ReaderHandsOnNumberedItemsUntilStopped()
        {
            ComponentManager manager = new ComponentManager { ComponentConfiguration = Files.Section(Files.ProgramConfig).Components["Reader"] };
            // Stopping an instance that was never started is expected to return true.
            Assert.True(manager.CreateInstance().Stop());

            IComponent reader = manager.CreateInstance();
            BlockingCollection<object> handed = new BlockingCollection<object>();
            reader.AfterBusiness += (sender, e) => handed.Add(e.Data);
            reader.Start();
            // The thread-safe collection lets the test wait up to 5000 ms for the first item.
            Assert.True(handed.TryTake(out object first, 5000));
            Assert.Equal("Created MyObject in ClassLibrary1 No. 1", first);

            reader.Stop();
            // The pause lets any item already in flight land before counting; an unchanged count
            // after 1500 ms more means nothing was raised after Stop.
            Thread.Sleep(100);
            int count = handed.Count;
            Thread.Sleep(1500);
            Assert.Equal(count, handed.Count);
        }
    }
}
