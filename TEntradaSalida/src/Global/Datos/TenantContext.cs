namespace Global.Datos
{
    /// <summary>
    /// The empresa this terminal works for. The program's start sets it from the settings.
    /// </summary>
    internal static class TenantContext
    {
        internal static int EmpresaId { get; set; }
    }
}
