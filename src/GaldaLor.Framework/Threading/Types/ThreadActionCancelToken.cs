using System.Threading;

namespace GaldaLor.Framework.Threading.Types
{
    /// <summary>
    /// A job run by ThreadManagerWithCancel: takes one queued input and the token that may cancel
    /// it, and returns its result.
    /// </summary>
    public delegate TResult ThreadActionCancelToken<TInput, TResult>(TInput input, CancellationToken cancellationToken);
}
