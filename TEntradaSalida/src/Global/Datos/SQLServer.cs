using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace Global.Datos
{
    /// <summary>
    /// The central database. Provider and connection string come from the connection string
    /// "SQLServer" of App.config: System.Data.SqlClient for SQL Server, Npgsql for its stand-in.
    /// </summary>
    internal static class SQLServer
    {
        /// <summary>
        /// True when a connection opens and a trivial query runs; false on any failure.
        /// </summary>
        internal static bool ChequearConexion()
        {
            try
            {
                using (var conn = Abrir())
                using (var cmd = Comando(conn, "SELECT 1"))
                {
                    cmd.ExecuteScalar();
                    return true;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Runs a query and returns its rows. Errors reach the caller.
        /// </summary>
        internal static DataTable EjecutarParaSoloLectura(string sql, params (string nombre, object valor)[] parametros)
        {
            using (var conn = Abrir())
            using (var cmd = Comando(conn, sql, parametros))
            using (var reader = cmd.ExecuteReader())
            {
                var dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        /// <summary>
        /// Runs a statement and returns the number of rows it touched. Errors reach the caller.
        /// </summary>
        internal static int Ejecutar(string sql, params (string nombre, object valor)[] parametros)
        {
            using (var conn = Abrir())
            using (var cmd = Comando(conn, sql, parametros))
                return cmd.ExecuteNonQuery();
        }

        private static DbConnection Abrir()
        {
            var settings = ConfigurationManager.ConnectionStrings["SQLServer"];
            var conn = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            conn.ConnectionString = settings.ConnectionString;
            conn.Open();
            return conn;
        }

        private static DbCommand Comando(DbConnection conn, string sql, params (string nombre, object valor)[] parametros)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var p in parametros)
            {
                var param = cmd.CreateParameter();
                param.ParameterName = p.nombre;
                param.Value = p.valor ?? DBNull.Value;
                cmd.Parameters.Add(param);
            }
            return cmd;
        }
    }
}
