/*
 * Reads the address-bar text of a Brave window through UI Automation and turns it into a web-site
 * document. The constructor builds one fixed path of four nested panes, a group and an edit
 * control, which both methods reuse. TestRules only checks that the path resolves for a window,
 * while GetDocumentFromProcess reads the edit's text, parses it as a URL, and reports the host as
 * the group and the whole URL as the name.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System.Text.RegularExpressions;
using UIAComWrapper;
using Microsoft.Extensions.Logging;
using Plugins.Common;

namespace ManicTime.Client.Plugins.Brave;
public class Brave88Automation : IAutomationDocumentRetreiver
{

    private readonly AutomationPath path;
    private ILogger<Brave88Automation> log;

    public Brave88Automation(ILoggerFactory loggerFactory)
    {
        log = loggerFactory.CreateLogger<Brave88Automation>();
        
        // Each rule matches by control type only, since none of them passes an element test.
        path = new AutomationPath(
            [
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Group, null),
                new AutomationNodeRule(ControlType.Edit, null)
            ], log, true);
    }

    public bool TestRules(nint windowHandle)
    {
        log.LogDebug("TestRules called.");
        return path.TestPath(windowHandle);
    }

    public DocumentInfo GetDocumentFromProcess(nint windowHandle)
    {
        var url = Helpers.ParseUrl(path.GetTextValue(windowHandle));
        // Text that does not parse to a URL gives null, so no document is reported for the window.
        if (url != null)
        {
            return new DocumentInfo()
            {
                DocumentGroupName = url.Host,
                DocumentName = url.ToString(),
                DocumentType = "Web Site"
            };
        }

        return null;
    }
}
