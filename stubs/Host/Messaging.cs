// Stand-in for the host application's timeline store and its server repositories.
namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    using Finkit.ManicTime.Plugins.Timelines;

    public class TimelinesMessageClient
    {
        /// <summary>Saves the timeline; the answer is the timeline with its new timestamp.</summary>
        public Task<Timeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Timestamp = DateTime.UtcNow.Ticks;
            return Task.FromResult(timeline);
        }
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>The host's server repositories, which calendar loaders are handed.</summary>
    public interface IPE
    {
    }

    public class PE : IPE
    {
    }
}
