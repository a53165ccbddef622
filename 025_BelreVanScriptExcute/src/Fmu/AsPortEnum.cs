namespace BelreVan.ScriptExcute.Fmu
{
    /// <summary>
    /// What an imported model variable becomes on its block: a value property, a proxy port or a
    /// flow port.
    /// </summary>
    public enum AsPortEnum
    {
        None,
        ProxyPort,
        FlowPort
    }
}
