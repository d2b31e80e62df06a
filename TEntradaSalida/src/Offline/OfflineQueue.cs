/*
 * Keeps the clock-ins made while offline in the FichadaQueue table of the local SQLite cache and
 * later replays them to the server. RegistrarFichadaOffline first asks DetermineEntraSale for the
 * direction and then calls Enqueue. SetOnline calls SyncPending, which sends unsynced rows in time
 * order and flags each accepted one through MarkSynced. Every database access opens its own
 * connection under OfflineCache.SyncLock, the same lock GetPinExpiraDias takes.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace TEntradaSalida.Offline
{
    internal static class OfflineQueue
    {
        /// <summary>
        /// Uses the cache's connection string, so the queue and the cached data live in one SQLite
        /// database.
        /// </summary>
        private static string ConnectionString => OfflineCache.DbConnectionString;

        internal static void Enqueue(int nLegajoID, string sNumeroLegajo, string sLegajoNombre,
            DateTime dRegistro, string sOrigen, int nTerminalID, int nSucursalID, int nEmpresaID, string sEntraSale)
        {
            lock (OfflineCache.SyncLock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        @"INSERT INTO FichadaQueue (nLegajoID, sNumeroLegajo, sLegajoNombre, dRegistro, sOrigen, nTerminalID, nSucursalID, nEmpresaID, sEntraSale) VALUES (@leg, @num, @nom, @reg, @ori, @ter, @suc, @emp, @es)", conn))
                    {
                        cmd.Parameters.AddWithValue("@leg", nLegajoID);
                        // Null strings are stored as empty text and a null direction as "E".
                        cmd.Parameters.AddWithValue("@num", sNumeroLegajo ?? "");
                        cmd.Parameters.AddWithValue("@nom", sLegajoNombre ?? "");
                        // Stored as local-time text in a fixed, sortable format, so ORDER BY
                        // dRegistro is chronological and a LIKE day prefix selects one calendar
                        // day.
                        cmd.Parameters.AddWithValue("@reg", dRegistro.ToString("yyyy-MM-dd HH:mm:ss"));
                        cmd.Parameters.AddWithValue("@ori", sOrigen ?? "");
                        cmd.Parameters.AddWithValue("@ter", nTerminalID);
                        cmd.Parameters.AddWithValue("@suc", nSucursalID);
                        cmd.Parameters.AddWithValue("@emp", nEmpresaID);
                        cmd.Parameters.AddWithValue("@es", sEntraSale ?? "E");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            Acceso.uAreu.HuellaLog.Write("OFFLINE QUEUE: enqueued legajo=" + sNumeroLegajo + " " + sEntraSale);
        }

        /// <summary>
        /// Alternates entry and exit from the latest fichada queued today for this legajo, synced
        /// or not. No row gives "E", a last "S" gives "E" and anything else gives "S". Example:
        /// after a queued E at 08:00 and S at 12:00 the next is E. Rows from earlier days are not
        /// considered, so the first clock-in after midnight is E.
        /// </summary>
        internal static string DetermineEntraSale(int nLegajoID)
        {
            lock (OfflineCache.SyncLock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    string today = DateTime.Now.ToString("yyyy-MM-dd");
                    using (var cmd = new SQLiteCommand(
                        "SELECT sEntraSale FROM FichadaQueue WHERE nLegajoID = @leg AND dRegistro LIKE @today || '%' ORDER BY dRegistro DESC LIMIT 1", conn))
                    {
                        cmd.Parameters.AddWithValue("@leg", nLegajoID);
                        cmd.Parameters.AddWithValue("@today", today);
                        object result = cmd.ExecuteScalar();
                        if (result == null || result == DBNull.Value) return "E";
                        return result.ToString() == "S" ? "E" : "S";
                    }
                }
            }
        }

        internal static int SyncPending()
        {
            DataTable pending;
            // The lock is held only while the pending rows are read; the server calls below run
            // without it, and MarkSynced takes it again for each row.
            lock (OfflineCache.SyncLock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "SELECT * FROM FichadaQueue WHERE lSincronizada = 0 ORDER BY dRegistro", conn))
                    using (var da = new SQLiteDataAdapter(cmd))
                    {
                        pending = new DataTable();
                        da.Fill(pending);
                    }
                }
            }

            if (pending.Rows.Count == 0) return 0;
            Acceso.uAreu.HuellaLog.Write("OFFLINE SYNC: " + pending.Rows.Count + " fichadas pendientes");

            // Example: with 5 pending rows and the third one failing, rows 1 and 2 are marked, 2
            // is returned and the log shows 2/5.
            int synced = 0;
            foreach (DataRow row in pending.Rows)
            {
                try
                {
                    var fichada = new Acceso.Clases.Datos.RRHH.RRHHFichadas();
                    fichada.nLegajoID = Convert.ToInt32(row["nLegajoID"]);
                    fichada.sLegajoID = row["sNumeroLegajo"].ToString();
                    // Parses back the text written by Enqueue, so the server receives the original
                    // local clock time, not the time of the sync.
                    fichada.dRegistro = DateTime.Parse(row["dRegistro"].ToString());
                    fichada.sOrigen = row["sOrigen"].ToString();
                    fichada.nTerminalId = Convert.ToInt32(row["nTerminalID"]);
                    fichada.nSucursalID = Convert.ToInt32(row["nSucursalID"]);

                    // A false result or an error stops the loop, so this row and every later one
                    // stay unsynced and keep their order for the next attempt.
                    if (fichada.Actualizar())
                    {
                        // Each row is flagged right after the server accepts it, so a later
                        // failure does not resend rows already accepted.
                        MarkSynced(Convert.ToInt32(row["nFichadaLocalID"]));
                        synced++;
                        Acceso.uAreu.HuellaLog.Write("OFFLINE SYNC: OK localId=" + row["nFichadaLocalID"] + " legajo=" + row["sNumeroLegajo"] + " SP=" + fichada.sEntraSale);
                    }
                    else
                    {
                        Acceso.uAreu.HuellaLog.Write("OFFLINE SYNC: fallo en localId=" + row["nFichadaLocalID"] + ", deteniendo sync");
                        break;
                    }
                }
                catch (Exception syncEx)
                {
                    Acceso.uAreu.HuellaLog.Write("OFFLINE SYNC ERROR localId=" + row["nFichadaLocalID"] + ": " + syncEx.Message);
                    break;
                }
            }
            Acceso.uAreu.HuellaLog.Write("OFFLINE SYNC: completado, synced=" + synced + "/" + pending.Rows.Count);
            return synced;
        }

        /// <summary>
        /// An error also yields 0, so a result of 0 does not prove the queue is empty.
        /// </summary>
        internal static int GetPendingCount()
        {
            lock (OfflineCache.SyncLock)
            {
                try
                {
                    using (var conn = new SQLiteConnection(ConnectionString))
                    {
                        conn.Open();
                        using (var cmd = new SQLiteCommand(
                            "SELECT COUNT(*) FROM FichadaQueue WHERE lSincronizada = 0", conn))
                            return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
                catch { return 0; }
            }
        }

        /// <summary>
        /// Flags one row by its local id and records the local sync time. Flagged rows are no
        /// longer read by SyncPending or counted by GetPendingCount, but DetermineEntraSale still
        /// counts them.
        /// </summary>
        private static void MarkSynced(int localId)
        {
            lock (OfflineCache.SyncLock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "UPDATE FichadaQueue SET lSincronizada = 1, dSincronizadaAt = @now WHERE nFichadaLocalID = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", localId);
                        cmd.Parameters.AddWithValue("@now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
