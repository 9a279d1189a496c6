using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using ClassContract;

namespace DemoServiceProgram.Tests
{
    /// <summary>
    /// Files in the test output folder, which is also the program's output folder.
    /// </summary>
    public static class Files
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The program's App.config, as the test project builds it.
        /// </summary>
        public const string ProgramConfig = "DemoServiceProgram.Tests.dll.config";

        public static ComponentSectionHandler Section(string configFile)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Folder, configFile) };
            return (ComponentSectionHandler)ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).GetSection("componentSection");
        }

        /// <summary>
        /// Polls for up to ten seconds.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Writes once no manager of this process is reading the file: Mono refuses a write that
        /// overlaps such a read as a sharing violation.
        /// </summary>
        public static void Write(string path, byte[] bytes)
        {
            if (!WaitFor(() => { try { File.WriteAllBytes(path, bytes); return true; } catch (IOException) { return false; } }))
            {
                throw new IOException("Cannot write " + path);
            }
        }
    }

    /// <summary>
    /// Runs Mediator.Init in an AppDomain of its own that reads the given configuration file, so
    /// the singleton, its file watchers and its threads go when the domain is unloaded.
    /// </summary>
    public sealed class IsolatedMediator : IDisposable
    {
        private readonly AppDomain _domain;

        public readonly MediatorProbe Probe;

        public IsolatedMediator(string configFile)
        {
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Files.Folder, ConfigurationFile = Path.Combine(Files.Folder, configFile) };
            _domain = AppDomain.CreateDomain(configFile, null, setup);
            Probe = (MediatorProbe)_domain.CreateInstanceAndUnwrap(typeof(MediatorProbe).Assembly.FullName, typeof(MediatorProbe).FullName);
            Probe.Init();
        }

        public void Dispose()
        {
            Probe.Stop();
            AppDomain.Unload(_domain);
        }
    }

    /// <summary>
    /// Lives in the isolated domain; takes the Mediator's lock to read its list between
    /// replacements.
    /// </summary>
    public class MediatorProbe : MarshalByRefObject
    {
        private readonly StringWriter _text = new StringWriter();
        private TextWriter _console;

        public void Init()
        {
            _console = TextWriter.Synchronized(_text);
            Console.SetOut(_console);
            Mediator.GetInstance().Init();
        }

        public string Output
        {
            get { lock (_console) return _text.ToString(); }
        }

        /// <summary>
        /// Each component as "Name@Assembly>Downstream,...", in list order.
        /// </summary>
        public string[] Chain()
        {
            Mediator mediator = Mediator.GetInstance();
            lock (mediator)
            {
                return mediator.ComponentList.Select(c => c.Name + "@" + c.GetType().Assembly.GetName().Name + ">"
                    + (c.DownstreamComponents == null ? "" : string.Join(",", c.DownstreamComponents.Select(d => d.Name)))).ToArray();
            }
        }

        /// <summary>
        /// The next data the named component raises AfterBusiness with, or null after five seconds.
        /// </summary>
        public string NextData(string name)
        {
            Mediator mediator = Mediator.GetInstance();
            IComponent component;
            lock (mediator)
            {
                component = mediator.ComponentList.Find(c => c.Name == name);
            }
            string data = null;
            ManualResetEvent handed = new ManualResetEvent(false);
            EventHandler<ComponentDataEventArgs> handler = (sender, e) => { data = (string)e.Data; handed.Set(); };
            component.AfterBusiness += handler;
            handed.WaitOne(5000);
            component.AfterBusiness -= handler;
            return data;
        }

        public void Stop()
        {
            Mediator mediator = Mediator.GetInstance();
            lock (mediator)
            {
                mediator.ComponentList.ForEach(c => c.Stop());
            }
        }
    }
}
