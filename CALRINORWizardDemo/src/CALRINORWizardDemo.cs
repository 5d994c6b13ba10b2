using System;
using UnityEngine;
using WorldBuilder.UI;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using Nuro.Processes;
using Nuro.Popups;

/// <summary>
/// Wizard plugin whose run process opens the demo window; the host's onCancel is passed through and
/// called once that window closes.
/// </summary>
public class CALRINORWizardDemo : PluginBase, IWizard
{
    public override PluginFeatureFlags Features => PluginFeatureFlags.RunProcess;

    // IWizard, provides info for add wizard dropdown in the world manifest
    public string WizardName => "CALRINOR_WizardDemo";
    public string WizardDescription => "This is a Wizard Demo Plugin for CALRINOR.";
    public bool VisibleInWizardList => true;//Set as true to have this displayed in the wizard dropdown list.

    // Triggered when a wizard is selected in the world manifest for this asset 
    public Process CreateRunProcess(VisualElement root, Action onCancel = null)
    {
        // ReferenceProvider is handed on so the window can reach the element factory and popup
        // system.
        return new CALRINORWizardDemoProcess(ReferenceProvider, root, onCancel);
    }
}
