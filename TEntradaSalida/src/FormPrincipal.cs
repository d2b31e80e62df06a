/*
 * On Load the window either starts the offline manager, whose mode and status events drive the
 * labels, or starts only a connection health check. The input controls are enabled only by a mode
 * change to offline. PIN and QR entries are looked up in the offline cache and handed to Fichar,
 * which registers the clock-in and shows ENTRADA, SALIDA or a denial. Events from background
 * threads reach the controls only through EnUI.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Global.Datos;
using TEntradaSalida.Offline;
using TEntradaSalida.Properties;

namespace TEntradaSalida
{
    /// <summary>
    /// The terminal's window. In normal mode the central system takes clock-ins; in emergency mode
    /// this window takes them by legajo + PIN or QR against the local cache.
    /// </summary>
    public partial class FormPrincipal : Form
    {
        /// <summary>
        /// Read once when the window is built, and used for the terminal label, the sucursal lookup
        /// and every clock-in.
        /// </summary>
        private readonly int _terminalId = Settings.Default.TerminalID;

        public FormPrincipal()
        {
            InitializeComponent();
        }

        private void FormPrincipal_Load(object sender, EventArgs e)
        {
            lblTerminal.Text = "Terminal " + _terminalId + " - Empresa " + TenantContext.EmpresaId;
            // The window starts in normal mode with the inputs disabled, and only a ModeChanged
            // event can enable them.
            MostrarModo(false);
            if (Settings.Default.ModoEmergencia)
            {
                // The handlers are attached before Initialize, so nothing that Initialize reports
                // is missed.
                OfflineManager.ModeChanged += offline => EnUI(() => MostrarModo(offline));
                ConnectionMonitor.HealthCheckStatus += (checking, count) => EnUI(() =>
                    lblEstado.Text = (checking ? "Verificando conexión... " : "") + count + " legajos en cache");
                OfflineManager.Initialize(Application.StartupPath);
            }
            else
            {
                // Without emergency mode only the health check runs. The first callback reports
                // the lost connection, the second reports its return, and the inputs stay disabled
                // throughout.
                ConnectionMonitor.StartHealthCheckOnly(
                    () => EnUI(() => lblEstado.Text = "Sin conexión con el servidor central"),
                    () => EnUI(() => lblEstado.Text = "Conexión restaurada"));
            }
        }

        private void FormPrincipal_FormClosed(object sender, FormClosedEventArgs e)
        {
            OfflineManager.Shutdown();
        }

        /// <summary>
        /// The monitor's events and callbacks arrive on timer threads; this hands them to the UI
        /// thread. Once the window is gone they are dropped.
        /// </summary>
        private void EnUI(Action action)
        {
            // BeginInvoke queues the action without waiting. It throws InvalidOperationException
            // when the window has no handle, and that is the case being dropped here.
            try { BeginInvoke(action); }
            catch (InvalidOperationException) { }
        }

        private void MostrarModo(bool offline)
        {
            lblModo.Text = offline ? "MODO EMERGENCIA" : "MODO NORMAL";
            lblModo.BackColor = offline ? Color.Orange : Color.LightGreen;
            foreach (Control c in new Control[] { txtLegajo, txtPin, btnFichar, txtQr })
                c.Enabled = offline;
            Mostrar(offline ? "Sin conexión: ingrese legajo y PIN, o pase su QR" : "", Color.Black);
        }

        private void Mostrar(string texto, Color color)
        {
            lblResultado.Text = texto;
            lblResultado.ForeColor = color;
        }

        private void txtPin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) FicharPorPin();
        }

        private void btnFichar_Click(object sender, EventArgs e)
        {
            FicharPorPin();
        }

        private void txtQr_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) FicharPorQr();
        }

        /// <summary>
        /// The PIN box is cleared before any lookup, so the PIN never stays on screen whatever the
        /// outcome. The legajo stays for a retry and is cleared only after a correct PIN.
        /// CargarLegajoOffline runs first so that an unknown legajo and a legajo without a PIN get
        /// their own messages, apart from a wrong PIN.
        /// </summary>
        private void FicharPorPin()
        {
            string legajo = txtLegajo.Text.Trim();
            string pin = txtPin.Text;
            txtPin.Clear();
            int nLegajoID;
            string sLegajoID, nombre;
            bool hasPin, mustChange, expired;
            if (!OfflineManager.CargarLegajoOffline(legajo, out nLegajoID, out sLegajoID, out nombre, out hasPin, out mustChange))
            {
                Mostrar("Legajo " + legajo + " no encontrado", Color.Red);
                return;
            }
            if (!hasPin)
            {
                Mostrar(nombre + "\nEl legajo no tiene PIN", Color.Red);
                return;
            }
            if (!OfflineManager.VerificarPinOffline(legajo, pin, out nLegajoID, out sLegajoID, out nombre, out expired))
            {
                Mostrar(nombre + "\nPIN incorrecto", Color.Red);
                return;
            }
            txtLegajo.Clear();
            // An expired PIN takes priority over the must-change notice, and with neither flag set
            // the notice is empty.
            Fichar(nLegajoID, sLegajoID, nombre, "PIN",
                expired ? "\nSu PIN está vencido: cámbielo cuando vuelva el sistema"
                : mustChange ? "\nDebe cambiar su PIN cuando vuelva el sistema" : "");
        }

        private void FicharPorQr()
        {
            // The QR box is cleared at once, so the next scan starts on an empty box even after a
            // failed lookup.
            string token = txtQr.Text.Trim();
            txtQr.Clear();
            int nLegajoID;
            string sLegajoID, nombre;
            if (!OfflineManager.BuscarPorQrTokenOffline(token, out nLegajoID, out sLegajoID, out nombre))
            {
                Mostrar("Código QR no reconocido", Color.Red);
                return;
            }
            Fichar(nLegajoID, sLegajoID, nombre, "QR", "");
        }

        private void Fichar(int nLegajoID, string sLegajoID, string nombre, string origen, string aviso)
        {
            // The sucursal comes from the cached terminal table, and a terminal missing from that
            // table yields 0.
            var result = OfflineManager.RegistrarFichadaOffline(nLegajoID, sLegajoID, nombre, origen,
                _terminalId, OfflineCache.GetSucursalByTerminal(_terminalId), TenantContext.EmpresaId);
            // DENEGADO means the sucursal forbids this origin. Any value other than E is shown as
            // SALIDA, with the time read here.
            if (result.EntraSale == "DENEGADO")
                Mostrar(nombre + "\nFichada por " + origen + " no permitida en esta sucursal", Color.Red);
            else
                Mostrar(nombre + "\n" + (result.EntraSale == "E" ? "ENTRADA" : "SALIDA") + " " + DateTime.Now.ToString("HH:mm") + aviso, Color.DarkGreen);
        }
    }
}
