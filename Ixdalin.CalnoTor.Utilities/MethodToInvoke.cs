namespace Ixdalin.CalnoTor.Utilities
{
    /// <summary>
    /// A method that the dispatcher invokes on its own thread.
    /// </summary>
    /// <param name="args">The arguments handed to ExecuteMethod</param>
    public delegate void MethodToInvoke(object[] args);
}
