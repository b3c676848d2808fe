namespace QFramework.Example
{
    /// <summary>
    /// The client's service container: the client manager registers, components resolve and inject.
    /// </summary>
    public static class MainContainer
    {
        public static IOCContainer Container { get; } = new IOCContainer();
    }
}
