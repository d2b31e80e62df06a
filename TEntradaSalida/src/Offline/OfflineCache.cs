/*
 * Keeps a local SQLite copy of one company's people, PINs, fingerprints, branch permissions,
 * terminals and a few settings, so that punches can be checked while SQL Server is unreachable.
 * EnsureDatabase must run first, because it sets the file path that every connection string is
 * built from and it creates the tables. RefreshAll then replaces the contents of every table
 * inside one SQLite transaction and records the time of the last good refresh. The lookup methods
 * each open a short connection of their own under the same lock as the refresh, so a lookup in
 * this class waits until a running refresh commits or rolls back.
 */
using Acceso.uAreu;
using Global.Datos;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace TEntradaSalida.Offline
{
    /// <summary>
    /// Gestiona la base SQLite local (cache.db) que alimenta al TEntradaSalida offline.
    /// RefreshAll copia acá los datos de SQL Server para que el lector
    /// pueda validar fichadas sin conexión.
    /// </summary>
    internal static class OfflineCache
    {
        /// <summary>
        /// One monitor object that every method here takes before it opens cache.db. It serializes
        /// the refresh, the schema work and the lookups within this process.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Set only by EnsureDatabase. Any method that opens a connection before that call gets a
        /// connection string without a usable path.
        /// </summary>
        private static string _dbPath;

        /// <summary>
        /// Lets code outside this class take the same lock, so its own work on cache.db is
        /// serialized with the refresh and the lookups here.
        /// </summary>
        internal static object SyncLock => _lock;

        internal static string DbConnectionString
        {
            get
            {
                // Built again on every read from the current _dbPath, so calling EnsureDatabase
                // again with another path sends all later connections to the new file. Journal
                // Mode=WAL puts SQLite in write-ahead logging, where readers on other connections
                // do not block a writer.
                return $"Data Source={_dbPath};Version=3;Journal Mode=WAL;";
            }
        }

        /// <summary>
        /// A private alias, so the methods below read the same string that outside callers get.
        /// </summary>
        private static string ConnectionString => DbConnectionString;

        // -------------------------------------------------------
        // INIT
        // -------------------------------------------------------

        /// <summary>
        /// Crea la base si no existe y asegura el schema.
        /// </summary>
        internal static void EnsureDatabase(string dbPath)
        {
            // Stored before anything else, because ConnectionString and every later connection
            // depend on it.
            _dbPath = dbPath;

            // An existing file is kept with its data. Only a missing file is created, and it
            // starts empty; the tables are added by CreateSchema below.
            if (!File.Exists(_dbPath))
            {
                SQLiteConnection.CreateFile(_dbPath);
                HuellaLog.Write($"OFFLINE: cache.db creado en {_dbPath}");
            }

            // The file is created outside the lock, but the migration and table creation run under
            // it, so they cannot overlap a lookup or a refresh.
            lock (_lock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    // The migration must run before CreateSchema. If the order were reversed,
                    // CREATE TABLE IF NOT EXISTS would skip the old-shape LegajoSucursales, and
                    // the drop that followed would leave that table missing until the next start.
                    conn.Open();
                    // Migrar schema viejo si es necesario
                    MigrateSchemaIfNeeded(conn);
                    CreateSchema(conn);
                }
            }

            HuellaLog.Write("OFFLINE: schema verificado");
        }

        /// <summary>
        /// Finds the old LegajoSucursales layout by the presence of a PermiteHuella column and
        /// drops the table. Its rows are lost, and LegajoSucursales stays empty until the next
        /// successful RefreshAll refills it.
        /// </summary>
        private static void MigrateSchemaIfNeeded(SQLiteConnection conn)
        {
            // Si LegajoSucursales tiene columna antigua (PermiteHuella),
            // recrear la tabla con el nuevo schema
            try
            {
                using (var cmd = new SQLiteCommand(
                    "SELECT COUNT(*) FROM pragma_table_info('LegajoSucursales') WHERE name = 'PermiteHuella'", conn))
                {
                    var exists = Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                    if (exists)
                    {
                        HuellaLog.Write("OFFLINE: detectado schema viejo en LegajoSucursales, recreando tabla");
                        using (var drop = new SQLiteCommand("DROP TABLE IF EXISTS LegajoSucursales", conn))
                        {
                            drop.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only logged. EnsureDatabase continues to CreateSchema even when the
                // check or the drop fails.
                HuellaLog.Write($"OFFLINE MIGRATE: {ex.Message}");
            }
        }

        /// <summary>
        /// Every statement uses IF NOT EXISTS, so calling this again does nothing to tables that
        /// are already there. A table that already exists keeps its current columns even if its
        /// definition here changes. LegajoSucursales is the only table with a migration step above.
        /// Its three permission columns default to 1, which means allowed.
        /// </summary>
        private static void CreateSchema(SQLiteConnection conn)
        {
            var sql = new[]
            {
                // Tabla de legajos (solo los necesarios para el lector offline)
                @"CREATE TABLE IF NOT EXISTS Legajos (
                    nLegajoID INTEGER PRIMARY KEY,
                    sNumeroLegajo TEXT NOT NULL,
                    sApellido TEXT,
                    sNombre TEXT,
                    sQrToken TEXT,
                    nEmpresaID INTEGER
                )",
                // PINs offline (hash, no plain)
                @"CREATE TABLE IF NOT EXISTS LegajoPines (
                    nLegajoID INTEGER PRIMARY KEY,
                    sPinHash TEXT,
                    sPinSalt TEXT,
                    lPinMustChange INTEGER DEFAULT 0,
                    dPinChangedAt TEXT
                )",
                // Huellas (binarias)
                @"CREATE TABLE IF NOT EXISTS LegajoHuellas (
                    nLegajoID INTEGER,
                    nDedoID INTEGER,
                    bHuella BLOB,
                    nFingerMask INTEGER,
                    PRIMARY KEY (nLegajoID, nDedoID)
                )",
                // Permisos por sucursal
                @"CREATE TABLE IF NOT EXISTS LegajoSucursales (
                    nLegajoID INTEGER,
                    nSucursalID INTEGER,
                    lPermiteHuella INTEGER DEFAULT 1,
                    lPermitePin INTEGER DEFAULT 1,
                    lPermiteQr INTEGER DEFAULT 1,
                    PRIMARY KEY (nLegajoID, nSucursalID)
                )",
                // Terminales (para mapear TerminalID → SucursalID en offline)
                @"CREATE TABLE IF NOT EXISTS Terminales (
                    nTerminalID INTEGER PRIMARY KEY,
                    sDescripcion TEXT,
                    nSucursalID INTEGER
                )",
                // Variables del sistema (FichadaModo, PinExpiraDias, etc)
                @"CREATE TABLE IF NOT EXISTS VariablesSistema (
                    sClave TEXT PRIMARY KEY,
                    sValor TEXT
                )",
                // Cola de fichadas pendientes de enviar a SQL Server
                @"CREATE TABLE IF NOT EXISTS FichadaQueue (
                    nFichadaLocalID INTEGER PRIMARY KEY AUTOINCREMENT,
                    nLegajoID INTEGER NOT NULL,
                    sNumeroLegajo TEXT,
                    sLegajoNombre TEXT,
                    dRegistro TEXT NOT NULL,
                    sOrigen TEXT,
                    nTerminalID INTEGER,
                    nSucursalID INTEGER,
                    nEmpresaID INTEGER,
                    sEntraSale TEXT,
                    lSincronizada INTEGER DEFAULT 0,
                    dSincronizadaAt TEXT
                )",
                // Metadata de sync (última vez actualizado)
                @"CREATE TABLE IF NOT EXISTS CacheMeta (
                    sKey TEXT PRIMARY KEY,
                    sValue TEXT
                )"
            };

            // The statements run one by one with no transaction. If one fails, the tables before
            // it stay created and the exception goes up to the caller of EnsureDatabase.
            foreach (var s in sql)
            {
                using (var cmd = new SQLiteCommand(s, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // -------------------------------------------------------
        // SYNC (SQL Server → local)
        // -------------------------------------------------------

        /// <summary>
        /// Refresca toda la cache local con datos de SQL Server, en una sola transacción.
        /// </summary>
        internal static void RefreshAll()
        {
            // Every failure, including a failure while reading SQL Server, is caught below and
            // only logged, so the caller is never told. A failed refresh can be seen only because
            // GetLastRefresh keeps its old value.
            try
            {
                // Read once, so all six source queries and their filters use the same company.
                int empresaId = TenantContext.EmpresaId;
                HuellaLog.Write($"OFFLINE REFRESH: iniciando para EmpresaId={empresaId}");

                lock (_lock)
                {
                    using (var conn = new SQLiteConnection(ConnectionString))
                    {
                        conn.Open();
                        // Each Refresh* method deletes a table and then inserts the new rows.
                        // Because all of that happens inside this transaction, a failure anywhere
                        // rolls every table back to the previous cache instead of leaving some
                        // tables empty.
                        using (var tran = conn.BeginTransaction())
                        {
                            try
                            {
                                // Each step queries SQL Server while the lock and the transaction
                                // are held. Lookups in this class therefore wait through all six
                                // network round trips.
                                RefreshLegajos(conn, empresaId);
                                RefreshPines(conn, empresaId);
                                RefreshHuellas(conn, empresaId);
                                RefreshLegajoSucursales(conn, empresaId);
                                RefreshTerminales(conn, empresaId);
                                RefreshVariables(conn, empresaId);

                                // Marcar última sync
                                SetMeta(conn, "LastRefresh", DateTime.Now.ToString("o"));

                                // The commit comes after LastRefresh is written, so the timestamp
                                // moves forward only together with a complete refresh.
                                tran.Commit();
                                HuellaLog.Write("OFFLINE REFRESH: completado OK");
                            }
                            catch
                            {
                                // The rollback restores the old contents. The rethrow hands the
                                // exception to the outer catch, which logs it.
                                tran.Rollback();
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The stack trace and any inner exception are dropped.
                HuellaLog.Write($"OFFLINE REFRESH ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Copies only the active people of the company. A person who becomes inactive, or who
        /// moves to another company, is gone from the cache after the next refresh.
        /// </summary>
        private static void RefreshLegajos(SQLiteConnection conn, int empresaId)
        {
            var dt = SQLServer.EjecutarParaSoloLectura(
                $"SELECT nLegajoID, sNumeroLegajo, sApellido, sNombre, sQrToken, nEmpresaID " +
                $"FROM DONELegajos WHERE nEmpresaID = {empresaId} AND lActiva = 1");

            Exec(conn, "DELETE FROM Legajos");

            // A new command is built for each row, so N source rows mean N single inserts, all
            // inside the caller's transaction.
            foreach (DataRow row in dt.Rows)
            {
                using (var cmd = new SQLiteCommand(
                    "INSERT INTO Legajos (nLegajoID, sNumeroLegajo, sApellido, sNombre, sQrToken, nEmpresaID) " +
                    "VALUES (@id, @num, @ap, @nom, @qr, @emp)", conn))
                {
                    cmd.Parameters.AddWithValue("@id", row["nLegajoID"]);
                    cmd.Parameters.AddWithValue("@num", row["sNumeroLegajo"]);
                    cmd.Parameters.AddWithValue("@ap", row["sApellido"]);
                    cmd.Parameters.AddWithValue("@nom", row["sNombre"]);
                    cmd.Parameters.AddWithValue("@qr", row["sQrToken"]);
                    cmd.Parameters.AddWithValue("@emp", row["nEmpresaID"]);
                    cmd.ExecuteNonQuery();
                }
            }
            HuellaLog.Write($"OFFLINE REFRESH: Legajos={dt.Rows.Count}");
        }

        /// <summary>
        /// The join uses the same company and active filter as RefreshLegajos, so every cached PIN
        /// belongs to a person who is also in the cached Legajos table.
        /// </summary>
        private static void RefreshPines(SQLiteConnection conn, int empresaId)
        {
            var dt = SQLServer.EjecutarParaSoloLectura(
                $"SELECT p.nLegajoID, p.sPinHash, p.sPinSalt, p.lPinMustChange, p.dPinChangedAt " +
                $"FROM DONELegajoPines p " +
                $"INNER JOIN DONELegajos l ON p.nLegajoID = l.nLegajoID " +
                $"WHERE l.nEmpresaID = {empresaId} AND l.lActiva = 1");

            Exec(conn, "DELETE FROM LegajoPines");

            foreach (DataRow row in dt.Rows)
            {
                using (var cmd = new SQLiteCommand(
                    "INSERT INTO LegajoPines (nLegajoID, sPinHash, sPinSalt, lPinMustChange, dPinChangedAt) " +
                    "VALUES (@id, @hash, @salt, @must, @changed)", conn))
                {
                    cmd.Parameters.AddWithValue("@id", row["nLegajoID"]);
                    cmd.Parameters.AddWithValue("@hash", row["sPinHash"]);
                    cmd.Parameters.AddWithValue("@salt", row["sPinSalt"]);
                    cmd.Parameters.AddWithValue("@must", row["lPinMustChange"]);
                    // The change date is stored as text from ToString(), so its format follows the
                    // current culture of the process. A null date stays null.
                    cmd.Parameters.AddWithValue("@changed", row["dPinChangedAt"] == DBNull.Value ? (object)DBNull.Value : row["dPinChangedAt"].ToString());
                    cmd.ExecuteNonQuery();
                }
            }
            HuellaLog.Write($"OFFLINE REFRESH: Pines={dt.Rows.Count}");
        }

        /// <summary>
        /// The same join and filter as the PINs. Each person can have several rows, one for each
        /// nDedoID, because the local key is (nLegajoID, nDedoID).
        /// </summary>
        private static void RefreshHuellas(SQLiteConnection conn, int empresaId)
        {
            var dt = SQLServer.EjecutarParaSoloLectura(
                $"SELECT lh.nLegajoID, lh.nDedoID, lh.bHuella, lh.nFingerMask " +
                $"FROM DONELegajoHuellas lh " +
                $"INNER JOIN DONELegajos l ON lh.nLegajoID = l.nLegajoID " +
                $"WHERE l.nEmpresaID = {empresaId} AND l.lActiva = 1");

            Exec(conn, "DELETE FROM LegajoHuellas");

            foreach (DataRow row in dt.Rows)
            {
                using (var cmd = new SQLiteCommand(
                    "INSERT INTO LegajoHuellas (nLegajoID, nDedoID, bHuella, nFingerMask) " +
                    "VALUES (@id, @dedo, @huella, @mask)", conn))
                {
                    cmd.Parameters.AddWithValue("@id", row["nLegajoID"]);
                    cmd.Parameters.AddWithValue("@dedo", row["nDedoID"]);
                    // The parameter type is set to Binary so that the fingerprint data is stored
                    // as a BLOB.
                    cmd.Parameters.Add("@huella", DbType.Binary).Value = row["bHuella"];
                    cmd.Parameters.AddWithValue("@mask", row["nFingerMask"]);
                    cmd.ExecuteNonQuery();
                }
            }
            HuellaLog.Write($"OFFLINE REFRESH: Huellas={dt.Rows.Count}");
        }

        /// <summary>
        /// Checks SQL Server for lPermiteHuella only. If that column exists, the code assumes
        /// lPermitePin and lPermiteQr exist as well and selects all three.
        /// </summary>
        private static void RefreshLegajoSucursales(SQLiteConnection conn, int empresaId)
        {
            // La tabla maestra DONELegajoSucursales puede no tener todos los campos
            // de permisos. Revisamos schema primero.
            bool hasPermCols = false;
            var checkCols = SQLServer.EjecutarParaSoloLectura(
                "SELECT COUNT(*) AS cnt FROM sys.columns WHERE object_id = OBJECT_ID('DONELegajoSucursales') AND name = 'lPermiteHuella'");
            // For example, cnt 1 gives hasPermCols true and a five-column query. cnt 0, or no row
            // at all, gives the two-column query.
            if (checkCols.Rows.Count > 0 && Convert.ToInt32(checkCols.Rows[0]["cnt"]) > 0)
                hasPermCols = true;

            var dt = SQLServer.EjecutarParaSoloLectura(
                hasPermCols
                    ? $"SELECT ls.nLegajoID, ls.nSucursalID, ls.lPermiteHuella, ls.lPermitePin, ls.lPermiteQr " +
                      $"FROM DONELegajoSucursales ls " +
                      $"INNER JOIN DONELegajos l ON ls.nLegajoID = l.nLegajoID " +
                      $"WHERE l.nEmpresaID = {empresaId} AND l.lActiva = 1"
                    : $"SELECT ls.nLegajoID, ls.nSucursalID " +
                      $"FROM DONELegajoSucursales ls " +
                      $"INNER JOIN DONELegajos l ON ls.nLegajoID = l.nLegajoID " +
                      $"WHERE l.nEmpresaID = {empresaId} AND l.lActiva = 1");

            Exec(conn, "DELETE FROM LegajoSucursales");

            foreach (DataRow row in dt.Rows)
            {
                using (var cmd = new SQLiteCommand(
                    "INSERT INTO LegajoSucursales (nLegajoID, nSucursalID, lPermiteHuella, lPermitePin, lPermiteQr) " +
                    "VALUES (@leg, @suc, @h, @p, @q)", conn))
                {
                    cmd.Parameters.AddWithValue("@leg", row["nLegajoID"]);
                    cmd.Parameters.AddWithValue("@suc", row["nSucursalID"]);
                    // When the source has no permission columns, each method is written as 1, so
                    // CheckPermission allows huella, PIN and QR for every cached person at every
                    // branch.
                    cmd.Parameters.AddWithValue("@h", hasPermCols ? row["lPermiteHuella"] : 1);
                    cmd.Parameters.AddWithValue("@p", hasPermCols ? row["lPermitePin"] : 1);
                    cmd.Parameters.AddWithValue("@q", hasPermCols ? row["lPermiteQr"] : 1);
                    cmd.ExecuteNonQuery();
                }
            }
            HuellaLog.Write($"OFFLINE REFRESH: LegajoSucursales={dt.Rows.Count} (permisos={hasPermCols})");
        }

        /// <summary>
        /// Filtered by company only. Terminals have no active flag in this query.
        /// </summary>
        private static void RefreshTerminales(SQLiteConnection conn, int empresaId)
        {
            var dt = SQLServer.EjecutarParaSoloLectura(
                $"SELECT nTerminalID, sDescripcion, nSucursalID FROM DONETerminales WHERE nEmpresaID = {empresaId}");

            Exec(conn, "DELETE FROM Terminales");

            foreach (DataRow row in dt.Rows)
            {
                using (var cmd = new SQLiteCommand(
                    "INSERT INTO Terminales (nTerminalID, sDescripcion, nSucursalID) " +
                    "VALUES (@id, @desc, @suc)", conn))
                {
                    cmd.Parameters.AddWithValue("@id", row["nTerminalID"]);
                    cmd.Parameters.AddWithValue("@desc", row["sDescripcion"]);
                    // A terminal with no branch is stored as 0. GetSucursalByTerminal returns that
                    // 0, and CheckPermission treats 0 as unrestricted.
                    cmd.Parameters.AddWithValue("@suc", row["nSucursalID"] == DBNull.Value ? 0 : row["nSucursalID"]);
                    cmd.ExecuteNonQuery();
                }
            }
            HuellaLog.Write($"OFFLINE REFRESH: Terminales={dt.Rows.Count}");
        }

        /// <summary>
        /// Only these three keys are copied. Any other system variable is absent offline, and code
        /// that reads it from VariablesSistema finds no row.
        /// </summary>
        private static void RefreshVariables(SQLiteConnection conn, int empresaId)
        {
            var dt = SQLServer.EjecutarParaSoloLectura(
                $"SELECT sClave, sValor FROM DONEVariablesSistema WHERE nEmpresaID = {empresaId} " +
                $"AND sClave IN ('FichadaModoPIN','FichadaModoDemo','PinExpiraDias')");

            Exec(conn, "DELETE FROM VariablesSistema");

            foreach (DataRow row in dt.Rows)
            {
                using (var cmd = new SQLiteCommand(
                    "INSERT INTO VariablesSistema (sClave, sValor) VALUES (@k, @v)", conn))
                {
                    cmd.Parameters.AddWithValue("@k", row["sClave"]);
                    cmd.Parameters.AddWithValue("@v", row["sValor"]);
                    cmd.ExecuteNonQuery();
                }
            }
            HuellaLog.Write($"OFFLINE REFRESH: Variables={dt.Rows.Count}");
        }

        // -------------------------------------------------------
        // QUERIES LOCALES
        // -------------------------------------------------------

        /// <summary>
        /// Busca un legajo por número. Devuelve DataRow o null.
        /// </summary>
        internal static DataRow FindLegajoByNumero(string sNumeroLegajo)
        {
            // Matches the number as exact text. In SQLite, || gives NULL if either part is NULL,
            // so sLegajoNombre is null when the last name or the first name is missing. The row
            // belongs to a DataTable filled by the adapter, so it can still be used after the
            // connection is closed.
            lock (_lock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "SELECT nLegajoID, sNumeroLegajo, sApellido || ', ' || sNombre AS sLegajoNombre " +
                        "FROM Legajos WHERE sNumeroLegajo = @num LIMIT 1", conn))
                    {
                        cmd.Parameters.AddWithValue("@num", sNumeroLegajo);
                        var dt = new DataTable();
                        using (var adapter = new SQLiteDataAdapter(cmd))
                        {
                            adapter.Fill(dt);
                        }
                        return dt.Rows.Count > 0 ? dt.Rows[0] : null;
                    }
                }
            }
        }

        /// <summary>
        /// Busca PIN de un legajo. Devuelve DataRow con (sPinHash, sPinSalt, lPinMustChange, dPinChangedAt) o null.
        /// </summary>
        internal static DataRow FindPinByLegajoId(int nLegajoID)
        {
            // Returns at most one row, because nLegajoID is the primary key of LegajoPines.
            lock (_lock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "SELECT sPinHash, sPinSalt, lPinMustChange, dPinChangedAt FROM LegajoPines WHERE nLegajoID = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", nLegajoID);
                        var dt = new DataTable();
                        using (var adapter = new SQLiteDataAdapter(cmd))
                        {
                            adapter.Fill(dt);
                        }
                        return dt.Rows.Count > 0 ? dt.Rows[0] : null;
                    }
                }
            }
        }

        /// <summary>
        /// Busca legajo por token QR.
        /// </summary>
        internal static DataRow FindLegajoByQrToken(string qrToken)
        {
            lock (_lock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    // qrToken must not be null. Both sides are normalized the same way, so for
                    // example "ab-12-cd" given here and "AB-12-CD" stored in the table both become
                    // "AB12CD" and match.
                    var clean = qrToken.Replace("-", "").ToUpperInvariant();
                    using (var cmd = new SQLiteCommand(
                        "SELECT nLegajoID, sNumeroLegajo, sApellido || ', ' || sNombre AS sLegajoNombre " +
                        "FROM Legajos WHERE UPPER(REPLACE(sQrToken, '-', '')) = @token LIMIT 1", conn))
                    {
                        cmd.Parameters.AddWithValue("@token", clean);
                        var dt = new DataTable();
                        using (var adapter = new SQLiteDataAdapter(cmd))
                        {
                            adapter.Fill(dt);
                        }
                        return dt.Rows.Count > 0 ? dt.Rows[0] : null;
                    }
                }
            }
        }

        /// <summary>
        /// Devuelve todas las huellas de la cache junto con el número y nombre del legajo.
        /// </summary>
        internal static DataTable GetAllHuellas()
        {
            // Returns every cached fingerprint with no filter. The inner join drops any
            // fingerprint whose person is not in Legajos. The aliases sLegajoID, nDedo and iHuella
            // rename columns, and code that reads the table depends on those names.
            lock (_lock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "SELECT h.nLegajoID, l.sNumeroLegajo AS sLegajoID, h.nDedoID AS nDedo, h.bHuella AS iHuella, " +
                        "h.nFingerMask, l.sApellido || ', ' || l.sNombre AS sLegajoNombre " +
                        "FROM LegajoHuellas h INNER JOIN Legajos l ON h.nLegajoID = l.nLegajoID", conn))
                    {
                        var dt = new DataTable();
                        using (var adapter = new SQLiteDataAdapter(cmd))
                        {
                            adapter.Fill(dt);
                        }
                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// Verifica permiso de una fichada por sucursal.
        /// Devuelve true si el legajo está autorizado en esa sucursal y método.
        /// </summary>
        internal static bool CheckPermission(int nLegajoID, int nSucursalID, string sOrigen)
        {
            // Checked before any database access. A branch of 0 or less, including the 0 returned
            // for an unknown terminal, allows the punch.
            if (nSucursalID <= 0)
                return true; // Sin sucursal asociada al terminal, no restringimos

            lock (_lock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "SELECT lPermiteHuella, lPermitePin, lPermiteQr FROM LegajoSucursales " +
                        "WHERE nLegajoID = @leg AND nSucursalID = @suc", conn))
                    {
                        cmd.Parameters.AddWithValue("@leg", nLegajoID);
                        cmd.Parameters.AddWithValue("@suc", nSucursalID);
                        using (var reader = cmd.ExecuteReader())
                        {
                            // Denial happens only when a row exists for this person and branch and
                            // the flag for the given method is 0.
                            if (!reader.Read())
                                return true; // No hay restricción definida, permitimos

                            if (string.IsNullOrEmpty(sOrigen))
                                return true;

                            // The comparison ignores case, so "huella" reads lPermiteHuella.
                            // Convert.ToBoolean turns 0 into false and any other number into true.
                            // An origin other than the three listed is allowed.
                            switch (sOrigen.ToUpperInvariant())
                            {
                                case "HUELLA":
                                    return Convert.ToBoolean(reader["lPermiteHuella"]);
                                case "PIN":
                                    return Convert.ToBoolean(reader["lPermitePin"]);
                                case "QR":
                                    return Convert.ToBoolean(reader["lPermiteQr"]);
                                default:
                                    return true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sucursal de una terminal según la cache. Una terminal que no está en la cache da 0.
        /// </summary>
        internal static int GetSucursalByTerminal(int nTerminalID)
        {
            // The result is meant as the nSucursalID argument of CheckPermission, where 0 means no
            // restriction.
            lock (_lock)
            {
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "SELECT nSucursalID FROM Terminales WHERE nTerminalID = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", nTerminalID);
                        // No row reads as null, which Convert turns into 0.
                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
        }

        /// <summary>
        /// The value is the DateTime.Now text that RefreshAll writes in round-trip "o" format,
        /// which DateTime.Parse reads back. The method returns null when no refresh has ever
        /// committed, and also on any error, such as a missing path or a missing table.
        /// </summary>
        internal static DateTime? GetLastRefresh()
        {
            lock (_lock)
            {
                try
                {
                    using (var conn = new SQLiteConnection(ConnectionString))
                    {
                        conn.Open();
                        using (var cmd = new SQLiteCommand(
                            "SELECT sValue FROM CacheMeta WHERE sKey = 'LastRefresh'", conn))
                        {
                            var val = cmd.ExecuteScalar();
                            if (val != null && val != DBNull.Value)
                                return DateTime.Parse(val.ToString());
                        }
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// True only when at least one person is cached. Any error, such as a database that was
        /// never set up, gives false.
        /// </summary>
        internal static bool HasCachedData()
        {
            lock (_lock)
            {
                try
                {
                    using (var conn = new SQLiteConnection(ConnectionString))
                    {
                        conn.Open();
                        using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM Legajos", conn))
                            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                    }
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// 0 is returned both for an empty cache and for any error, so the result cannot tell the
        /// two apart.
        /// </summary>
        internal static int GetCachedLegajosCount()
        {
            lock (_lock)
            {
                try
                {
                    using (var conn = new SQLiteConnection(ConnectionString))
                    {
                        conn.Open();
                        using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM Legajos", conn))
                            return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
                catch { return 0; }
            }
        }

        // -------------------------------------------------------
        // HELPERS
        // -------------------------------------------------------

        private static void Exec(SQLiteConnection conn, string sql)
        {
            // Runs on the caller's connection, so inside RefreshAll it takes part in the open
            // transaction and is undone with it on rollback.
            using (var cmd = new SQLiteCommand(sql, conn)) cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// sKey is the primary key, so INSERT OR REPLACE keeps one row per key, and each call
        /// overwrites the earlier value.
        /// </summary>
        private static void SetMeta(SQLiteConnection conn, string key, string value)
        {
            using (var cmd = new SQLiteCommand(
                "INSERT OR REPLACE INTO CacheMeta (sKey, sValue) VALUES (@k, @v)", conn))
            {
                cmd.Parameters.AddWithValue("@k", key);
                cmd.Parameters.AddWithValue("@v", value);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
