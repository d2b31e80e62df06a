/*
 * Holds the process-wide offline flag and offers offline counterparts of the employee lookups and
 * the clock-in. Initialize prepares the local SQLite cache and starts ConnectionMonitor, which
 * later calls SetOffline and SetOnline, and each change raises ModeChanged. While offline, callers
 * identify an employee by number with an optional PIN, by QR token or from the cached
 * fingerprints. RegistrarFichadaOffline then checks the cached permission, picks entry or exit and
 * queues the clock-in. SetOnline pushes that queue to the server and refreshes the cache before
 * clearing the flag.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Acceso.Clases.Datos.RRHH;
using Acceso.uAreu;

namespace TEntradaSalida.Offline
{
    public static class OfflineManager
    {
        /// <summary>
        /// Changed only by SetOffline and SetOnline, which ConnectionMonitor calls from timer
        /// threads.
        /// </summary>
        public static bool IsOffline { get; private set; }

        /// <summary>
        /// Raised with true on entering offline mode and false on leaving it, on whichever thread
        /// made the change, which is a timer thread when ConnectionMonitor drives it.
        /// </summary>
        public static event Action<bool> ModeChanged;

        public static void Initialize(string appBasePath)
        {
            // The cache is kept in a fixed folder under the user's local application data, created
            // when missing, with the database file cache.db inside it.
            string cacheDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PrisaRen");
            if (!Directory.Exists(cacheDir)) Directory.CreateDirectory(cacheDir);
            string cachePath = Path.Combine(cacheDir, "cache.db");
            Acceso.uAreu.HuellaLog.Write("OFFLINE: Initialize cachePath=" + cachePath);
            // Both calls share one try, so if creating the database throws, the error is only
            // logged and ConnectionMonitor is never started, leaving the app without offline
            // detection.
            try
            {
                OfflineCache.EnsureDatabase(cachePath);
                ConnectionMonitor.Start();
            }
            catch (Exception ex)
            {
                Acceso.uAreu.HuellaLog.Write("OFFLINE INIT ERROR: " + ex.Message);
            }
        }

        internal static void SetOffline()
        {
            if (IsOffline) return;
            // Offline mode is entered even with an empty cache; that case is only logged, and
            // lookups will then find no legajos.
            if (!OfflineCache.HasCachedData())
            {
                Acceso.uAreu.HuellaLog.Write("OFFLINE: sin datos en cache, modo emergencia limitado");
            }
            IsOffline = true;
            Acceso.uAreu.HuellaLog.Write("OFFLINE: === MODO EMERGENCIA ACTIVADO ===");
            ModeChanged?.Invoke(true);
        }

        internal static void SetOnline()
        {
            if (!IsOffline) return;
            Acceso.uAreu.HuellaLog.Write("OFFLINE: conexion restaurada, sincronizando...");
            // The order matters: queued fichadas are sent first, then the cache is reloaded, and
            // IsOffline is cleared last, so RefreshCache ticks stay suppressed during the sync. A
            // failure in either step is logged and normal mode is restored anyway, with unsent
            // rows left in the queue.
            try
            {
                int synced = OfflineQueue.SyncPending();
                Acceso.uAreu.HuellaLog.Write("OFFLINE: sync completado, fichadas=" + synced);
            }
            catch (Exception ex)
            {
                Acceso.uAreu.HuellaLog.Write("OFFLINE SYNC ERROR: " + ex.Message);
            }
            try { OfflineCache.RefreshAll(); }
            catch (Exception ex)
            {
                Acceso.uAreu.HuellaLog.Write("OFFLINE REFRESH ERROR post-sync: " + ex.Message);
            }
            IsOffline = false;
            Acceso.uAreu.HuellaLog.Write("OFFLINE: === MODO NORMAL RESTAURADO ===");
            ModeChanged?.Invoke(false);
        }

        public static void Shutdown()
        {
            ConnectionMonitor.Stop();
            Acceso.uAreu.HuellaLog.Write("OFFLINE: shutdown");
        }

        /// <summary>
        /// Loads an employee by number before a PIN prompt. The outputs are reset first, so on
        /// false they hold 0, empty strings and false. A legajo with no PIN row still returns true
        /// with hasPin false; hasPin needs a non-empty stored hash, and pinMustChange needs
        /// lPinMustChange equal to 1.
        /// </summary>
        public static bool CargarLegajoOffline(string legajoId, out int nLegajoID, out string sLegajoID, out string sLegajoNombre, out bool hasPin, out bool pinMustChange)
        {
            nLegajoID = 0;
            sLegajoID = "";
            sLegajoNombre = "";
            hasPin = false;
            pinMustChange = false;

            DataRow legajo = OfflineCache.FindLegajoByNumero(legajoId);
            if (legajo == null) return false;

            nLegajoID = Convert.ToInt32(legajo["nLegajoID"]);
            sLegajoID = legajoId;
            sLegajoNombre = legajo["sLegajoNombre"].ToString();

            DataRow pinRow = OfflineCache.FindPinByLegajoId(nLegajoID);
            if (pinRow != null)
            {
                hasPin = !string.IsNullOrEmpty(pinRow["sPinHash"].ToString());
                pinMustChange = Convert.ToInt32(pinRow["lPinMustChange"]) == 1;
            }

            Acceso.uAreu.HuellaLog.Write("OFFLINE PIN: CargarLegajo OK id=" + nLegajoID + " hasPin=" + hasPin);
            return true;
        }

        /// <summary>
        /// Returns false for an unknown number, no PIN row, a missing hash or salt, or a wrong PIN.
        /// Once the legajo is found, the identity outputs are already filled even if the PIN check
        /// then fails. A correct but expired PIN still returns true, with pinExpired set.
        /// </summary>
        public static bool VerificarPinOffline(string legajoId, string pinIngresado, out int nLegajoID, out string sLegajoID, out string sLegajoNombre, out bool pinExpired)
        {
            nLegajoID = 0;
            sLegajoID = "";
            sLegajoNombre = "";
            pinExpired = false;

            DataRow legajo = OfflineCache.FindLegajoByNumero(legajoId);
            if (legajo == null) return false;

            nLegajoID = Convert.ToInt32(legajo["nLegajoID"]);
            sLegajoID = legajoId;
            sLegajoNombre = legajo["sLegajoNombre"].ToString();

            DataRow pinRow = OfflineCache.FindPinByLegajoId(nLegajoID);
            if (pinRow == null) return false;

            string storedHash = pinRow["sPinHash"].ToString();
            string storedSalt = pinRow["sPinSalt"].ToString();
            if (string.IsNullOrEmpty(storedHash) || string.IsNullOrEmpty(storedSalt)) return false;

            string computed = ComputeHash(pinIngresado, storedSalt);
            if (computed != storedHash)
            {
                Acceso.uAreu.HuellaLog.Write("OFFLINE PIN: hash mismatch para legajo=" + legajoId);
                return false;
            }

            DateTime changedAt;
            // Expiry is strict: with the default of 90 days, a PIN changed 91 days ago is expired
            // and one changed 89 days ago is not. A missing or unparsable date leaves pinExpired
            // false.
            if (pinRow["dPinChangedAt"] != null && pinRow["dPinChangedAt"] != DBNull.Value && DateTime.TryParse(pinRow["dPinChangedAt"].ToString(), out changedAt))
            {
                int expiraDias = GetPinExpiraDias();
                if ((DateTime.Now - changedAt).TotalDays > expiraDias)
                    pinExpired = true;
            }

            Acceso.uAreu.HuellaLog.Write("OFFLINE PIN: verificado OK legajo=" + legajoId + " expired=" + pinExpired);
            return true;
        }

        /// <summary>
        /// Hashes the salt followed by the PIN, encoded as UTF-8, with SHA-256 and returns Base64,
        /// which is 44 characters for the 32-byte digest. The stored hash must be built the same
        /// way for VerificarPinOffline to match.
        /// </summary>
        private static string ComputeHash(string pin, string salt)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(salt + pin);
                byte[] hash = sha.ComputeHash(bytes);
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Reads PinExpiraDias from the cached VariablesSistema table under the shared SQLite lock;
        /// a missing row, a non-integer value or any error yields 90.
        /// </summary>
        private static int GetPinExpiraDias()
        {
            try
            {
                lock (OfflineCache.SyncLock)
                {
                    using (var conn = new SQLiteConnection(OfflineCache.DbConnectionString))
                    {
                        conn.Open();
                        using (var cmd = new SQLiteCommand("SELECT sValor FROM VariablesSistema WHERE sClave = 'PinExpiraDias'", conn))
                        {
                            object result = cmd.ExecuteScalar();
                            if (result != null && result != DBNull.Value)
                            {
                                int val;
                                if (int.TryParse(result.ToString(), out val)) return val;
                            }
                        }
                    }
                }
            }
            catch { }
            return 90;
        }

        public static bool BuscarPorQrTokenOffline(string qrToken, out int nLegajoID, out string sLegajoID, out string sLegajoNombre)
        {
            nLegajoID = 0;
            sLegajoID = "";
            sLegajoNombre = "";

            Guid tmp;
            // A token that is not a GUID is rejected before any database lookup, and a valid one
            // is passed on as given, not reformatted.
            if (!Guid.TryParse(qrToken, out tmp))
            {
                Acceso.uAreu.HuellaLog.Write("OFFLINE QR: token invalido (no es GUID)");
                return false;
            }

            DataRow legajo = OfflineCache.FindLegajoByQrToken(qrToken);
            if (legajo == null)
            {
                Acceso.uAreu.HuellaLog.Write("OFFLINE QR: no encontrado token");
                return false;
            }

            nLegajoID = Convert.ToInt32(legajo["nLegajoID"]);
            sLegajoID = legajo["sNumeroLegajo"] != null ? legajo["sNumeroLegajo"].ToString() : "";
            sLegajoNombre = legajo["sLegajoNombre"].ToString();

            Acceso.uAreu.HuellaLog.Write("OFFLINE QR: encontrado legajo=" + sLegajoNombre + " id=" + nLegajoID);
            return true;
        }

        public static DataTable TodasLasHuellasOffline()
        {
            return OfflineCache.GetAllHuellas();
        }

        /// <summary>
        /// Success is true on both outcomes. A denial is reported only through EntraSale "DENEGADO"
        /// and queues nothing; otherwise the direction comes from the fichadas queued today for
        /// this legajo, and the row is stored with the current local time.
        /// </summary>
        public static OfflineFichadaResult RegistrarFichadaOffline(int nLegajoID, string sLegajoID, string nombre,
            string sOrigen, int nTerminalID, int nSucursalID, int nEmpresaID)
        {
            var result = new OfflineFichadaResult();

            if (!OfflineCache.CheckPermission(nLegajoID, nSucursalID, sOrigen))
            {
                result.EntraSale = "DENEGADO";
                result.Success = true;
                Acceso.uAreu.HuellaLog.Write("OFFLINE FICHADA: DENEGADO legajo=" + sLegajoID + " sucursal=" + nSucursalID + " origen=" + sOrigen);
                return result;
            }

            string sp = OfflineQueue.DetermineEntraSale(nLegajoID);
            OfflineQueue.Enqueue(nLegajoID, sLegajoID, nombre, DateTime.Now, sOrigen, nTerminalID, nSucursalID, nEmpresaID, sp);

            result.EntraSale = sp;
            result.Success = true;
            Acceso.uAreu.HuellaLog.Write("OFFLINE FICHADA: OK legajo=" + sLegajoID + " " + sp);
            return result;
        }
    }

    /// <summary>
    /// Outcome of RegistrarFichadaOffline, where EntraSale holds "E", "S" or "DENEGADO".
    /// </summary>
    public class OfflineFichadaResult
    {
        public string EntraSale { get; set; }
        public bool Success { get; set; }
    }
}
