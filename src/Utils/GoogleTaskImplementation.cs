/*
 * Bridges an Android Gms Task to .NET awaiting. It is registered as a listener, and the first
 * callback that arrives stores the result cast to T or the exception cast to E, sets IsCanceled
 * where relevant, and completes TaskCompletionSource with true for success or false otherwise.
 * IsResolved makes every later callback a no-op. Callers await TaskCompletionSource.Task and then
 * read Result or Exception.
 */
using Android.Gms.Tasks;
using System;
using System.Threading.Tasks;

namespace NumbersAndCards.Droid.Utils
{
    public class GoogleTaskImplementation<T, E> : Java.Lang.Object, IOnCompleteListener, IOnFailureListener, IOnSuccessListener, IOnCanceledListener
    where T : class
    where E : Exception
    {
        public bool IsResolved { get; private set; }
        public bool IsCanceled { get; private set; }

        public TaskCompletionSource<bool> TaskCompletionSource;
        public T Result;
        public E Exception;

        public GoogleTaskImplementation()
        {
            this.TaskCompletionSource = new TaskCompletionSource<bool>();
        }

        public void OnComplete(Android.Gms.Tasks.Task task)
        {
            // Several listener interfaces can fire for one task, for example both OnComplete and
            // OnSuccess, so only the first one counts.
            if (this.IsResolved) { return; }
            if (task.IsSuccessful)
            {
                // Because of the as cast, a successful result that is not a T leaves Result null
                // while the outcome is still true.
                this.Result = task.Result as T;
                this.TaskCompletionSource.TrySetResult(true);
            }
            else
            {
                this.Exception = task.Exception as E;
                this.IsCanceled = task.IsCanceled;
                this.TaskCompletionSource.TrySetResult(false);
            }
            this.IsResolved = true;
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            if (IsResolved) { return; }
            this.Result = result as T;
            this.TaskCompletionSource.TrySetResult(true);
            this.IsResolved = true;
        }

        public void OnFailure(Java.Lang.Exception e)
        {
            if (IsResolved) { return; }
            this.Exception = e as E;
            this.TaskCompletionSource.TrySetResult(false);
            this.IsResolved = true;
        }

        public void OnCanceled()
        {
            if (this.IsResolved) { return; }
            this.IsCanceled = true;
            this.TaskCompletionSource.TrySetResult(false);
            this.IsResolved = true;
        }
    }
}
