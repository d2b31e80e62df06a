using System;
using Acceso.uAreu;
using Global.Datos;

namespace Acceso.Clases.Datos.RRHH
{
    /// <summary>
    /// A clock-in of the central database's table DONEFichadas.
    /// </summary>
    internal class RRHHFichadas
    {
        public int nLegajoID;
        public string sLegajoID;
        public DateTime dRegistro;
        public string sOrigen;
        public int nTerminalId;
        public int nSucursalID;
        public string sEntraSale;

        /// <summary>
        /// Records the clock-in centrally. sEntraSale is decided here: "E" when the legajo has no
        /// earlier clock-in that day or its last one was "S", else "S". Returns false, without
        /// throwing, when the central database cannot take the row.
        /// </summary>
        public bool Actualizar()
        {
            try
            {
                var ultima = SQLServer.EjecutarParaSoloLectura(
                    "SELECT sEntraSale FROM DONEFichadas WHERE nLegajoID = @leg AND dRegistro = " +
                    "(SELECT MAX(dRegistro) FROM DONEFichadas WHERE nLegajoID = @leg AND dRegistro >= @dia AND dRegistro < @reg)",
                    ("@leg", nLegajoID), ("@dia", dRegistro.Date), ("@reg", dRegistro));
                sEntraSale = ultima.Rows.Count == 0 || ultima.Rows[0]["sEntraSale"].ToString() == "S" ? "E" : "S";

                SQLServer.Ejecutar(
                    "INSERT INTO DONEFichadas (nLegajoID, sLegajoID, dRegistro, sEntraSale, sOrigen, nTerminalID, nSucursalID) " +
                    "VALUES (@leg, @num, @reg, @es, @ori, @ter, @suc)",
                    ("@leg", nLegajoID), ("@num", sLegajoID), ("@reg", dRegistro), ("@es", sEntraSale),
                    ("@ori", sOrigen), ("@ter", nTerminalId), ("@suc", nSucursalID));
                return true;
            }
            catch (Exception ex)
            {
                HuellaLog.Write("FICHADA ERROR legajo=" + sLegajoID + ": " + ex.Message);
                return false;
            }
        }
    }
}
