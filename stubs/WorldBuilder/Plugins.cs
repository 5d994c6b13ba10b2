// Stand-in for the world-building host's plug-in interface and UI (WorldBuilder.*, Nuro.Popups), which can't
// be had here: the members that the plug-ins call. Windows, menus and popups are kept as plain objects and printed.
using System.Reflection;
using Nuro.Processes;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetLibrary;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace WorldBuilder.Core
{
    public interface IProject
    {
        string AssetPath { get; }
    }
}

namespace Nuro.Popups
{
    public class PopupSystem
    {
        public void ShowErrorPopup(string message) => Console.WriteLine("[error popup] " + message);
    }
}

namespace WorldBuilder.UI
{
    [Flags] public enum WindowStyles { Fixed = 1, Floating = 2 }
    public enum ContainerStyles { Image, AlignedHorizontalCentre, ThreeQuartersWidth, ExtraLargePadding }
    public enum LabelStyles { Header, SubHeader }
    public enum ButtonStyles { Default, Confirm }

    public class DropdownItem
    {
        public string Text { get; }
        public Action<DropdownItem> Action { get; }
        public DropdownItem(string text, Action<DropdownItem> action) { Text = text; Action = action; }
    }

    public class UIWindow
    {
        public static readonly List<UIWindow> OpenWindows = new List<UIWindow>();

        public IReferenceProvider ReferenceProvider { get; }
        public VisualElement Window { get; }
        public VisualElement Content { get; } = new VisualElement { name = "Content" };
        public VisualElement Footer { get; } = new VisualElement { name = "Footer" };
        public bool IsOpen => OpenWindows.Contains(this);
        private readonly VisualElement m_Parent;

        public UIWindow(IReferenceProvider referenceProvider, VisualElement parent, string transition, WindowStyles styles, string name)
        {
            ReferenceProvider = referenceProvider;
            m_Parent = parent;
            Window = new VisualElement { name = name };
            Window.Add(Content);
            Window.Add(Footer);
        }

        public void Open()
        {
            if (IsOpen) return;
            m_Parent.Add(Window);
            OpenWindows.Add(this);
            Console.WriteLine("[window] " + Window.name);
        }

        public void Close(string transition = null)
        {
            m_Parent.Remove(Window);
            OpenWindows.Remove(this);
        }
    }

    public interface IUITableEntry
    {
        enum SelectedStates { Deselected, Selected }
    }

    public interface IUITable
    {
        enum Selectability { None, Multiple }

        event Action<VisualElement, IUITableEntry.SelectedStates> onSelectionStatusChanged;
        void Add(List<string> entries, object data = null);
        void Clear();
        T[] GetAllSelectedDataAs<T>();
    }

    /// <summary>A table whose rows a click selects or deselects, unless it is not selectable.</summary>
    public class UITable : VisualElement, IUITable
    {
        private class Row : VisualElement
        {
            public List<string> Entries;
            public object Data;
            public bool Selected;
            public override string ToString() => (Selected ? "* " : "- ") + string.Join(" | ", Entries);
        }

        public event Action<VisualElement, IUITableEntry.SelectedStates> onSelectionStatusChanged;
        public IUITable.Selectability Selectable { get; }
        private readonly string[] m_Columns;

        public UITable(string[] columns, IUITable.Selectability selectable)
        {
            m_Columns = columns;
            Selectable = selectable;
        }

        public void Add(List<string> entries, object data = null) => Add(new Row { Entries = entries, Data = data });

        public T[] GetAllSelectedDataAs<T>() => Children.Cast<Row>().Where(r => r.Selected).Select(r => r.Data).OfType<T>().ToArray();

        public void Click(int rowIndex)
        {
            if (Selectable == IUITable.Selectability.None) return;
            var row = (Row)Children[rowIndex];
            row.Selected = !row.Selected;
            onSelectionStatusChanged?.Invoke(row, row.Selected ? IUITableEntry.SelectedStates.Selected : IUITableEntry.SelectedStates.Deselected);
        }

        public override string ToString() => "table " + string.Join(" | ", m_Columns);
    }
}

namespace WorldBuilder.Plugins.UI
{
    public interface IUIElementFactory
    {
        VisualElement CreateContainer(VisualElement parent, ContainerStyles style, string name = null) =>
            Add(parent, new VisualElement { name = name ?? style.ToString(), style = { backgroundImage = style == ContainerStyles.Image ? new StyleBackground(null) : null } });
        Label CreateLabel(VisualElement parent, string text, LabelStyles style) => Add(parent, new Label { text = text });
        Button CreateButton(VisualElement parent, string text, ButtonStyles style = ButtonStyles.Default) => Add(parent, new Button { text = text });
        IUITable CreateTable(VisualElement parent, string[] columns, int[] columnWidths, IUITable.Selectability selectable = IUITable.Selectability.Multiple) =>
            Add(parent, new UITable(columns, selectable));
        void CreateSpaceVertical(VisualElement parent, float height) { }
        void CreateSeperatorHorizontal(VisualElement parent) { }

        private static T Add<T>(VisualElement parent, T element) where T : VisualElement
        {
            parent.Add(element);
            return element;
        }
    }
}

namespace WorldBuilder.Plugins
{
    [Flags]
    public enum PluginFeatureFlags : long
    {
        IsLoginCreator = 1 << 0,
        IsStartScreenCombinedLogo = 1 << 1,
        IsAssetsProvider = 1 << 2,
        ProductLibrary = 1 << 3,
        RunProcess = 1 << 4,
    }

    public abstract class PluginBase
    {
        public abstract PluginFeatureFlags Features { get; }
        public IReferenceProvider ReferenceProvider { get; private set; }
        public Assembly Assembly { get; private set; }

        public void Initialize(IReferenceProvider referenceProvider, Assembly assembly)
        {
            ReferenceProvider = referenceProvider;
            Assembly = assembly;
        }

        public virtual void CreateSetupProcess() { }
    }

    public interface IAssetsProvider
    {
        void Refresh();
    }

    public interface IProductLibrary
    {
        Process CreateRefreshProcess();
    }

    public interface IWizard
    {
        string WizardName { get; }
        string WizardDescription { get; }
        bool VisibleInWizardList { get; }
        Process CreateRunProcess(VisualElement root, Action onCancel = null);
    }

    public interface IReferenceProvider
    {
        IUIElementFactory ElementFactory { get; }
        VisualElement StartUIRoot { get; }
        ProjectsScreenController ProjectsScreenController { get; }
        AssetManagerController AssetManagerController { get; }
        event Action<IProject> OnProjectLoaded;
        IProject Project { get; }
        ProgressScreen ProgressScreen { get; }
        AssetDatabase AssetDatabase { get; }
        AssetImportManager AssetImportManager { get; }
        ProductLibrary ProductLibrary { get; }
        Nuro.Popups.PopupSystem PopupSystem { get; }
    }

    public class ProjectsScreenController
    {
        public List<DropdownItem> ProfileMenuItems { get; } = new List<DropdownItem>();
    }

    public class AssetManagerController
    {
        public event Action OnRebuildUI;
        public VisualElement MenuContainer { get; } = new VisualElement { name = "Asset manager menu" };
        public VisualElement LibraryPageMenuContainer { get; } = new VisualElement { name = "Library page menu" };

        public void RebuildUI()
        {
            MenuContainer.Clear();
            LibraryPageMenuContainer.Clear();
            OnRebuildUI?.Invoke();
        }
    }

    public class ProgressScreen
    {
        public void Show(Process process) => Console.WriteLine("[progress] " + process.Name);
    }

    /// <summary>The host's product library: the products that the IProductLibrary plug-ins list.</summary>
    public class ProductLibrary
    {
        public List<AssetLibraryProduct> Products { get; } = new List<AssetLibraryProduct>();
        private readonly IEnumerable<IProductLibrary> m_Libraries;

        public ProductLibrary(IEnumerable<IProductLibrary> libraries) { m_Libraries = libraries; }

        public void AddLibraryProduct(AssetLibraryProduct product) => Products.Add(product);

        public void Refresh()
        {
            Products.Clear();
            foreach (IProductLibrary library in m_Libraries)
                library.CreateRefreshProcess().Start();
        }
    }
}
