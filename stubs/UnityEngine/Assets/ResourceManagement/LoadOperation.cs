// Stand-in's own (not part of any library): the state behind an AsyncOperationHandle. Its work
// runs when the operation completes: on the next frame, or at once through WaitForCompletion.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    internal abstract class LoadOperation
    {
        internal bool IsDone;
        internal bool Released;
        internal AsyncOperationStatus Status;
        internal Exception OperationException;

        internal abstract object ResultObject { get; }
    }

    internal sealed class LoadOperation<TObject> : LoadOperation
    {
        private Func<TObject> m_Work;
        private Action<AsyncOperationHandle<TObject>> m_Completed;

        internal TObject Result;

        internal LoadOperation(Func<TObject> work)
        {
            m_Work = work;
            NextFrame.Run(Complete);
        }

        internal override object ResultObject => Result;

        internal void Complete()
        {
            if (IsDone)
            {
                return;
            }
            try
            {
                Result = m_Work();
                Status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                Result = default;
                OperationException = e;
                Status = AsyncOperationStatus.Failed;
            }
            IsDone = true;
            Action<AsyncOperationHandle<TObject>> completed = m_Completed;
            m_Completed = null;
            completed?.Invoke(new AsyncOperationHandle<TObject>(this));
        }

        internal void AddCompleted(Action<AsyncOperationHandle<TObject>> handler)
        {
            if (IsDone)
            {
                handler?.Invoke(new AsyncOperationHandle<TObject>(this));
                return;
            }
            m_Completed += handler;
        }

        internal void RemoveCompleted(Action<AsyncOperationHandle<TObject>> handler)
        {
            m_Completed -= handler;
        }
    }
}
