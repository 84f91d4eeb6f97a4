using Plugins.Common;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using System.IO;
using UIAComWrapper;

namespace Plugins.AffinitySuite.Products;

public abstract class AffinitySuiteProductRetriever : IDocumentRetreiver
{
    private readonly AutomationPath _documentNamePath;

    public abstract string ProcessName { get; }

    public abstract string Product { get; }

    protected AffinitySuiteProductRetriever(ILoggerFactory loggerFactory)
    {
        // Defines path to the UI element that contains document name
        _documentNamePath = new AutomationPath([
            new AutomationNodeRule(ControlType.Tab, null),
            new AutomationNodeRule(ControlType.TabItem, HasSelectedItemWithHelpText)
        ],
        loggerFactory.CreateLogger<AffinitySuiteProductRetriever>(),
        false);
    }

    public DocumentInfo GetDocument(ApplicationInfo application)
    {
        if (!CanProcessApplication(application))
        {
            return null;
        }

        string documentName = _documentNamePath.GetHelpTextValue(application.WindowHandle);
        return new DocumentInfo
        {
            DocumentGroupName = Path.GetFileName(documentName),
            DocumentName = documentName,
            DocumentType = AffinitySuiteSettings.DocumentType
        };
    }

    private bool CanProcessApplication(ApplicationInfo application)
    {
        return application.ProcessName.EqualsIgnoringCase(ProcessName)
            && application.Product.EqualsIgnoringCase(Product);
    }

    /// <summary>
    /// Detects if UIA element is selected and that it has HelpText property set
    /// </summary>
    private static bool HasSelectedItemWithHelpText(AutomationElement element)
    {
        if (element.TryGetCurrentPattern(SelectionItemPattern.Pattern, out var pattern))
        {
            if (pattern is SelectionItemPattern selectionItemPattern)
            {
                return selectionItemPattern.Current.IsSelected
                    && !string.IsNullOrEmpty(element.Current.HelpText);
            }
        }

        return false;
    }

}
