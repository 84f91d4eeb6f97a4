using Microsoft.Extensions.Logging;

namespace Plugins.AffinitySuite.Products.Publisher;

public class AffinityPublisher2Retriever : AffinitySuiteProductRetriever
{
    public AffinityPublisher2Retriever(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    public override string ProcessName => AffinitySuiteSettings.PublisherProcessName;

    public override string Product => AffinitySuiteSettings.PublisherProduct;
}
