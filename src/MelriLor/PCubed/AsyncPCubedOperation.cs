using System.Collections;

namespace MelriLor.PCubed
{
    /// <summary>
    /// A handle on a running server operation: Complete stores its result in Data, and a coroutine
    /// can yield Wait() until then.
    /// </summary>
    public class AsyncPCubedOperation<T>
    {
        public bool IsDone { get; private set; }
        public T Data { get; private set; }

        public AsyncPCubedOperation(Request request)
        {
        }

        public void Complete(T data)
        {
            Data = data;
            IsDone = true;
        }

        public IEnumerator Wait()
        {
            while (!IsDone)
            {
                yield return null;
            }
        }
    }
}
