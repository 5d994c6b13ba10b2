// Stand-in for the world-building host program, which can't be had here: it loads the plug-in assemblies,
// creates their plug-ins, hands them the reference provider, pumps the processes and prints what it would show.
using System.Reflection;
using Nuro.Popups;
using Nuro.Processes;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace WorldBuilder
{
    public class Host : IReferenceProvider
    {
        private class ElementFactoryImpl : IUIElementFactory { }

        public List<PluginBase> Plugins { get; } = new List<PluginBase>();
        public VisualElement Root { get; } = new VisualElement { name = "Host" };
        public VisualElement WizardRoot { get; } = new VisualElement { name = "Wizard" };

        public IUIElementFactory ElementFactory { get; } = new ElementFactoryImpl();
        public VisualElement StartUIRoot { get; } = new VisualElement { name = "Start UI" };
        public ProjectsScreenController ProjectsScreenController { get; } = new ProjectsScreenController();
        public AssetManagerController AssetManagerController { get; } = new AssetManagerController();
        public event Action<IProject> OnProjectLoaded;
        public IProject Project { get; private set; }
        public ProgressScreen ProgressScreen { get; } = new ProgressScreen();
        public AssetDatabase AssetDatabase { get; } = new AssetDatabase();
        public AssetImportManager AssetImportManager { get; }
        public ProductLibrary ProductLibrary { get; }
        public PopupSystem PopupSystem { get; } = new PopupSystem();

        public Host()
        {
            AssetImportManager = new AssetImportManager(this);
            ProductLibrary = new ProductLibrary(Plugins.OfType<IProductLibrary>());
            Root.Add(StartUIRoot);
            Root.Add(AssetManagerController.MenuContainer);
            Root.Add(AssetManagerController.LibraryPageMenuContainer);
            Root.Add(WizardRoot);
        }

        /// <summary>Creates every non-abstract plug-in type of the named assemblies and runs their setup.</summary>
        public void Load(params string[] assemblyNames)
        {
            foreach (Assembly assembly in assemblyNames.Select(Assembly.Load))
            {
                foreach (Type type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(PluginBase)) && !t.IsAbstract))
                {
                    var plugin = (PluginBase)Activator.CreateInstance(type, nonPublic: true);
                    plugin.Initialize(this, assembly);
                    Plugins.Add(plugin);
                }
            }
            foreach (PluginBase plugin in Plugins)
                plugin.CreateSetupProcess();
            Process.Pump();
        }

        public void OpenProject(string folder)
        {
            Directory.CreateDirectory(folder);
            Project = new Project(folder);
            OnProjectLoaded?.Invoke(Project);
        }

        public T OpenWindow<T>() where T : UIWindow => UIWindow.OpenWindows.OfType<T>().LastOrDefault(w => w.ReferenceProvider == this);

        /// <summary>Presses the button, else the profile menu item, with that text.</summary>
        public bool Click(string text)
        {
            Button button = Root.Descendants().OfType<Button>().FirstOrDefault(b => b.text == text);
            DropdownItem item = ProjectsScreenController.ProfileMenuItems.FirstOrDefault(i => i.Text == text);
            if (button != null)
                button.Click();
            else
                item?.Action(item);
            return button != null || item != null;
        }

        public IEnumerable<IWizard> Wizards => Plugins.OfType<IWizard>().Where(w => w.VisibleInWizardList);

        public void RunWizard(string name, Action onCancel) =>
            Wizards.First(w => w.WizardName == name).CreateRunProcess(WizardRoot, onCancel).Start();

        /// <summary>Clicks row N of the first selectable table on screen.</summary>
        public void Select(int row) =>
            Root.Descendants().OfType<UITable>().First(t => t.Selectable != IUITable.Selectability.None).Click(row);

        public void PrintUI()
        {
            Print(Root, "");
            Console.WriteLine("Profile menu: " + string.Join(", ", ProjectsScreenController.ProfileMenuItems.Select(i => i.Text)));
        }

        private static void Print(VisualElement element, string indent)
        {
            Console.WriteLine(indent + element);
            foreach (VisualElement child in element.Children)
                Print(child, indent + "  ");
        }
    }
}
