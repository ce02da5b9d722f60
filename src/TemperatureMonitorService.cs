/*
 * Watches five temperature probes read from the sensor board, logs their readings and locks the
 * areas tied to a probe that stays over its maximum. Start builds the monitors from configuration
 * and must run before StartCheckLockout, which launches two loops sharing the cts token.
 * RunMonitor reads all probes once a minute, raises offline events and logs periodically, storing
 * each reading in tempsCheck. CheckLockout scans that snapshot every second to apply the max and
 * min rules. Locks are written through the repository, cached in each monitor's Locked flag and
 * cleared by the reset methods.
 */
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataModel.Repositories;

namespace Service.TemperatureMonitor
{
    public class TemperatureMonitorService : ITemperatureMonitorService
    {
        private const string SERVICE_NAME = "Temperature Monitor Service";

        /// <summary>
        /// Minutes between logged temperature lines; the constructor forces it to 15 when the
        /// setting is zero or negative.
        /// </summary>
        private int TempLogInterval;

        private Logger temperatureLogger = LogManager.GetLogger("temperatureLogger");
        /// <summary>
        /// Starts at MinValue so the first RunMonitor pass logs at once.
        /// </summary>
        private DateTime _lastReportTime = DateTime.MinValue;
        private IDeviceService deviceService;
        private ISensorBoard sensorBoard;
        private IConfigurationService configurationService;
        private IEquipmentRepository repository;
        private CancellationTokenSource cts;
        private TaskScheduler scheduler;
        /// <summary>
        /// Latest reading per probe id, written by RunMonitor through CheckProbesStatus and read
        /// every second by CheckLockout; it also serves as the previous reading when detecting
        /// probes that go offline.
        /// </summary>
        private Dictionary<int, decimal?> tempsCheck;
        /// <summary>
        /// Seconds left before lockout per probe id, as text, filled in while a probe is over its
        /// maximum with the operator menu open and cleared to null on any pass that reaches the
        /// normal branch.
        /// </summary>
        public Dictionary<int, string> CountDownForLockout;
        /// <summary>
        /// Set from outside this class; while true, CheckLockout publishes countdowns and pulls
        /// each normal probe's TempThreshold to now on every pass.
        /// </summary>
        public bool IsOperatorMenuOpen;
        /// <summary>
        /// Counts normal passes across all monitors together in CheckLockout; on reaching 3 it
        /// resets the TempThreshold of the monitor being checked and starts over.
        /// </summary>
        public int counter;

        public event EventHandler <string> TemperatureLockoutTriggered;
        public event EventHandler<string> TemperatureUnlockoutTriggered;
        public event EventHandler <string> TemperatureThresholdExceeded;
        public event EventHandler <string> TemperatureUnderMinTemp;
        public event EventHandler<string> ProbeGoesOffline;

        public List<TemperatureMonitor> TemperatureMonitors { get; private set; }

        // Raise the event when the service has started successfully
        // This is primarily so that we can restart our Temperature Probes when the service restarts
        public event EventHandler ServiceStarted;

        /// <summary>
        /// Only reads the log interval and creates empty collections; the sensor board, the
        /// monitors and the cancellation source are set up later in Start.
        /// </summary>
        public TemperatureMonitorService(IDeviceService deviceService, IConfigurationService configurationService, IEquipmentRepository repository)
        {
            temperatureLogger.Info($"Temperature Monitor Service - Creating new instance and initializing Settings");

            this.deviceService = deviceService;
            this.configurationService = configurationService;
            this.repository = repository;

            //Temp Logging Interval
            TempLogInterval = configurationService.GetValue(SettingNames.TEMPERATURELOGINTERVAL, 0);
            TempLogInterval = TempLogInterval > 0 ? TempLogInterval : 15;
            TemperatureMonitors = new List<TemperatureMonitor>();
            scheduler = TaskScheduler.Default;
            tempsCheck = new Dictionary<int, decimal?>();
            CountDownForLockout = new Dictionary<int, string>();
            counter = 0;
        }

        /// <summary>
        /// Splits a comma separated area list and trims each entry, so "Door A, Door B" gives
        /// ["Door A", "Door B"]; null or empty input gives an empty list, and empty entries such as
        /// in "A,,B" are kept as empty strings. Errors are logged and yield an empty list.
        /// </summary>
        private List<string> parseAreas(string areas)
        {
            var returnValue = new List<string>();
            try
            {
                if (!string.IsNullOrEmpty(areas))
                {
                    returnValue = areas.Split(',').ToList();
                    returnValue = returnValue.Select(y => y.Trim()).ToList();
                }
            }
            catch (Exception ex)
            {
                temperatureLogger.Error(ex, $"An unhandled exception has occurred parsing areas {areas}");
            }
            return returnValue;
        }

        /// <summary>
        /// Fetches the sensor board, creates a fresh cancellation source and rebuilds the five
        /// monitors, ids 1 to 5, from their settings; it starts no loops itself.
        /// </summary>
        public void Start()
        {
            sensorBoard = deviceService.GetDevice<ISensorBoard>();
            //Setup monitors
            cts = new CancellationTokenSource();

            // Max and Shutdown default to 0 when unset; Max 0 disables the max-temperature
            // lockout, and Shutdown 0 locks on the first over-max pass.
            TemperatureMonitors = new List<TemperatureMonitor>
            {
                new TemperatureMonitor(1)
                {
                    AreaNames = parseAreas(configurationService.GetValue(SettingNames.TEMPMONITOR_1_AREAS)),
                    Locked = IsTempSensorLocked(1),
                    Max = configurationService.GetValue(SettingNames.TEMPMONITOR_1_MAX, 0),
                    Offset = configurationService.GetValue(SettingNames.TEMPMONITOR_1_OFFSET, 0),
                    Shutdown = configurationService.GetValue(SettingNames.TEMPMONITOR_1_SHUTDOWN, 0),
                    Min = configurationService.GetValue(SettingNames.TEMPMONITOR_1_MIN)
                },
                new TemperatureMonitor(2)
                {
                    AreaNames = parseAreas(configurationService.GetValue(SettingNames.TEMPMONITOR_2_AREAS)),
                    Locked = IsTempSensorLocked(2),
                    Max = configurationService.GetValue(SettingNames.TEMPMONITOR_2_MAX, 0),
                    Offset = configurationService.GetValue(SettingNames.TEMPMONITOR_2_OFFSET, 0),
                    Shutdown = configurationService.GetValue(SettingNames.TEMPMONITOR_2_SHUTDOWN, 0),
                    Min = configurationService.GetValue(SettingNames.TEMPMONITOR_2_MIN)
                },
                new TemperatureMonitor(3)
                {
                    AreaNames = parseAreas(configurationService.GetValue(SettingNames.TEMPMONITOR_3_AREAS)),
                    Locked = IsTempSensorLocked(3),
                    Max = configurationService.GetValue(SettingNames.TEMPMONITOR_3_MAX, 0),
                    Offset = configurationService.GetValue(SettingNames.TEMPMONITOR_3_OFFSET, 0),
                    Shutdown = configurationService.GetValue(SettingNames.TEMPMONITOR_3_SHUTDOWN, 0),
                    Min = configurationService.GetValue(SettingNames.TEMPMONITOR_3_MIN)
                },
                new TemperatureMonitor(4)
                {
                    AreaNames = parseAreas(configurationService.GetValue(SettingNames.TEMPMONITOR_4_AREAS)),
                    Locked = IsTempSensorLocked(4),
                    Max = configurationService.GetValue(SettingNames.TEMPMONITOR_4_MAX, 0),
                    Offset = configurationService.GetValue(SettingNames.TEMPMONITOR_4_OFFSET, 0),
                    Shutdown = configurationService.GetValue(SettingNames.TEMPMONITOR_4_SHUTDOWN, 0),
                    Min = configurationService.GetValue(SettingNames.TEMPMONITOR_4_MIN)
                },
                new TemperatureMonitor(5)
                {
                    AreaNames = parseAreas(configurationService.GetValue(SettingNames.TEMPMONITOR_5_AREAS)),
                    Locked = IsTempSensorLocked(5),
                    Max = configurationService.GetValue(SettingNames.TEMPMONITOR_5_MAX, 0),
                    Offset = configurationService.GetValue(SettingNames.TEMPMONITOR_5_OFFSET, 0),
                    Shutdown = configurationService.GetValue(SettingNames.TEMPMONITOR_5_SHUTDOWN, 0),
                    Min = configurationService.GetValue(SettingNames.TEMPMONITOR_5_MIN)
                }
            };

            // Raise the event so that subscribers can get setup information we only get on startup.
            ServiceStarted?.Invoke(this, EventArgs.Empty);

            // Gives every probe id a countdown entry before the loops run, so readers of the
            // dictionary find a key for each probe.
            CountDownForLockout[TemperatureMonitors[0].Id] = null;
            CountDownForLockout[TemperatureMonitors[1].Id] = null;
            CountDownForLockout[TemperatureMonitors[2].Id] = null;
            CountDownForLockout[TemperatureMonitors[3].Id] = null;
            CountDownForLockout[TemperatureMonitors[4].Id] = null;
        }

        /// <summary>
        /// Signals both loops started by StartCheckLockout, and RunMonitor wakes from its minute
        /// wait at once; requires Start to have run, since cts is created there.
        /// </summary>
        public void Stop()
        {
            cts.Cancel();
        }

        public void StartCheckLockout()
        {
            // Both tasks take the token, so a source already cancelled keeps them from starting;
            // LongRunning fits loops that block until cancellation.
            Task.Factory.StartNew(() => { RunMonitor(); }, cts.Token, TaskCreationOptions.LongRunning, scheduler);
            Task.Factory.StartNew(() => { CheckLockout(); }, cts.Token, TaskCreationOptions.LongRunning, scheduler);
        }
        public Dictionary<int, decimal?> GetTemperatures()
        {
            // Each probe's configured offset goes with the read, keyed by probe id, with 0 when
            // the setting is unset.
            return sensorBoard.GetTemperatures(new Dictionary<int, decimal?>
            {
                { 1, configurationService.GetValue(SettingNames.TEMPMONITOR_1_OFFSET, 0M) },
                { 2, configurationService.GetValue(SettingNames.TEMPMONITOR_2_OFFSET, 0M) },
                { 3, configurationService.GetValue(SettingNames.TEMPMONITOR_3_OFFSET, 0M) },
                { 4, configurationService.GetValue(SettingNames.TEMPMONITOR_4_OFFSET, 0M) },
                { 5, configurationService.GetValue(SettingNames.TEMPMONITOR_5_OFFSET, 0M) }
            });
        }

        /// <summary>
        /// Compares a new reading with the previous snapshot and raises ProbeGoesOffline only for
        /// probes whose value has just become null, then keeps the new reading as the snapshot.
        /// </summary>
        private void CheckProbesStatus(Dictionary<int, decimal?> temps)
        {
            if (tempsCheck == null)
            {
                tempsCheck = temps;
            }
            else
            {
                // Except on key/value pairs keeps only entries that differ from the last reading.
                // Example: last {1: 70.5}, now {1: null} keeps (1, null) and raises the event; a
                // second null reading equals the stored pair and raises nothing.
                var status = temps.Except(tempsCheck).ToDictionary(x => x.Key, x => x.Value);
                if (status.Count > 0)
                {
                    foreach (var tempStatus in status)
                    {
                        if(tempStatus.Value == null)
                        {
                            ProbeGoesOffline?.Invoke(this, $"Temperature Probe #{tempStatus.Key} is OFFLINE");
                            Task.Delay(2000);
                        }
                    }
                }
                tempsCheck = temps;
            }
        }

        /// <summary>
        /// Runs until Stop: reads every probe, checks for probes going offline and logs a line once
        /// TempLogInterval minutes have passed since the last one.
        /// </summary>
        public void RunMonitor()
        {
            while (!cts.IsCancellationRequested)
            {
                var temps = GetTemperatures();

                CheckProbesStatus(temps);

                //Logging of temperatures to file every x minutes based on settings
                if (TempLogInterval > 0)
                {
                    DateTime now = DateTime.Now;
                    // With an interval of 15, a pass at 10:00 logs, and the next line comes from
                    // the first pass at or after 10:15, since passes are about a minute apart.
                    if (now - _lastReportTime >= TimeSpan.FromMinutes(TempLogInterval))
                    {
                        temperatureLogger.Info(TempLogOutput(temps));
                        _lastReportTime = now;
                    }
                }

                //Sleep for one minute then check again
                cts.Token.WaitHandle.WaitOne(new TimeSpan(0, 1, 0));
            }
        }

        /// <summary>
        /// Every second applies each monitor's max and min rules to the latest snapshot. A monitor
        /// over its max is locked once TempThreshold plus Shutdown minutes has passed; passes in
        /// the normal branch keep pulling TempThreshold up to now, so it marks roughly when the
        /// probe last read normal.
        /// </summary>
        private void CheckLockout()
        {
            while (!cts.IsCancellationRequested)
            {
                Thread.Sleep(1000);
                // Reads the board directly when the snapshot holds no live value, such as before
                // RunMonitor has stored a reading with one.
                if (tempsCheck == null || !tempsCheck.Values.Any(x => x != null))
                {
                    
                    tempsCheck = GetTemperatures();
                }
                // Probe ids with no matching monitor fall through every branch untouched.
                foreach (var temp in tempsCheck)
                {
                    var currentMonitor = TemperatureMonitors.Where(x => x.Id == temp.Key).FirstOrDefault();

                    //check for max temp lockout
                    if (currentMonitor!=null && !currentMonitor.Locked && currentMonitor.Max != 0 && temp.Value >= currentMonitor.Max)
                    {
                        // Throttles the exceeded warning to once a minute per monitor;
                        // TempThresholdMessageSent starts at MinValue, so the first one goes out
                        // at once.
                        if (currentMonitor.TempThresholdMessageSent.AddMinutes(1) < DateTime.Now)
                        {
                            temperatureLogger.Warn(
                            $"{SERVICE_NAME} - Temperature Probe #{currentMonitor.Id} Max Temperature Value Exceeded - Max: {currentMonitor.Max}° Current: {temp.Value}°");
                            TemperatureThresholdExceeded?.Invoke(this,
                            $"Temperature Probe #{currentMonitor.Id} Max Temperature Value Exceeded - Max: {currentMonitor.Max}° Current: {temp.Value}°");
                            currentMonitor.TempThresholdMessageSent = DateTime.Now;
                        }
                        if (IsOperatorMenuOpen)
                        {
                            // Seconds until lockout, going negative once the deadline has passed.
                            // Example: TempThreshold 10:00:00, Shutdown 5, now 10:02:30 gives 150.
                            double timer = Math.Round((currentMonitor.TempThreshold.AddMinutes(currentMonitor.Shutdown) - DateTime.Now).TotalSeconds);
                            CountDownForLockout[currentMonitor.Id] = timer.ToString();
                        }
                        // Before the deadline the monitor is skipped for this pass; with Shutdown
                        // 0 this check fails and the lock follows on the first over-max pass.
                        if (currentMonitor.Shutdown > 0 && currentMonitor.TempThreshold.AddMinutes(currentMonitor.Shutdown) >= DateTime.Now)
                        {
                            continue;
                        }
                        temperatureLogger.Error($"{SERVICE_NAME} - Max Temperature ({currentMonitor.Max})° Exceeded shutdown time limit for {string.Join(", ", currentMonitor.AreaNames)}");
                        // Persists the lock for every area of this monitor, then caches it in
                        // Locked, which keeps the max branch from matching again until a reset.
                        repository.SetTempLockByAreas(currentMonitor.AreaNames, true);
                        currentMonitor.Locked = true;
                        TemperatureLockoutTriggered?.Invoke(this, $"Max Temperature ({currentMonitor.Max})° Exceeded shutdown time limit for {string.Join(", ", currentMonitor.AreaNames)}");
                    }
                    else if (currentMonitor != null && decimal.TryParse(currentMonitor.Min, out var min) && min >= temp.Value)
                    {
                        // TempThreshold doubles here as the next allowed time for this alert, so
                        // the under-min event fires at most once every ten minutes per monitor; a
                        // Min that is empty or not a number disables this check, and a null
                        // reading never matches.
                        if (currentMonitor.TempThreshold < DateTime.Now)
                        {
                            currentMonitor.TempThreshold = DateTime.Now.AddMinutes(10);
                            TemperatureUnderMinTemp?.Invoke(this, $"Min Temperature Exceeded - ({temp.Value})° {string.Join(", ", currentMonitor.AreaNames)}");
                        }
                        continue;
                    }
                    else if (currentMonitor != null)
                    {
                        // A reading in range, a null reading, or a locked monitor that is not
                        // under its minimum lands here, since comparisons with null are false and
                        // the max branch skips locked monitors.
                        CountDownForLockout[currentMonitor.Id] = null;
                        // With the operator menu open TempThreshold follows now on every pass;
                        // otherwise only on every third normal pass counted across all monitors.
                        if (IsOperatorMenuOpen)
                        {
                            currentMonitor.TempThreshold = DateTime.Now;
                        }
                        else
                        {
                            counter++;
                            if (counter == 3)
                            {
                                currentMonitor.TempThreshold = DateTime.Now;
                                counter = 0;
                            }
                        }
                    }
                }
            }
            //three more seconds in case monitors take time to refresh states
            cts.Token.WaitHandle.WaitOne(new TimeSpan(0, 0, 3));
        }

        /// <summary>
        /// Builds one log line such as "Current Temperatures T1: 72.5°F T2: OFF ", where OFF marks
        /// a null reading; entries follow the dictionary's order.
        /// </summary>
        public string TempLogOutput(Dictionary<int, decimal?> temps)
        {
            var output = "Current Temperatures ";
            var value = string.Empty;
            foreach (var temp in temps)
            {
                value = temp.Value != null ? temp.Value + "°F" : "OFF";
                output += string.Format("T{0}: {1} ", temp.Key, value);
            }
            return output;
        }

        /// <summary>
        /// Returns the cached Locked flag when set; otherwise asks the repository only for monitors
        /// with both Max and Shutdown above zero and caches that answer. Unknown ids return false.
        /// </summary>
        public bool IsTempSensorLocked(int id)
        {
            var result = false;
            var monitor = TemperatureMonitors.Where(x => x.Id == id).FirstOrDefault();
            if (monitor != null)
            {
                if (monitor.Locked)
                {
                    result = true;
                }
                else if (monitor.Max > 0 && monitor.Shutdown > 0)
                {
                    monitor.Locked = result = repository.IsTempProbeLocked(monitor.AreaNames);
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the stored lock for the monitor's areas, resets its Locked flag and raises the
        /// unlock event; an unknown id or an error is logged and nothing is thrown.
        /// </summary>
        public void ResetTempSensorLock(int id)
        {
            try
            {
                var monitor = TemperatureMonitors.Where(x => x.Id == id).FirstOrDefault();
                if (monitor != null)
                {
                    // The repository is updated first, so if it throws, the cached flag stays set
                    // and no event is raised.
                    repository.SetTempLockByAreas(monitor.AreaNames, false);
                    monitor.Locked = false;
                    TemperatureUnlockoutTriggered?.Invoke(this, $"Tempature Probe #{id} is unlocked");
                    temperatureLogger.Info($"Temperature Monitor Service - ResetTempSensorLock - Resetting locks on {string.Join(", ", monitor.AreaNames)}");
                }
                else
                {
                    temperatureLogger.Error($"{SERVICE_NAME} - ResetTempSensorLock - No Temperature Probe exists with Id: {id}");
                }
            }
            catch (Exception ex)
            {
                temperatureLogger.Error(ex, $"Temperature Monitor Service - ResetTempSensorLock - An unhandled Exception has occurred");
            }
        }

        /// <summary>
        /// Clears every stored lock in the repository, then every monitor's Locked flag; unlike the
        /// single reset it raises no unlock event, and errors are only logged.
        /// </summary>
        public void ResetAllTempLocks()
        {
            try
            {
                repository.ResetTempLocks();
                // Runs only after the repository call succeeds, so a failure leaves the cached
                // flags as they were.
                TemperatureMonitors.ForEach(x => x.Locked = false);
                temperatureLogger.Info($"Temperature Monitor Service - ResetAllTempLocks - Resetting all Temperature locks on Products");
            }
            catch (Exception ex)
            {
                temperatureLogger.Error(ex, $"Temperature Monitor Service - ResetAllTempLocks - An unhandled exception has occurred");
            }
        }
    }
}
