using Microsoft.Extensions.Logging;

namespace Plugins.AffinitySuite.Products.Photo;

public class AffinityPhoto2Retriever : AffinitySuiteProductRetriever
{
    public AffinityPhoto2Retriever(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    public override string ProcessName => AffinitySuiteSettings.PhotoProcessName;
    public override string Product => AffinitySuiteSettings.PhotoProduct;
}
