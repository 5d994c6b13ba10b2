/*
 * Shows a wizard window that lists the user's purchased products and, when a single product row is
 * selected, fills a second table with that product's files and images. The process opens the
 * window, stays suspended until it closes, then invokes the cancel callback. The window builds its
 * layout in its constructor and starts a backend process that fetches purchased items. Each
 * returned item becomes a product row that carries the item itself as row data, so the files table
 * is filled from the selected row without another backend call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.UI;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using Nuro.Processes;
using Nuro.Popups;

public class CALRINORWizardDemoProcess : Process
{
    #region Members
    private Action m_OnCancel;

    private IReferenceProvider m_ReferenceProvider = null;
    private VisualElement m_Parent = null;
    #endregion
    #region Constructors
    public CALRINORWizardDemoProcess(IReferenceProvider referenceProvider, VisualElement parent, Action onCancel) : base(null)
    {
        m_ReferenceProvider = referenceProvider;
        m_Parent = parent;
        m_OnCancel = onCancel;
    }
    #endregion

    /// <summary>
    /// The callback runs once the window reports it is closed, however it was closed, and a null
    /// callback is skipped; the process ends after that.
    /// </summary>
    protected override IEnumerator ProcessFunc()
    {
        UIWindow window = new CALRINORWizardDemoWindow(m_ReferenceProvider, m_Parent);
        window.Open();
        // WaitWhile re-checks IsOpen every frame, so the coroutine stays suspended for as long as
        // the window is shown.
        yield return new WaitWhile(() => window.IsOpen);
        m_OnCancel?.Invoke();
    }
}

public class CALRINORWizardDemoWindow : UIWindow
{
    #region Members
    private IUITable m_ProductsTable = null;
    private IUITable m_FilesTable = null;
    #endregion
    #region IUIWindow

    public CALRINORWizardDemoWindow(IReferenceProvider referenceProvider, VisualElement parent) : base(referenceProvider, parent, "bottom-side-transition", WorldBuilder.UI.WindowStyles.Fixed | WorldBuilder.UI.WindowStyles.Floating, "CALRINOR_WizardDemoWindow")
    {
        var elementFactory = referenceProvider.ElementFactory;
        // The fixed width gives the two side-by-side tables room for their column widths.
        Window.style.width = 1400;

        CreateTopSectionUI(elementFactory);

        //------ Seperator -----//
        elementFactory.CreateSpaceVertical(Content, 10);
        elementFactory.CreateSeperatorHorizontal(Content);
        elementFactory.CreateSpaceVertical(Content, 10);

        CreatePurchasedProductsSection(elementFactory);

        CreateFooter(elementFactory);
    }
    private void CreateTopSectionUI(WorldBuilder.Plugins.UI.IUIElementFactory elementFactory)
    {
        var headerLine = elementFactory.CreateContainer(Content, WorldBuilder.UI.ContainerStyles.AlignedHorizontalCentre);
        elementFactory.CreateLabel(headerLine, "Wizard Demo", WorldBuilder.UI.LabelStyles.Header);
        return;
    }

    private void CreateFooter(WorldBuilder.Plugins.UI.IUIElementFactory elementFactory)
    {
        var line = elementFactory.CreateContainer(Footer, WorldBuilder.UI.ContainerStyles.AlignedHorizontalCentre);
        var confirmButton = elementFactory.CreateButton(line, "Close", ButtonStyles.Confirm);
        confirmButton.clicked += () => Close("bottom-side-transition");
        return;
    }

    private void CreatePurchasedProductsSection(WorldBuilder.Plugins.UI.IUIElementFactory elementFactory)
    {
        VisualElement productsAndFilesContainer = elementFactory.CreateContainer(Content, ContainerStyles.AlignedHorizontalCentre);
        // A fixed height stops the row containers from growing with the number of table rows.
        productsAndFilesContainer.style.height = 500f;

        VisualElement productsContainer = elementFactory.CreateContainer(productsAndFilesContainer, ContainerStyles.ThreeQuartersWidth);

        elementFactory.CreateLabel(productsContainer, "Purchased Products", LabelStyles.SubHeader);

        VisualElement filesContainer = elementFactory.CreateContainer(productsAndFilesContainer, ContainerStyles.ExtraLargePadding);
        elementFactory.CreateLabel(filesContainer, "Files and Images", LabelStyles.SubHeader);

        //-------- PRODUCT TABLE ---------//  
        string[] productColumns = { "Product Name", "Product GUID" };
        int[] productColumnWidths = { 300, 0 };
        m_ProductsTable = elementFactory.CreateTable(productsContainer, productColumns, productColumnWidths);

        //-------- FILES TABLE ---------//  
        string[] fileColumns = { "Original File Name", "File Type", "File GUID" };
        int[] fileColumnWidths = { 300, 100, 200 };
        // The files table has selection turned off, because its rows only display data and carry
        // no data object.
        m_FilesTable = elementFactory.CreateTable(filesContainer, fileColumns, fileColumnWidths, selectable: IUITable.Selectability.None);

        // The fetch starts only after both tables are assigned, because its completion handler
        // writes rows into m_ProductsTable.
        GetProducts();
        return;
    }

    private void GetProducts()
    {
        EllaRa.BackendCalls.CALRINORPurchasedItemsProcess getProductsProcess = new EllaRa.BackendCalls.CALRINORPurchasedItemsProcess("Demo Wizard - Get Products Process");
        // On success, each OrderItem becomes one product row. On any other status, an error popup
        // is shown and the product table stays empty.
        getProductsProcess.onFinished += (Process.ProcessStatus status) =>
        {
            if (status == Process.ProcessStatus.Success)
            {
                foreach (EllaRa.BackendCalls.CALRINORPurchasedItemsProcess.OrderItem product in getProductsProcess.OrderItems)
                {
                    AddProduct(product);
                }
            }
            else
            {
                ReferenceProvider.PopupSystem.ShowErrorPopup("Failed to access products.");
            }
        };
        // The handler is attached before Start, so a completion is not missed.
        getProductsProcess.Start();

        return;
    }

    private void AddProduct(EllaRa.BackendCalls.CALRINORPurchasedItemsProcess.OrderItem product)
    {
        //add purchased products to products table
        List<string> lineEntries = new List<string>() { product.name, product.productGuid };
        // The product object is stored as the row's data, so ProductTableLineClicked can read it
        // back with GetAllSelectedDataAs.
        m_ProductsTable.Add(lineEntries, product);
        // AddProduct runs once per product, so removing the handler before adding it keeps exactly
        // one subscription. With three products, each selection change still calls the handler
        // once, not three times.
        m_ProductsTable.onSelectionStatusChanged -= ProductTableLineClicked;
        m_ProductsTable.onSelectionStatusChanged += ProductTableLineClicked;
        return;
    }

    private void ProductTableLineClicked(VisualElement tableLine, WorldBuilder.UI.IUITableEntry.SelectedStates clickStatus)
    {
        if (tableLine == null)
        {
            return;
        }

        // Deselection does nothing, so the files table keeps showing the last product's files.
        if (clickStatus == WorldBuilder.UI.IUITableEntry.SelectedStates.Selected)
        {
            //display associated files and images on table
            EllaRa.BackendCalls.CALRINORPurchasedItemsProcess.OrderItem[] allSelectedRows = m_ProductsTable.GetAllSelectedDataAs<EllaRa.BackendCalls.CALRINORPurchasedItemsProcess.OrderItem>();
            // Exactly one selected row is required. If two rows were selected, the error popup is
            // shown and the files table is left unchanged.
            if (allSelectedRows != null && allSelectedRows.Length == 1)
                UpdateFilesTable(allSelectedRows[0]);
            else
            {
                ReferenceProvider.PopupSystem.ShowErrorPopup("Failed to display product files.");
            }
        }
        return;
    }

    private void UpdateFilesTable(EllaRa.BackendCalls.CALRINORPurchasedItemsProcess.OrderItem product)
    {
        // Clearing first removes the previous product's rows. Files are then listed before images,
        // each as name, type and GUID, and a null list is simply skipped.
        m_FilesTable.Clear();

        if (product.files != null)
        {
            foreach (var file in product.files)
            {
                List<string> lineEntries = new List<string>() { file.originalFilename, file.fileType.ToString(), file.guid };
                m_FilesTable.Add(lineEntries);
            }
        }
        if (product.images != null)
        {
            foreach (var image in product.images)
            {
                List<string> lineEntries = new List<string>() { image.originalFilename, image.fileType.ToString(), image.guid };
                m_FilesTable.Add(lineEntries);
            }
        }
        return;
    }
    #endregion
}
