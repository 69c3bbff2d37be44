// Stand-in for Unity Addressables and ResourceManagement: LoadAssetAsync reads the asset through UnityEngine.AssetFiles at
// once, so every handle is already complete; Release makes the handle invalid.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { Succeeded, Failed }

    /// <summary>The finished operation behind a handle.</summary>
    internal sealed class CompletedOperation
    {
        public object Result;
        public AsyncOperationStatus Status;
        public Exception OperationException;
        public bool Released;

        public static CompletedOperation Run(Func<object> load)
        {
            var op = new CompletedOperation();
            try { op.Result = load(); }
            catch (Exception e) { op.OperationException = e; }
            op.Status = op.OperationException == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            if (op.OperationException != null) Debug.LogError(op.OperationException.Message);
            return op;
        }

        public CompletedOperation Valid =>
            Released ? throw new Exception("Attempting to use an invalid operation handle") : this;
    }

    public struct AsyncOperationHandle
    {
        internal CompletedOperation m_Op;
        internal AsyncOperationHandle(CompletedOperation op) => m_Op = op;
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal CompletedOperation m_Op;
        internal AsyncOperationHandle(CompletedOperation op) => m_Op = op;
        public TObject Result => m_Op.Valid.Result is TObject r ? r : default;
        public AsyncOperationStatus Status => m_Op.Valid.Status;
        public TObject WaitForCompletion() => Result;

        /// <summary>The operation is already done, so a handler runs at once.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed { add => value(this); remove { } }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> obj) => new(obj.m_Op);
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        /// <summary>A key with no asset file fails, leaving a null Result, as an unknown address does in Unity.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) where TObject : Object =>
            new(CompletedOperation.Run(() => AssetFiles.Load<TObject>((string)key)
                ?? throw new Exception($"InvalidKeyException: No Location found for Key={key}, Type={typeof(TObject)}")));

        public static void Release(AsyncOperationHandle handle) => handle.m_Op.Valid.Released = true;
    }
}
