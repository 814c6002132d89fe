// Stand-in for PubSub's Hub (not served here), written from how Inventory.Core and its callers use it.
namespace PubSub
{
    /// <summary>Delivers each published message to the handlers subscribed to its type.</summary>
    public class Hub
    {
        private readonly List<(Type Type, Delegate Handler)> _handlers = new();

        public static Hub Default { get; } = new Hub();

        public void Subscribe<T>(Action<T> handler)
        {
            lock (_handlers)
            {
                _handlers.Add((typeof(T), handler));
            }
        }

        public Task PublishAsync<T>(T data)
        {
            List<Action<T>> handlers;
            lock (_handlers)
            {
                handlers = _handlers.Where(h => h.Type == typeof(T)).Select(h => (Action<T>)h.Handler).ToList();
            }
            foreach (var handler in handlers)
            {
                handler(data);
            }
            return Task.CompletedTask;
        }
    }
}
