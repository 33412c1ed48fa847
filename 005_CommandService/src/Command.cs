using Cysharp.Threading.Tasks;

namespace CommandService
{
    /// <summary>
    /// One reusable unit of work, identified by Id. Subclasses override DoSync, DoAsync or both, and
    /// may declare their own Execute methods besides.
    /// </summary>
    public abstract class Command
    {
        public abstract string Id { get; }

        /// <summary>
        /// Runs DoSync, then awaits DoAsync. An instance may run more than once.
        /// </summary>
        public async UniTask Do()
        {
            DoSync();
            await DoAsync();
        }

        protected virtual void DoSync()
        {
        }

        protected virtual UniTask DoAsync()
        {
            return UniTask.CompletedTask;
        }
    }
}
