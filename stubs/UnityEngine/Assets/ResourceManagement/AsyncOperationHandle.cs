// Stand-in for the Addressables library's AsyncOperationHandle<TObject>: completes on the next
// frame (or at once through WaitForCompletion) and can be yielded in a coroutine.
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>
    /// Wraps a LoadOperation that runs on the next frame; PercentComplete jumps from 0 to 1, unlike
    /// the library's handle, which also reports progress in between.
    /// </summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private LoadOperation<TObject> m_Operation;

        internal AsyncOperationHandle(LoadOperation<TObject> operation)
        {
            m_Operation = operation;
        }

        public bool IsDone => m_Operation != null && m_Operation.IsDone;

        public AsyncOperationStatus Status => m_Operation != null ? m_Operation.Status : AsyncOperationStatus.None;

        public TObject Result => m_Operation != null ? m_Operation.Result : default;

        public float PercentComplete => IsDone ? 1f : 0f;

        public bool IsValid()
        {
            return m_Operation != null && !m_Operation.Released;
        }

        public TObject WaitForCompletion()
        {
            m_Operation?.Complete();
            return Result;
        }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            return !IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }
}
