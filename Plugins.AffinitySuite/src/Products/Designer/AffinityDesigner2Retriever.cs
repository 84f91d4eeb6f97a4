using Microsoft.Extensions.Logging;

namespace Plugins.AffinitySuite.Products.Designer;

public class AffinityDesigner2Retriever : AffinitySuiteProductRetriever
{
    public AffinityDesigner2Retriever(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    public override string ProcessName => AffinitySuiteSettings.DesignerProcessName;

    public override string Product => AffinitySuiteSettings.DesignerProduct;
}
