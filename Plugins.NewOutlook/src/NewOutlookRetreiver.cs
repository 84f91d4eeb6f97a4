using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared;
using UIAComWrapper;

namespace Plugins.NewOutlook;

/// <summary>
/// Retrieves the current email document from the modern Outlook UI via UI Automation (UIA).
/// It uses AutomationIds (MSG_..._SUBJECT, MSG_..._FROM) instead of window titles or button text.
/// </summary>
public class NewOutlookRetreiver : DocumentRetreiverBase
{
    private const string MessagePrefix = "MSG_";
    private const string SubjectSuffix = "_SUBJECT";
    private const string FromSuffix = "_FROM";

    private readonly LruCache<nint, AutomationElement> _cache;

    public NewOutlookRetreiver()
    {
        _cache = new LruCache<nint, AutomationElement>(null, TimeSpan.FromMinutes(5), null, null, null, false);
    }

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        return string.Equals(application.ProcessName, "olk", StringComparison.OrdinalIgnoreCase);
    }

    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
    {
        try
        {
            return TryGetDocument(application.WindowHandle);
        }
        catch (ElementNotAvailableException)
        {
            _cache.Remove(application.WindowHandle);
            return TryGetDocument(application.WindowHandle);
        }
    }

    private DocumentInfo? TryGetDocument(nint windowHandle)
    {
        var root = GetAutomationElement(windowHandle);
        if (root == null)
        {
            return null;
        }

        string? subject = null;
        string? subjectId = null;
        var fromDict = new Dictionary<string, string>();  // conversationId -> display name

        foreach (AutomationElement element in GetChildren(root))
        {
            var automationId = element.Cached.AutomationId;

            if (string.IsNullOrEmpty(automationId))
            {
                continue;
            }

            if (!automationId.StartsWith(MessagePrefix, StringComparison.Ordinal))
            {
                continue;
            }

            // Subject: remember the first subject and the conversation ID it belongs to
            if (automationId.EndsWith(SubjectSuffix, StringComparison.Ordinal))
            {
                if (element.Cached.ControlType == ControlType.Edit)
                {
                    return GetMeetingInfo(element);
                }
                else if (subject == null)
                {
                    subject = element.Cached.Name;
                    subjectId = automationId.Substring(MessagePrefix.Length, automationId.Length - SubjectSuffix.Length - MessagePrefix.Length);
                }
            }
            // From: extract the conversation ID from the AutomationId and pair it with the display name
            else if (automationId.EndsWith(FromSuffix, StringComparison.Ordinal))
            {
                var convId = automationId.Substring(MessagePrefix.Length, automationId.Length - FromSuffix.Length - MessagePrefix.Length);
                fromDict.TryAdd(convId, ParseDisplayName(element.Cached.Name));
            }

            // Once the sender of the subject's conversation is known, stop searching
            if (subjectId != null && fromDict.ContainsKey(subjectId))
            {
                break;
            }
        }

        if (subject == null)
        {
            return null;
        }

        var from = subjectId != null ? fromDict.GetValueOrDefault(subjectId) : null;

        var documentName = from != null
            ? Translation.Current["Document.From"] + " " + from + ", " + Translation.Current["Document.Subject"] + " " + subject
            : Translation.Current["Document.Subject"] + " " + subject;

        return new DocumentInfo
        {
            DocumentGroupName = Translation.Current["Document.EmailSubject"],
            DocumentName = documentName,
            DocumentType = "Email subject",
        };
    }

    private static DocumentInfo GetMeetingInfo(AutomationElement element)
    {
        var value = element.GetCachedPropertyValue(ValuePattern.ValueProperty) as string;
        return new DocumentInfo
        {
            DocumentGroupName = Translation.Current["Document.Meeting"],
            DocumentName = Translation.Current["Document.Title"] + " " + value,
            DocumentType = "Calendar event",
        };
    }

    private static AutomationElementCollection GetChildren(AutomationElement root)
    {
        var cache = new CacheRequest();
        cache.Add(AutomationElement.ControlTypeProperty);
        cache.Add(AutomationElement.AutomationIdProperty);
        cache.Add(AutomationElement.NameProperty);
        cache.Add(ValuePattern.ValueProperty);
        cache.AutomationElementMode = AutomationElementMode.None;
        using (cache.Activate())
        {
            var conditions = new OrCondition(
                new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Text),
                new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit));
            return root.FindAll(TreeScope.Descendants, conditions);
        }
    }

    private AutomationElement? GetAutomationElement(nint windowHandle)
    {
        if (_cache.TryGetValue(windowHandle, out var cachedElement))
        {
            return cachedElement;
        }

        var element = AutomationElement.FromHandle(windowHandle);
        if (element == null)
        {
            return null;
        }

        var documentCondition = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Document);
        var foundElement = element.FindFirst(TreeScope.Descendants, documentCondition);
        if (foundElement != null)
        {
            _cache[windowHandle] = foundElement;
        }
        return foundElement;
    }

    private static readonly char[] Separators = [';', ','];

    private static string? ParseDisplayName(string? name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        var idx = name.IndexOfAny(Separators);
        var display = idx >= 0 ? name.Substring(idx + 1).TrimStart() : name;
        return display.Length > 0 ? display : null;
    }
}
