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

        internal abstract object ResultObject { get; }
    }

    internal sealed class LoadOperation<TObject> : LoadOperation
    {
        private Func<TObject> m_Work;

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
            catch (Exception)
            {
                Result = default;
                Status = AsyncOperationStatus.Failed;
            }
            IsDone = true;
        }
    }
}
