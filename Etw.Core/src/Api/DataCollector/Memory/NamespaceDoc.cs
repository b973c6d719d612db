namespace Etw.Core.Api.DataCollector.Memory
{
    /// <summary>
    /// Memory data collection. Callers import this namespace; no collector is declared in it, and a namespace exists for
    /// another assembly only through a type.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
