// Stands in for ArcGIS Pro's add-in framework (the host program): only the members the add-in calls.
using System.IO;
using System.Windows.Input;
using System.Xml.Linq;
using ArcGIS.Desktop.Framework.Contracts;

namespace ArcGIS.Desktop.Framework
{
    public static class FrameworkApplication
    {
        private static readonly Dictionary<string, Module> modules = new();
        private static readonly Dictionary<string, PlugInWrapper> wrappers = new();

        public static ApplicationState State { get; } = new();

        /// <summary>
        /// Creates, once, the module class that Config.daml in the application's base folder
        /// declares under this id, from the default assembly it names, and initializes it.
        /// </summary>
        public static Module FindModule(string id)
        {
            if (modules.TryGetValue(id, out var module))
                return module;
            var daml = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Config.daml"));
            string className = daml.Descendants()
                .First(e => e.Name.LocalName == "insertModule" && (string)e.Attribute("id") == id)
                .Attribute("className").Value;
            var assembly = System.Reflection.Assembly.LoadFrom(
                Path.Combine(AppContext.BaseDirectory, (string)daml.Root.Attribute("defaultAssembly")));
            Type type = assembly.GetType(className, throwOnError: true);
            module = (Module)Activator.CreateInstance(type, nonPublic: true);
            modules[id] = module;
            module.Initialize();
            return module;
        }

        public static PlugInWrapper GetPlugInWrapper(string id, bool create)
        {
            if (!wrappers.TryGetValue(id, out var wrapper) && create)
                wrappers[id] = wrapper = new PlugInWrapper();
            return wrapper;
        }
    }

    /// <summary>The conditions currently active.</summary>
    public sealed class ApplicationState
    {
        private readonly HashSet<string> active = new();

        public void Activate(string condition) => active.Add(condition);

        public void Deactivate(string condition) => active.Remove(condition);
    }

    /// <summary>A control declared in Config.daml, as the add-in sees it.</summary>
    public sealed class PlugInWrapper
    {
        public string Caption { get; set; }
        public string Tooltip { get; set; }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => canExecute();

        public void Execute(object parameter) => execute();
    }
}

namespace ArcGIS.Desktop.Framework.Threading.Tasks
{
    /// <summary>The add-in imports this namespace but calls nothing in it.</summary>
    internal static class Unused
    {
    }
}

namespace ArcGIS.Desktop.Framework.Dialogs
{
    public static class MessageBox
    {
        public static System.Windows.MessageBoxResult Show(string messageText, string caption)
            => System.Windows.MessageBox.Show(messageText, caption);
    }
}

namespace ArcGIS.Desktop.Core.Geoprocessing
{
    public static class Geoprocessing
    {
        /// <summary>Reports the tool whose dialog the host would open.</summary>
        public static Task OpenToolDialogAsync(string toolPath)
        {
            Console.WriteLine("Open tool dialog: " + toolPath);
            return Task.CompletedTask;
        }
    }
}
