using System.Text;
using ManicTime.Client.Tracker.Win;

namespace ManicTime.Client.Plugins.Brave;
static class Helpers
{
    public static bool IsApplicationSupported(string processName)
    {
        if(string.Equals(processName, "brave", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        return false;
    }
    public static Uri ParseUrl(string str)
    {
        if (str == null)
        {
            return null;
        }

        Uri uri;
        try
        {
            if (Uri.TryCreate(str, UriKind.Absolute, out uri) && 
                !string.IsNullOrEmpty(uri.Host))
            {
                return uri;
            }
            else if (str.Contains(".") || str.Contains("/") || str.Contains("\\"))
            {
                if (Uri.TryCreate("https://" + str, UriKind.Absolute, out uri))
                {
                    return uri;
                }
            }
            
        }
        catch
        {
            return null;
        }

        return uri;
    }

    public static string GetWindowText(nint handle)
    {
        StringBuilder text = new StringBuilder(WindowsFunctions.GetWindowTextLength(handle) + 1);
        if (WindowsFunctions.GetWindowText(handle, text, text.Capacity) > 0)
            return text.ToString();

        return null;
    }
}
