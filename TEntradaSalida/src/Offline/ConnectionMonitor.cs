/*
 * Watches the SQL Server connection on thread-pool timers. Two consecutive failed checks become a
 * lost-connection state, and the next success after that becomes a restored one. Start runs the
 * full mode: each health tick raises HealthCheckStatus around the check and switches
 * OfflineManager between offline and online, while a second timer refreshes the offline cache
 * whenever the app is not offline. StartHealthCheckOnly runs a lighter mode that only invokes the
 * caller's two callbacks and never touches OfflineManager. Both modes share the failure counter
 * and the _isChecking flag, and Stop disposes whichever timers exist.
 */
using System;
using System.Threading;

namespace TEntradaSalida.Offline
{
    internal static class ConnectionMonitor
    {
        private static Timer _healthTimer;
        private static Timer _refreshTimer;
        /// <summary>
        /// Set while a health check runs, so a tick that finds it set returns at once instead of
        /// overlapping a slow check or a long SetOnline sync.
        /// </summary>
        private static volatile bool _isChecking;
        private static volatile bool _isRefreshing;
        /// <summary>
        /// Failed checks since the last success; any successful check resets it to zero.
        /// </summary>
        private static int _consecutiveFailures;
        /// <summary>
        /// With the 30 s period this means a failure at the 5 s check and another at the 35 s check
        /// declare the connection lost on the second one.
        /// </summary>
        private const int FailThreshold = 2;
        private static Action _onConnectionLost;
        private static Action _onConnectionRestored;
        private static volatile bool _healthCheckOnly;
        /// <summary>
        /// Outage state for health-only mode, so each callback fires once per transition rather
        /// than on every failing or succeeding tick.
        /// </summary>
        private static volatile bool _wasDisconnected;

        /// <summary>
        /// Raised by HealthCheck with true just before it queries the server and false after, each
        /// time with the cached legajo count, or 0 when counting throws.
        /// </summary>
        internal static event Action<bool, int> HealthCheckStatus;

        /// <summary>
        /// Just monitors connection,
        /// fires external callbacks, no emergency mode.
        /// </summary>
        internal static void StartHealthCheckOnly(Action onLost, Action onRestored)
        {
            _healthCheckOnly = true;
            _wasDisconnected = false;
            _onConnectionLost = onLost;
            _onConnectionRestored = onRestored;
            _consecutiveFailures = 0;
            // First check after 5 s, then every 30 s.
            _healthTimer = new Timer(HealthCheckSimple, null, 5000, 30000);
            Acceso.uAreu.HuellaLog.Write("OFFLINE MONITOR: started health-only mode (no emergency)");
        }

        private static void HealthCheckSimple(object state)
        {
            if (_isChecking) return;
            _isChecking = true;
            try
            {
                bool ok = Global.Datos.SQLServer.ChequearConexion();
                if (ok)
                {
                    _consecutiveFailures = 0;
                    // Only a success that follows a reported loss fires the restored callback; an
                    // ordinary success just clears the counter.
                    if (_wasDisconnected)
                    {
                        _wasDisconnected = false;
                        _onConnectionRestored?.Invoke();
                    }
                }
                else
                {
                    _consecutiveFailures++;
                    if (_consecutiveFailures >= FailThreshold && !_wasDisconnected)
                    {
                        _wasDisconnected = true;
                        _onConnectionLost?.Invoke();
                    }
                }
            }
            catch
            {
                _consecutiveFailures++;
                if (_consecutiveFailures >= FailThreshold && !_wasDisconnected)
                {
                    _wasDisconnected = true;
                    _onConnectionLost?.Invoke();
                }
            }
            finally { _isChecking = false; }
        }

        internal static void Start()
        {
            _consecutiveFailures = 0;
            _healthTimer = new Timer(HealthCheck, null, 5000, 30000);
            // Cache refresh begins 15 s after start and repeats every 5 minutes.
            _refreshTimer = new Timer(RefreshCache, null, 15000, 300000);
            Acceso.uAreu.HuellaLog.Write("OFFLINE MONITOR: started (health=30s, refresh=5min)");
        }

        internal static void Stop()
        {
            if (_healthTimer != null)
            {
                _healthTimer.Dispose();
                _healthTimer = null;
            }
            if (_refreshTimer != null)
            {
                _refreshTimer.Dispose();
                _refreshTimer = null;
            }
            Acceso.uAreu.HuellaLog.Write("OFFLINE MONITOR: stopped");
        }

        private static void HealthCheck(object state)
        {
            if (_isChecking) return;
            _isChecking = true;
            int cacheCount = 0;
            try
            {
                cacheCount = OfflineCache.GetCachedLegajosCount();
            }
            catch { }
            // This fires before the check, so a listener sees true even when the check then takes
            // long or fails.
            HealthCheckStatus?.Invoke(true, cacheCount);

            try
            {
                bool ok = Global.Datos.SQLServer.ChequearConexion();
                if (ok)
                {
                    if (_consecutiveFailures > 0)
                        Acceso.uAreu.HuellaLog.Write("OFFLINE MONITOR: conexion restaurada (fallos previos=" + _consecutiveFailures + ")");
                    _consecutiveFailures = 0;
                    // SetOnline runs here on the timer thread, so the queue sync and cache refresh
                    // finish before _isChecking is cleared and no tick runs meanwhile.
                    if (OfflineManager.IsOffline)
                        OfflineManager.SetOnline();
                }
                else
                {
                    _consecutiveFailures++;
                    Acceso.uAreu.HuellaLog.Write("OFFLINE MONITOR: fallo #" + _consecutiveFailures);
                    // The IsOffline test makes further failures after the switch only log, without
                    // calling SetOffline again.
                    if (_consecutiveFailures >= FailThreshold && !OfflineManager.IsOffline)
                        OfflineManager.SetOffline();
                }
            }
            catch (Exception ex)
            {
                _consecutiveFailures++;
                Acceso.uAreu.HuellaLog.Write("OFFLINE MONITOR ERROR: " + ex.Message + " (fallo #" + _consecutiveFailures + ")");
                if (_consecutiveFailures >= FailThreshold && !OfflineManager.IsOffline)
                    OfflineManager.SetOffline();
            }
            finally
            {
                _isChecking = false;
                try
                {
                    cacheCount = OfflineCache.GetCachedLegajosCount();
                }
                catch { }
                HealthCheckStatus?.Invoke(false, cacheCount);
            }
        }

        private static void RefreshCache(object state)
        {
            // No refresh while offline because the server is unreachable; the refresh after
            // reconnecting is done by SetOnline itself.
            if (_isRefreshing || OfflineManager.IsOffline) return;
            _isRefreshing = true;
            try { OfflineCache.RefreshAll(); }
            catch (Exception ex) { Acceso.uAreu.HuellaLog.Write("OFFLINE MONITOR REFRESH ERROR: " + ex.Message); }
            finally { _isRefreshing = false; }
        }
    }
}
