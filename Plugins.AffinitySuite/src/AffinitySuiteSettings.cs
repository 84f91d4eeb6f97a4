namespace Plugins.AffinitySuite;

/// <summary>The process and product names that the Affinity applications report, and the type of their documents.</summary>
public static class AffinitySuiteSettings
{
    public const string DesignerProcessName = "Designer";
    public const string DesignerProduct = "Affinity Designer 2";

    public const string PhotoProcessName = "Photo";
    public const string PhotoProduct = "Affinity Photo 2";

    public const string PublisherProcessName = "Publisher";
    public const string PublisherProduct = "Affinity Publisher 2";

    public const string Affinity3ProcessName = "Affinity";
    public const string Affinity3Product = "Affinity";

    public const string DocumentType = "Document";
}
