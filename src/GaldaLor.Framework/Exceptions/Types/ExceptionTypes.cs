namespace GaldaLor.Framework.Exceptions.Types
{
    /// <summary>
    /// The kind of failure an AppException reports.
    /// </summary>
    public enum ExceptionTypes
    {
        ThreadGeneric
    }
}
