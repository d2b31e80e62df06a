/*
 * Sets the empresa from the settings before the window is created, because FormPrincipal reads
 * TenantContext.EmpresaId while loading.
 */
using System;
using System.Windows.Forms;
using Global.Datos;
using TEntradaSalida.Properties;

namespace TEntradaSalida
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            TenantContext.EmpresaId = Settings.Default.EmpresaID;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormPrincipal());
        }
    }
}
