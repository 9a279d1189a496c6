using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using ClassContract;

namespace DemoServiceProgram
{
    /// <summary>
    /// Manages component update from DLL.
    /// </summary>
    public sealed class ComponentManager
    {
        /// <summary>
        /// Private field ComponentConfiguration
        /// </summary>
        private ComponentConfigurationElement _componentConfig = null;
        /// <summary>
        /// PrivateField: FileSystemWatcher
        /// </summary>
        private FileSystemWatcher _fileSystemWatcher = null;
        /// <summary>
        /// One hash instance per manager; both the watcher callback and CreateInstance use it, one
        /// at a time under its lock, since the watcher can raise Changed on several threads at once.
        /// </summary>
        private MD5 _md5 = MD5.Create();
        private string _md5Value = null;
        /// <summary>
        /// Relative assembly names are watched and read in the directory of the assembly that
        /// called the constructor.
        /// </summary>
        private readonly string _defaultPath = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
        private byte[] _assemblyFileBytes = null;
        /// <summary>
        /// Updated event
        /// </summary>
        public event EventHandler<ComponentUpdatedEventArgs> Updated;
        /// <summary>
        /// Default constructor
        /// </summary>
        public ComponentManager()
        {
        }
        /// <summary>
        /// Component configuration
        /// </summary>
        public ComponentConfigurationElement ComponentConfiguration
        {
            get
            {
                return _componentConfig;
            }
            set
            {
                _componentConfig = value;
                if (_componentConfig != null)
                {
                    if (_fileSystemWatcher == null)
                    {
                        _fileSystemWatcher = new FileSystemWatcher();
                        _fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size;
                        _fileSystemWatcher.Changed += new FileSystemEventHandler(FileSystemWatcher_Changed);
                    }
                    // Events are paused while Path and Filter change; EnableMonitor must be set
                    // again to resume them.
                    _fileSystemWatcher.EnableRaisingEvents = false;
                    // A name with no directory part yields an empty string here, which falls back
                    // to the default directory.
                    _fileSystemWatcher.Path = Path.GetDirectoryName(_componentConfig.AssemblyName).Length > 0 ? Path.GetDirectoryName(_componentConfig.AssemblyName) : _defaultPath;
                    _fileSystemWatcher.Filter = Path.GetFileName(_componentConfig.AssemblyName);
                }
            }
        }
        /// <summary>
        /// Turn on or off monitor.
        /// </summary>
        public bool EnableMonitor
        {
            get
            {
                return _fileSystemWatcher == null ? false : _fileSystemWatcher.EnableRaisingEvents;
            }
            set
            {
                if (_fileSystemWatcher != null)
                {
                    _fileSystemWatcher.EnableRaisingEvents = value;
                }
                else
                {
                    throw new Exception("Set property [AssemblyName] before set [EnableMonitor].");
                }
            }
        }

        /// <summary>
        /// Event for watcher
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Argument</param>
        private void FileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                byte[] assemblyBytes = GetFileCoffBytes(Path.Combine(_fileSystemWatcher.Path, _fileSystemWatcher.Filter));
                //check md5
                byte[] md;
                lock (_md5) md = _md5.ComputeHash(assemblyBytes);
                string base64 = Convert.ToBase64String(md);
                // A write often raises several Changed events; comparing against the hash of the
                // last loaded bytes drops repeats with identical content.
                if (string.Compare(_md5Value, base64) == 0)
                {
                    return;//not changed. 
                }
                // Cached so CreateInstance loads exactly the bytes that were hashed here.
                _assemblyFileBytes = assemblyBytes;
                OnUpdated();
            }
            catch (System.IO.IOException)
            {
            }
        }

        /// <summary>
        /// Called when updated.
        /// </summary>
        private void OnUpdated()
        {
            if (Updated != null)
            {
                Updated(this, new ComponentUpdatedEventArgs(ComponentConfiguration));
            }
        }

        private byte[] GetFileCoffBytes(string fullname)
        {
            // FileShare.Read makes the read fail while a writer has the file open, instead of
            // reading a half-written library, yet lets the managers of one file read it together.
            using (FileStream file = new FileStream(fullname, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] buffer = new byte[file.Length];
                // Assumes one Read fills the buffer; lengths above int range would not fit.
                file.Read(buffer, 0, (int)file.Length);
                return buffer;
            }
        }
        /// <summary>
        /// Create instance from assembly.
        /// </summary>
        /// <param name="parameters">Constructor parameters</param>
        /// <returns>Component instance of target type</returns>
        public IComponent CreateInstance(params object[] parameters)
        {
            try
            {
                byte[] assemblyBytes = _assemblyFileBytes != null ? _assemblyFileBytes : GetFileCoffBytes(Path.Combine(_fileSystemWatcher.Path, _fileSystemWatcher.Filter));
                byte[] md;
                lock (_md5) md = _md5.ComputeHash(assemblyBytes);
                _md5Value = Convert.ToBase64String(md);
                // Loading from bytes leaves the file unlocked so it can be overwritten, though
                // each reload adds an assembly that stays in memory.
                Assembly assembly = Assembly.Load(assemblyBytes);
                Type type = assembly.GetType(_componentConfig.ClassName);
                if (type != null)
                {
                    // A type that does not implement IComponent yields null through the as-cast.
                    return Activator.CreateInstance(type, parameters) as IComponent;
                }
                else
                {
                    Console.WriteLine("Error when create instance of {0}", _componentConfig.ClassName);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return null;
        }
    }
}
