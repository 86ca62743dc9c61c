/*
 * Runs an async delegate on the thread pool and blocks the caller until it ends, returning the
 * result or rethrowing the original exception. Starting on the pool keeps its awaits from resuming
 * on the blocked caller's context.
 */
using System;
using System.Threading.Tasks;

namespace Quaretix.InShop.Utils
{
    public static class AsyncSafeWrapper
    {
        public static void Run(Func<Task> asyncFunc)
        {
            // Spouštíme task na ThreadPool, ne v UI threadu
            var task = Task.Run(asyncFunc);
            // Blokujeme nejen UI thread, vlastní thread Task je stále bezpečný
            task.GetAwaiter().GetResult();
        }
        public static T Run<T>(Func<Task<T>> asyncFunc)
        {
            var task = Task.Run(asyncFunc);
            return task.GetAwaiter().GetResult();
        }
    }

}
