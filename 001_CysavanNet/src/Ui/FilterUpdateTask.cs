using Cysavan.Net.Threading;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Runs the filters of a context again; dispatched to the UI thread when a refresh is asked from
    /// another thread (Grid.FilterRefresh).
    /// </summary>
    internal sealed class FilterUpdateTask : ITask
    {
        private readonly PrivateContext _context;

        public FilterUpdateTask(PrivateContext context)
        {
            _context = context;
        }

        public void Execute()
        {
            Execute(_context);
        }

        public static void Execute(PrivateContext context)
        {
            if (context != null)
                context.Refilter();
        }
    }
}
