/*
 * Exercises the offline cache, queue and manager end to end. Each test rewrites the central tables
 * with PostgreSQL statements, sets empresa 1 and creates a fresh SQLite cache file. Dispose puts
 * the manager back online and deletes the file. The tests run serially because they share the
 * central database and static state such as TenantContext and the manager's mode. Most tests start
 * with RefreshAll and then read the cache through the offline API or through the Local helper.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Global.Datos;
using TEntradaSalida.Offline;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The emergency mode through its real classes, against the tests' own database on the central
    /// database's stand-in and a new cache file for each test.
    /// </summary>
    public class OfflineTests : IDisposable
    {
        private const string QrToken = "3F2B8C1E-6D4A-4B7E-9A10-5C2D7E8F9A01";
        /// <summary>
        /// A new GUID per test instance means no test sees another test's cache.
        /// </summary>
        private readonly string _cachePath = Path.Combine(Path.GetTempPath(), "cache-" + Guid.NewGuid() + ".db");

        public OfflineTests()
        {
            // Empresa 1: legajo 100 (PIN 1234), 200 (QR token, fingerprint, no PIN), 300 (PIN 4321
            // past its expiry and to be changed, PIN forbidden at sucursal 1), 400 (inactive).
            // Legajo 500 and terminal 9 belong to empresa 2.
            SQLServer.Ejecutar(
                "TRUNCATE DONEFichadas, DONELegajoPines, DONELegajoHuellas, DONELegajoSucursales, DONETerminales, DONEVariablesSistema, DONELegajos;" +
                "INSERT INTO DONELegajos VALUES (1, '100', 'Pérez', 'Juan', NULL, 1, 1), (2, '200', 'Gómez', 'Ana', '" + QrToken + "', 1, 1)," +
                " (3, '300', 'Díaz', 'Luis', NULL, 1, 1), (4, '400', 'Baja', 'Inactivo', NULL, 1, 0), (5, '500', 'Otra', 'Empresa', NULL, 2, 1);" +
                "INSERT INTO DONELegajoPines VALUES (1, encode(sha256(convert_to('salt1' || '1234', 'UTF8')), 'base64'), 'salt1', 0, now() - interval '10 days')," +
                " (3, encode(sha256(convert_to('salt3' || '4321', 'UTF8')), 'base64'), 'salt3', 1, now() - interval '200 days');" +
                "INSERT INTO DONELegajoHuellas VALUES (2, 1, '\\x0a0b0c'::bytea, 2), (5, 1, '\\x0d'::bytea, 2);" +
                "INSERT INTO DONELegajoSucursales VALUES (1, 1, 1, 1, 1), (3, 1, 1, 0, 1);" +
                "INSERT INTO DONETerminales VALUES (1, 'Entrada', 1, 1), (9, 'Otra', 2, 2);" +
                "INSERT INTO DONEVariablesSistema VALUES (1, 'PinExpiraDias', '90'), (1, 'FichadaModoPIN', '1'), (1, 'FichadaModoDemo', '0'), (1, 'Otra', 'x'), (2, 'PinExpiraDias', '5');");
            // The refresh tests expect only empresa 1's rows, so the tenant is set before the
            // cache is created and refreshed.
            TenantContext.EmpresaId = 1;
            OfflineCache.EnsureDatabase(_cachePath);
        }

        public void Dispose()
        {
            // The mode is static, so leaving it offline would carry into the next test.
            if (OfflineManager.IsOffline) OfflineManager.SetOnline();
            File.Delete(_cachePath);
        }

        /// <summary>
        /// Runs one statement on the cache and returns its scalar as a long. A DDL statement has no
        /// result, so ExecuteScalar gives null and Convert.ToInt64 turns it into 0. That lets this
        /// helper also alter the cache schema.
        /// </summary>
        private static long Local(string sql)
        {
            using (var conn = new SQLiteConnection(OfflineCache.DbConnectionString))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(sql, conn))
                    return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void RefreshAllCopiesTheActiveLegajosOfTheEmpresaWithTheirData()
        {
            // A new cache file has never been refreshed, so the timestamp is null.
            Assert.Null(OfflineCache.GetLastRefresh());

            OfflineCache.RefreshAll();

            // Empresa 1 has legajos 100, 200 and 300 active, 400 is inactive and 500 belongs to
            // empresa 2, so three legajos are cached. Likewise legajo 5's fingerprint and terminal
            // 9 are left out, and three of empresa 1's four variables are expected.
            Assert.Equal(3, OfflineCache.GetCachedLegajosCount());
            Assert.Null(OfflineCache.FindLegajoByNumero("400"));
            Assert.Null(OfflineCache.FindLegajoByNumero("500"));
            Assert.Equal(2, Local("SELECT COUNT(*) FROM LegajoPines"));
            Assert.Equal(1, OfflineManager.TodasLasHuellasOffline().Rows.Count);
            Assert.Equal(2, Local("SELECT COUNT(*) FROM LegajoSucursales"));
            // Legajo 300's sucursal row forbids PIN, and the cache keeps that restriction.
            Assert.False(OfflineCache.CheckPermission(3, 1, "PIN"));
            Assert.Equal(1, Local("SELECT COUNT(*) FROM Terminales"));
            Assert.Equal(3, Local("SELECT COUNT(*) FROM VariablesSistema"));
            Assert.NotNull(OfflineCache.GetLastRefresh());
        }

        [Fact]
        public void RefreshThatFailsHalfWayLeavesTheEarlierCacheWhole()
        {
            OfflineCache.RefreshAll();
            DateTime? first = OfflineCache.GetLastRefresh();
            // Deactivating legajo 100 and renaming a table that the refresh reads makes the second
            // refresh fail.
            SQLServer.Ejecutar("UPDATE DONELegajos SET lActiva = 0 WHERE nLegajoID = 1; ALTER TABLE DONETerminales RENAME TO DONETerminalesX");
            try
            {
                // The try has no catch, so RefreshAll must return without throwing when the server
                // fails.
                OfflineCache.RefreshAll();
            }
            finally
            {
                SQLServer.Ejecutar("ALTER TABLE DONETerminalesX RENAME TO DONETerminales");
            }

            // Legajo 100 is still cached although it is now inactive, the terminal is still there
            // and the timestamp is unchanged, so the failed refresh changed nothing.
            Assert.NotNull(OfflineCache.FindLegajoByNumero("100"));
            Assert.Equal(1, Local("SELECT COUNT(*) FROM Terminales"));
            Assert.Equal(first, OfflineCache.GetLastRefresh());
        }

        [Fact]
        public void WithoutPermissionColumnsOnTheServerEveryMethodIsAllowed()
        {
            // With one permission column renamed on the server, the refresh still copies the
            // sucursal rows. Legajo 300's PIN, which is forbidden after a normal refresh, then
            // becomes allowed.
            SQLServer.Ejecutar("ALTER TABLE DONELegajoSucursales RENAME COLUMN lPermiteHuella TO xPermiteHuella");
            try
            {
                OfflineCache.RefreshAll();
            }
            finally
            {
                SQLServer.Ejecutar("ALTER TABLE DONELegajoSucursales RENAME COLUMN xPermiteHuella TO lPermiteHuella");
            }

            Assert.Equal(2, Local("SELECT COUNT(*) FROM LegajoSucursales"));
            Assert.True(OfflineCache.CheckPermission(3, 1, "PIN"));
        }

        [Fact]
        public void TerminalSucursalComesFromTheCache()
        {
            OfflineCache.RefreshAll();

            Assert.Equal(1, OfflineCache.GetSucursalByTerminal(1));
            // Terminal 9 belongs to empresa 2, so it is not cached and the lookup yields 0.
            Assert.Equal(0, OfflineCache.GetSucursalByTerminal(9));
        }

        [Fact]
        public void LegajoAndPinOffline()
        {
            OfflineCache.RefreshAll();
            int id; string numero, nombre; bool hasPin, mustChange, expired;

            // The name comes back as apellido, comma, nombre. Legajo 300's change flag sets
            // mustChange, and legajo 200 has no PIN row.
            Assert.True(OfflineManager.CargarLegajoOffline("100", out id, out numero, out nombre, out hasPin, out mustChange));
            Assert.Equal("Pérez, Juan", nombre);
            Assert.True(hasPin);
            Assert.False(mustChange);
            Assert.True(OfflineManager.CargarLegajoOffline("300", out id, out numero, out nombre, out hasPin, out mustChange));
            Assert.True(mustChange);
            Assert.True(OfflineManager.CargarLegajoOffline("200", out id, out numero, out nombre, out hasPin, out mustChange));
            Assert.False(hasPin);

            // The seeded hash is the base64 SHA-256 of the salt followed by the PIN in UTF-8, so
            // verification must compute it the same way. Legajo 300's PIN is 200 days old against
            // a PinExpiraDias of 90, so expired is true, yet the PIN is still accepted. Legajo
            // 100's PIN is only 10 days old.
            Assert.True(OfflineManager.VerificarPinOffline("100", "1234", out id, out numero, out nombre, out expired));
            Assert.Equal(1, id);
            Assert.False(expired);
            Assert.False(OfflineManager.VerificarPinOffline("100", "4321", out id, out numero, out nombre, out expired));
            Assert.True(OfflineManager.VerificarPinOffline("300", "4321", out id, out numero, out nombre, out expired));
            Assert.True(expired);
        }

        [Fact]
        public void QrOffline()
        {
            OfflineCache.RefreshAll();
            int id; string numero, nombre;

            // The token was stored upper-case and is searched lower-case, so the match ignores
            // case. A legajo number is not accepted as a token.
            Assert.True(OfflineManager.BuscarPorQrTokenOffline(QrToken.ToLowerInvariant(), out id, out numero, out nombre));
            Assert.Equal(2, id);
            Assert.Equal("200", numero);
            Assert.Equal("Gómez, Ana", nombre);
            Assert.False(OfflineManager.BuscarPorQrTokenOffline("200", out id, out numero, out nombre));
        }

        [Fact]
        public void FingerprintsOffline()
        {
            OfflineCache.RefreshAll();

            var huellas = OfflineManager.TodasLasHuellasOffline();

            // The bytes stored on the server come back unchanged in iHuella, joined with the
            // legajo's number and name.
            Assert.Equal("200", huellas.Rows[0]["sLegajoID"]);
            Assert.Equal("Gómez, Ana", huellas.Rows[0]["sLegajoNombre"]);
            Assert.Equal(new byte[] { 10, 11, 12 }, (byte[])huellas.Rows[0]["iHuella"]);
        }

        [Fact]
        public void ClockInOfflineAlternatesAndIsDeniedWhereTheSucursalForbidsTheMethod()
        {
            OfflineCache.RefreshAll();

            // Two PIN clock-ins in a row alternate E, then S. Legajo 300 is denied at sucursal 1
            // and the denial is not queued, which leaves two entries pending.
            Assert.Equal("E", OfflineManager.RegistrarFichadaOffline(1, "100", "Pérez, Juan", "PIN", 1, 1, 1).EntraSale);
            Assert.Equal("S", OfflineManager.RegistrarFichadaOffline(1, "100", "Pérez, Juan", "PIN", 1, 1, 1).EntraSale);
            Assert.Equal("DENEGADO", OfflineManager.RegistrarFichadaOffline(3, "300", "Díaz, Luis", "PIN", 1, 1, 1).EntraSale);
            Assert.Equal(2, OfflineQueue.GetPendingCount());
        }

        [Fact]
        public void BackOnlineSendsTheQueueOldestFirst()
        {
            bool? mode = null;
            Action<bool> onMode = offline => mode = offline;
            OfflineManager.ModeChanged += onMode;
            try
            {
                OfflineManager.SetOffline();
                // The entries are queued out of order, with the 09:00 exit before the 08:00 entry.
                OfflineQueue.Enqueue(1, "100", "Pérez, Juan", DateTime.Today.AddHours(9), "PIN", 1, 1, 1, "S");
                OfflineQueue.Enqueue(1, "100", "Pérez, Juan", DateTime.Today.AddHours(8), "QR", 1, 1, 1, "E");

                // SetOnline sends the oldest entry first, so the 08:00 entry gets the lower
                // central id, and the queue ends empty.
                OfflineManager.SetOnline();
            }
            finally
            {
                // ModeChanged is static, so the handler is removed even if a step throws.
                OfflineManager.ModeChanged -= onMode;
            }

            var central = SQLServer.EjecutarParaSoloLectura("SELECT dRegistro, sEntraSale, sOrigen FROM DONEFichadas ORDER BY nFichadaID");
            Assert.Equal(DateTime.Today.AddHours(8), central.Rows[0]["dRegistro"]);
            Assert.Equal("E", central.Rows[0]["sEntraSale"]);
            Assert.Equal("S", central.Rows[1]["sEntraSale"]);
            Assert.Equal(0, OfflineQueue.GetPendingCount());
            Assert.False(mode);
        }

        [Fact]
        public void ClockInsTheCentralDatabaseCannotTakeStayQueued()
        {
            OfflineManager.SetOffline();
            OfflineQueue.Enqueue(1, "100", "Pérez, Juan", DateTime.Now, "PIN", 1, 1, 1, "E");
            // Renaming the central table makes the insert fail. SetOnline must not throw, and the
            // entry stays pending.
            SQLServer.Ejecutar("ALTER TABLE DONEFichadas RENAME TO DONEFichadasX");
            try
            {
                OfflineManager.SetOnline();
            }
            finally
            {
                SQLServer.Ejecutar("ALTER TABLE DONEFichadasX RENAME TO DONEFichadas");
            }

            Assert.Equal(1, OfflineQueue.GetPendingCount());
        }

        [Fact]
        public void OldCacheWithPermiteHuellaIsMigrated()
        {
            // Replaces the cache table with a layout that has a PermiteHuella column.
            Local("DROP TABLE LegajoSucursales; CREATE TABLE LegajoSucursales (nLegajoID INTEGER, nSucursalID INTEGER, PermiteHuella INTEGER)");

            // Opening the existing file again migrates it, so the PermiteHuella column is gone and
            // lPermitePin exists.
            OfflineCache.EnsureDatabase(_cachePath);

            Assert.Equal(0, Local("SELECT COUNT(*) FROM pragma_table_info('LegajoSucursales') WHERE name = 'PermiteHuella'"));
            Assert.Equal(1, Local("SELECT COUNT(*) FROM pragma_table_info('LegajoSucursales') WHERE name = 'lPermitePin'"));
        }
    }
}
