namespace GaldaLor.Framework.Threading.Types
{
    /// <summary>
    /// A job run by ThreadManager: takes one queued input and returns its result.
    /// </summary>
    public delegate TResult ThreadAction<TInput, TResult>(TInput input);
}
