using Microsoft.Extensions.Logging;

namespace Plugins.AffinitySuite.Products.Affinity3;

public class Affinity3Retriever : AffinitySuiteProductRetriever
{
    public Affinity3Retriever(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    public override string ProcessName => AffinitySuiteSettings.Affinity3ProcessName;

    public override string Product => AffinitySuiteSettings.Affinity3Product;
}
