// Stand-in for Unity's ResourceManagement operation handles: an operation completes on a later frame (EngineLoop's
// EarlyUpdate), then raises Completed, and can be awaited through UniTask or its Task.
using System;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;

        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : 1f;
    }

    internal class Operation
    {
        public AsyncOperationStatus Status;
        public object Result;
        public Exception OperationException;
        public bool Released;
        public event Action<Operation> Completed;

        public bool IsDone => Status != AsyncOperationStatus.None;

        public void Finish(Func<object> work)
        {
            EngineLoop.Schedule(() =>
            {
                try
                {
                    Result = work();
                    Status = AsyncOperationStatus.Succeeded;
                }
                catch (Exception exception)
                {
                    OperationException = exception;
                    Status = AsyncOperationStatus.Failed;
                    Debug.LogException(exception);
                }
                Completed?.Invoke(this);
            });
        }

        public void AddCompleted(Action<Operation> handler)
        {
            if (IsDone)
                handler(this);
            else
                Completed += handler;
        }
    }

    public struct AsyncOperationHandle
    {
        internal readonly Operation Operation;

        internal AsyncOperationHandle(Operation operation) => Operation = operation;

        public object Result => Operation.Result;
        public AsyncOperationStatus Status => Operation.Status;
        public bool IsDone => Operation.IsDone;
        /// <summary>
        /// Jumps straight from 0 to 1 in this stub; Unity reports the fraction of work done in
        /// between.
        /// </summary>
        public float PercentComplete => IsDone ? 1f : 0f;
        public Exception OperationException => Operation.OperationException;

        public bool IsValid() => Operation != null && !Operation.Released;

        /// <summary>
        /// All byte counts are zero here, so Percent reads 1 even while loading; Unity fills in the
        /// bytes of the download.
        /// </summary>
        public DownloadStatus GetDownloadStatus() => new DownloadStatus();

        public event Action<AsyncOperationHandle> Completed
        {
            add => Operation.AddCompleted(operation => value(new AsyncOperationHandle(operation)));
            // Removing does nothing in this stub, so a handler stays subscribed, unlike Unity,
            // which unsubscribes it; the generic handle's Completed behaves the same way.
            remove { }
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly Operation Operation;

        internal AsyncOperationHandle(Operation operation) => Operation = operation;

        public TObject Result => (TObject)Operation.Result;
        public AsyncOperationStatus Status => Operation.Status;
        public bool IsDone => Operation.IsDone;
        public float PercentComplete => IsDone ? 1f : 0f;
        public Exception OperationException => Operation.OperationException;

        public bool IsValid() => Operation != null && !Operation.Released;

        public Task<TObject> Task
        {
            get
            {
                var source = new TaskCompletionSource<TObject>();
                Operation.AddCompleted(operation =>
                {
                    if (operation.Status == AsyncOperationStatus.Succeeded)
                        source.SetResult((TObject)operation.Result);
                    else
                        source.SetException(operation.OperationException);
                });
                return source.Task;
            }
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => Operation.AddCompleted(operation => value(new AsyncOperationHandle<TObject>(operation)));
            remove { }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) =>
            new AsyncOperationHandle(handle.Operation);
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }
}
