/*
 * Runs a plugin service that applies Wi-Fi and Bluetooth debug presets and captures firmware dumps
 * on Linux. At bind it builds the preset list from presets.json and TLV data read from the driver,
 * reads the last chosen preset from the "db" service, and applies it. Applying a preset edits the
 * firmware debug ini through bash, reloads the iwlwifi module and sends host and firmware settings
 * to the "bt" service; when that succeeds, the choice is stored back in db. Dumps run on a
 * background task guarded by an AutoResetEvent, and each result is moved into a timestamped folder
 * under m_LogDir. Unless no_collect was asked, the driver log and a Bluetooth trace are gathered
 * into that folder too, and users hear of outcomes through websocket notices.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Prinerel.Data.Message;
using Prinerel.Data.Message.Generic;

using WtfPlugin.Net.Api.Service.Events.Publisher.Data;

using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using WtfPlugin.Net.Api.Service.Proxy.Data;
using Evdaren.Data.Tlv.Parser;
using WiFi.Core.Api.Service.Linux;
using WiFi.Core.Imp.Service.Linux.Driver;
using Prinerel.Plugin.Net.WiFi.WiFiCore.Data;
using Prinerel.Plugin.Net.Tlv.EvdarenDb.TlvToDbConverter;
using WtfPlugin.Net.Api.Service.Proxy;


namespace Prinerel.Plugin.Net.WiFi.WiFiCore
{
    /// <summary>
    /// Endpoint methods carry ServiceEndPointUrl and the rest are helpers. m_ServiceContext
    /// supplies logging, service lookup and publishing; it is null until OnServiceBind, so every
    /// use goes through ?. and helpers still run, without logging or services, before bind.
    /// </summary>
    [ServiceBinding("prinerel")]
    internal class WiFiCoreService : IWtfService, IDisposable
    {
        /// <summary>
        /// Seconds a second Dump caller waits for the running dump before being refused; the two
        /// shorter constructors turn it into a TimeSpan.
        /// </summary>
        public const int DUMP_TIMEOUT = 5;


        /// <summary>
        /// constant for route to log hold files
        /// </summary>
        private const string CHROME_LOG_DIR = "/var/log";

        /// <summary>
        /// Route to log hold files: the environment variable CHROME_LOG_DIR when set (e.g. a folder
        /// of the program's own), else the constant.
        /// </summary>
        private readonly string m_LogDir = Environment.GetEnvironmentVariable(nameof(CHROME_LOG_DIR)) ?? CHROME_LOG_DIR;

        /// <summary>
        /// Object used when interacting with the whifidriver for dump related operations.
        /// </summary>
        private readonly ILinuxWiFiDriverService m_LinuxWiFiDriverService;

        /// <summary>
        /// Signaled when no dump is in progress.
        /// </summary>
        private readonly AutoResetEvent m_DumpFinishedEvent;

        /// <summary>
        /// Set in OnServiceBind; the null default is why every access in this class is
        /// null-conditional.
        /// </summary>
        private IServiceContext m_ServiceContext = null;

        /// <summary>
        /// Preset cache filled by GetPresets. Once it holds any entry it is returned without
        /// reloading, and both the name lookup in UpdatePresetData and the id lookup in SetPreset
        /// search it.
        /// </summary>
        private List<Preset> m_Presets = new List<Preset>();

        /// <summary>
        /// Set false only by DumpNoCollect; Dump reads it to decide whether a dump also collects
        /// the driver log and a Bluetooth trace.
        /// </summary>
        private bool m_DumpAndCollect = true;

        /// <summary>
        /// Preset currently in effect. UpdatePresetData replaces it when the stored name matches a
        /// cached preset, and SetPreset updates it in place; it stays null until one of them sets
        /// it.
        /// </summary>
        private PresetData m_PresetData = null;

        /// <summary>
        /// How long Dump blocks on m_DumpFinishedEvent before returning an error result.
        /// </summary>
        private TimeSpan m_DumpWaitTime;

        /// <summary>
        /// Uses the real Linux driver service and the DUMP_TIMEOUT wait.
        /// </summary>
        internal WiFiCoreService() : this(new LinuxWiFiDriverService(), TimeSpan.FromSeconds(DUMP_TIMEOUT))
        {
        }

        /// <summary>
        /// Lets a caller supply the driver service while keeping the default wait.
        /// </summary>
        internal WiFiCoreService(ILinuxWiFiDriverService linuxWiFiDriverService) : this(linuxWiFiDriverService, TimeSpan.FromSeconds(DUMP_TIMEOUT))
        {
        }

        internal WiFiCoreService(ILinuxWiFiDriverService linuxWiFiDriverService, TimeSpan dumpTimeout)
        {
            m_LinuxWiFiDriverService = linuxWiFiDriverService;
            // Created signaled, so the first Dump passes WaitOne at once; each finished dump task
            // sets it again for the next caller.
            m_DumpFinishedEvent = new AutoResetEvent(true);
            m_DumpWaitTime = dumpTimeout;
        }

        /// <summary>
        /// Order matters here: GetPresets must fill m_Presets before UpdatePresetData searches it
        /// by name, and SetPreset then needs the resolved m_PresetData.
        /// </summary>
        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;

            try {
                m_ServiceContext?.Logger.Debug("");

                // The returned list is ignored; the call is made for its side effect of filling
                // m_Presets.
                GetPresets();

                UpdatePresetData(ref m_PresetData);

                // Fields read from the db state or from presets.json can be null; each falls back
                // to the same default that UpdatePresetData starts from.
                if (m_PresetData.name == null) {
                    m_PresetData.name = "Enif";
                } 

                if (m_PresetData.bt_host == null) {
                    m_PresetData.bt_host = "Default";
                }

                if (m_PresetData.bt_fw == null) {
                    m_PresetData.bt_fw = "System";
                }

                // Reapplies the resolved preset at startup: the ini is rewritten, iwlwifi is
                // reloaded, Bluetooth is configured and, on success, the name is written back to
                // db. The returned OperationMessage is not checked.
                SetPreset(m_PresetData);

            } catch (Exception ex)
            {
                // An exception from any step is logged at Info level and the later steps are
                // skipped, but binding itself returns normally.
                m_ServiceContext?.Logger.Info($"Exception: {ex}.");
            }
        }

        /// <summary>
        /// A using block with an empty body disposes its object at once; using skips a null
        /// resource instead of dereferencing it.
        /// </summary>
        public void Dispose()
        {
            using (m_LinuxWiFiDriverService)
            {
            }
            using (m_DumpFinishedEvent)
            {
            }
        }

        /// <summary>
        /// Reads the db entry under key "state" and copies preset, bt_host_preset and bt_fw_preset
        /// into the ref arguments. Returns false when db cannot be resolved, the response is null
        /// or an exception occurs. In those cases the ref values keep what the caller passed,
        /// unless an assignment had already run; state is assigned before the three strings.
        /// </summary>
        bool GetStatePreset(ref JObject state, ref string star_name, ref string bt_host, ref string bt_fw)
        {
            try {
                m_ServiceContext?.Logger.Info("");

                // Up to 30 retries at 1000 ms, so a missing db service can block the caller for
                // about 30 s. RunStatus and OnServiceBind reach this through UpdatePresetData.
                IWtfServiceProxy db_core = ResolveService("db", 30, 1000);
                if (db_core == null)
                {
                    m_ServiceContext?.Logger.Info("Cannot resolve db");
                    return false;
                }
                JObject jo = new JObject();
                jo["key"] = "state";

                m_ServiceContext?.Logger.Info(
                    $"db get {jo["key"]}");

                // Synchronous call to the db "get" endpoint with a 10 s call timeout.
                CallReturnData<JObject> resp = db_core.Call<JObject, JObject>
                    (new CallData
                    {
                        EndPointUrl = "get",
                        CallTimeOut = TimeSpan.FromSeconds(10)
                    },
                    jo
                );

                if (resp == null)
                    return false;

                m_ServiceContext?.Logger.Info($"resp.Data: {resp.Data}");

                // A db without the state answers null; the caller's object is then kept.
                state               = resp.Data ?? state;
                star_name           = resp.Data["preset"].Value<string>();
                bt_host             = resp.Data["bt_host_preset"].Value<string>();
                bt_fw               = resp.Data["bt_fw_preset"].Value<string>();

    m_ServiceContext?.Logger.Info(star_name + ", " + bt_host + ", " + bt_fw);

                return true;

            }  catch (Exception ex)
            {
                m_ServiceContext?.Logger.Info($"Exception: {ex}.");
                return false;
            }
        }

        /// <summary>
        /// Performs a read-modify-write of the whole state object, so other keys in it survive.
        /// Only "preset" is changed, to presetData.name; bt_host_preset and bt_fw_preset are not
        /// written here.
        /// </summary>
        bool PutStatePreset(PresetData presetData)
        {
            string name = "";
            string bt_host = "";
            string bt_fw = "";

            try {
                m_ServiceContext?.Logger.Info("");

                JObject state = new JObject();
                // The result is not checked. If the read fails, state stays the empty object made
                // above, and the put then stores an object holding only preset.
                GetStatePreset(ref state, ref name, ref bt_host, ref bt_fw);

                m_ServiceContext?.Logger.Info($"state: {state}");

                // db is resolved a second time here, with the same 30 x 1000 ms retry budget as
                // the read.
                IWtfServiceProxy db_core = ResolveService("db", 30, 1000);
                if (db_core == null)
                {
                    m_ServiceContext?.Logger.Info("Cannot resolve db");
                    return false;
                }

                m_ServiceContext?.Logger.Info("update state preset to: " + presetData.name);
                state["preset"] = presetData.name;

                JObject jPut = new JObject();
                jPut["key"]   = "state";
                // The put payload mirrors the get: key names the entry, and value carries the full
                // state object.
                jPut["value"] = state;

                m_ServiceContext?.Logger.Info(
                    $"db put {jPut["key"]}");

                CallReturnData<JObject> resp = db_core.Call<JObject, JObject>
                    (new CallData
                    {
                        EndPointUrl = "put",
                        CallTimeOut = TimeSpan.FromSeconds(10)
                    },
                    jPut
                );

                if (resp == null)
                    return false;

                m_ServiceContext?.Logger.Info($"resp.Data: {resp.Data}");

                return true;

            }  catch (Exception ex)
            {
                m_ServiceContext?.Logger.Info($"Exception: {ex}.");
                return false;
            }
        }

        /// <summary>
        /// Writes go to the m_PresetData field directly. The name read from db, or "Enif" when the
        /// read fails, is matched against m_Presets by Name.
        /// </summary>
        bool UpdatePresetData(ref PresetData presetData)
        {
            // These defaults are what the lookup uses when GetStatePreset fails before assigning,
            // since it leaves the ref values untouched then.
            string star_name = "Enif";
            string bt_host = "Default";
            string bt_fw = "System";

            try {
                JObject state = new JObject();
                bool ret = GetStatePreset(ref state, ref star_name, ref bt_host, ref bt_fw);

                m_ServiceContext?.Logger.Debug($"persistent: {ret}, {star_name}, {bt_host}, {bt_fw}");

                Preset prst = null;
                // A name with no matching preset leaves m_PresetData as it was, so an earlier
                // choice, or null at first bind, stays in place.
                prst = m_Presets.Find(r =>
                    r.Name == star_name
                );
        
                if (prst != null) {
                    m_ServiceContext?.Logger.Debug("prst: " + prst.PresetId + ", " + prst.WifiSrc + ", " + prst.BtHost + ", " + prst.BtFw);
                    m_PresetData = new PresetData();
                    m_PresetData.name      = prst.Name;
                    m_PresetData.preset_id = prst.PresetId;
                    m_PresetData.wifi_src  = prst.WifiSrc;
                    m_PresetData.wifi_name = prst.WifiName;

                    // Bluetooth values come from the stored state when the read succeeded and from
                    // the preset otherwise. Example: a successful read with bt_host_preset "H1"
                    // gives H1 even if the preset lists another host, while a failed read uses the
                    // preset's BtHost.
                    m_PresetData.bt_host   = (ret == true ? bt_host : prst.BtHost);
                    m_PresetData.bt_fw     = (ret == true ? bt_fw : prst.BtFw);
                }

                m_ServiceContext?.Logger.Debug("call SetPreset "
                     + m_PresetData.name + ", " + m_PresetData.wifi_name + ", " + m_PresetData.wifi_src + ", "
                      + m_PresetData.bt_host + ", " + m_PresetData.bt_fw );

                return true;

            }  catch (Exception ex)
            {
                m_ServiceContext?.Logger.Info($"Exception: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Reports the active preset id in Message. Result false with an empty Message means no
        /// preset has been resolved yet.
        /// </summary>
        [ServiceEndPointUrl("get_config")]
        internal OperationMessage GetConfig()
        {
            m_ServiceContext?.Logger.Debug("GetConfig");

            OperationMessage om = new OperationMessage();
            try
            {
                om.Result = (m_PresetData != null);
                om.Message = (m_PresetData == null ? "" : m_PresetData.preset_id);

                return om;
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error("GetConfig exception: " + ex.Message);

                om.Result = false;
                om.Message = "GetConfig exception: " + ex.Message;

                return om;
            }
        }

        /// <summary>
        /// Answering at all means the service is bound, so isOnline is set to true without further
        /// checks.
        /// </summary>
        [ServiceEndPointUrl("isOnline")]
        internal JObject IsOnline()
        {
            m_ServiceContext?.Logger.Debug("IsOnline");

            JObject jo = new JObject();
            try
            {
                jo["isOnline"] = true;

                return jo;
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error("IsOnline exception: " + ex.Message);

                jo["isOnline"] = false;
                return jo;
            }
        }

        /// <summary>
        /// Refreshes m_PresetData from db on every call, so the reported Bluetooth values follow
        /// the stored state. That refresh can wait up to about 30 s for db to resolve;
        /// offline_reason is sent empty.
        /// </summary>
        [ServiceEndPointUrl("commands/run_status")]
        internal JObject RunStatus()
        {
            m_ServiceContext?.Logger.Debug("RunStatus");

            UpdatePresetData(ref m_PresetData);

            JObject jo = new JObject();
            try
            {
                jo["isOnline"] = true;
                jo["offline_reason"] = "";
                jo["bt_host_preset"] = m_PresetData.bt_host;
                jo["bt_fw_preset"] = m_PresetData.bt_fw;

                return jo;
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error("IsOnline exception: " + ex.Message);

                jo["isOnline"] = false;
                return jo;
            }
        }


        /// <summary>
        /// Missing Wi-Fi or Bluetooth fields are filled from the cached preset with the same
        /// preset_id, and wifi_src is checked. The firmware ini is then edited, iwlwifi is
        /// reloaded, and Bluetooth is configured through the bt service.
        /// </summary>
        [ServiceEndPointUrl("set_preset")]
        internal OperationMessage SetPreset(PresetData presetData)
        {
            OperationMessage om = new OperationMessage();

            try
            {
                m_ServiceContext?.Logger.Info("presetData:\r\n                    "
                     + presetData.preset_id + ", " + presetData.wifi_src + ",\r\n                    "
                      + presetData.bt_host + ", " + presetData.bt_fw);

                // An empty id is refused before any shell command runs.
                if (presetData.preset_id == string.Empty)
                {
                    m_ServiceContext?.Logger.Debug("preset_id empty");

                    om.Result = false;
                    om.Message = "Error set preset, preset_id cannot be empty";
                    return om;
                }

                // Any null or empty field triggers the lookup. Fields that were given are kept and
                // only missing ones are replaced. Example: preset_id "P1" with wifi_src "3" and
                // empty bt_host and bt_fw keeps wifi_src 3 and takes both Bluetooth values from
                // P1.
                if (presetData.wifi_src == null || presetData.bt_host == null 
                    || presetData.bt_fw == null || presetData.wifi_src.Length == 0 
                    || presetData.bt_host.Length == 0 || presetData.bt_fw.Length == 0)
                {
                    m_ServiceContext?.Logger.Debug("find preset details by preset_id P00..");

                    Preset prst = null;
                    prst = m_Presets.Find(r =>
                        r.PresetId == presetData.preset_id
                    );
        
                    if (prst == null) {
                        m_ServiceContext?.Logger.Debug("cannot find prst by id " + presetData.preset_id);
                        om.Result = false;
                        om.Message = "Error set bt preset, cannot find prst by id";
                        return om;
                    }

                    m_ServiceContext?.Logger.Debug("found prst: " + prst.PresetId + ", " + prst.Name + ", " + prst.WifiSrc + ", " + prst.BtHost + ", " + prst.BtFw);

                    // name is set only on this path. A request carrying all three fields keeps
                    // whatever name it sent, and the notices and PutStatePreset use that name.
                    presetData.name = prst.Name;

                    if (presetData.wifi_src == null || presetData.wifi_src.Length == 0) {
                        m_ServiceContext?.Logger.Debug("set wifi_src");
                        presetData.wifi_src = prst.WifiSrc;
                    }

                    if (presetData.bt_host == null || presetData.bt_host.Length == 0) {
                        m_ServiceContext?.Logger.Debug("set bt_host");
                        presetData.bt_host = prst.BtHost;
                    }

                    if (presetData.bt_fw == null || presetData.bt_fw.Length == 0) {
                        m_ServiceContext?.Logger.Debug("set bt_fw");
                        presetData.bt_fw = prst.BtFw;
                    }
                }


                m_ServiceContext?.Logger.Debug("wifi_src: " + presetData.wifi_src);

                // wifi_src is spliced into the sed replacement and the bash command line, so only
                // letters, digits, '_', '-' and '.' are accepted. Anything else returns before a
                // command runs.
                if (presetData.wifi_src != null
                    && !presetData.wifi_src.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '.'))
                {
                    m_ServiceContext?.Logger.Debug("wifi_src invalid");
                    om.Result = false;
                    om.Message = "Error set preset, wifi_src is invalid";
                    return om;
                }

                // Rewrites every FW_DBG_PRESET= line of the ini to the chosen source; ExecCmd
                // escapes the inner double quotes for bash -c.
                string cmd = "sed -i \"s/FW_DBG_PRESET=.*/FW_DBG_PRESET=" + presetData.wifi_src + "/g\" /lib/firmware/iwl-dbg-cfg.ini";
                m_ServiceContext?.Logger.Debug("ini cmd: " + cmd);
                ExecCmd(cmd);

                // Unloading and then loading the module makes the driver read the edited ini, so
                // the ini must be written first. The exit codes of these commands are not read.
                cmd = "modprobe iwlwifi -r";
                m_ServiceContext?.Logger.Debug("stop cmd: " + cmd);
                ExecCmd(cmd);
                cmd = "modprobe iwlwifi";
                m_ServiceContext?.Logger.Debug("start cmd: " + cmd);
                ExecCmd(cmd);

                // wifi is true without any check of the shell results, so om.Result follows the
                // Bluetooth outcome alone.
                bool wifi = true;
                // This writes into m_PresetData, not presetData; it is made when no preset was
                // resolved before (no presets.json, or no preset of the stored name).
                m_PresetData ??= new PresetData();
                // preset_id is recorded even if Bluetooth fails below, while the Bluetooth fields
                // change only on success.
                m_PresetData.preset_id = presetData.preset_id;

                m_ServiceContext?.Logger.Debug("call SetBTPreset " + presetData.bt_host + ", " + presetData.bt_fw);
                
                bool bt = SetBTPreset(presetData.bt_host, presetData.bt_fw);

                if (bt == true)
                {
                    m_PresetData.bt_host = presetData.bt_host;
                    m_PresetData.bt_fw = presetData.bt_fw;
                }

                m_ServiceContext?.Logger.Info($"SetPreset WiFi: {wifi}, BT: {bt}");

                om.Result = (wifi & bt);

                // The choice is saved, and the success notice sent, only when Bluetooth
                // configuration also succeeded. Otherwise the stored state keeps the previous
                // preset and the user gets the error notice.
                if (om.Result == true) {
                    PutStatePreset(presetData);
                    NotifyUser("Preset " + presetData.name + " applied.", "SUCCESS");
                } else {
                    NotifyUser("Error apply preset " + presetData.name + ". ", "ERROR");
                }

            }
            catch (Exception ex)
            {
                // An exception at any step, including the shell helpers, gives Result false. The
                // message is returned to the caller and an error notice is sent.
                om.Result = false;
                om.Message = "Failed setting preset " + presetData.preset_id + " - " + ex.Message + ".";
                NotifyUser("Error apply preset " + presetData.wifi_name + ". ", "ERROR");

                m_ServiceContext?.Logger.Error(om.Message);
            }

            return om;
        }

        /// <summary>
        /// Returns the cached list, loading it first when it is empty. Result is true even if
        /// loading failed and the list is empty.
        /// </summary>
        [ServiceEndPointUrl("get_presets_internal")]
        internal OperationReturnDataGeneric<IEnumerable<Preset>> GetInternalPresets()
        {
            OperationReturnDataGeneric<IEnumerable<Preset>> om = new OperationReturnDataGeneric<IEnumerable<Preset>>();

            IList<Preset> presets = GetPresets();

            om.Result = true;
            om.Data = presets;
            return om;
            
        }

        /// <summary>
        /// The dump runs on a thread-pool task and this method returns at once. Result true means
        /// the task was started, not that the dump succeeded; the outcome reaches the user through
        /// notices.
        /// </summary>
        [ServiceEndPointUrl("commands/dump")]
        internal OperationMessage Dump()
        {
            m_ServiceContext?.Logger.Debug("Dump");

            OperationMessage om = new OperationMessage();
            try
            {
                // AutoResetEvent lets one caller through and resets, so at most one dump task runs
                // at a time. A second caller waits up to m_DumpWaitTime (5 s by default) and then
                // gets an error result.
                if ( !m_DumpFinishedEvent.WaitOne(m_DumpWaitTime))
                {
                    om.Result = false;
                    om.Message = "Error: Another Dump is already in progress.";

                    m_ServiceContext?.Logger.Error(om.Message);

                    return om;
                }

            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error(ex);
                om.Result = false;
                om.Message = "m_DumpFinishedEvent error: " + ex.Message + ".";
                return om;
            }

            // The flag is taken for this dump once it has its turn, and reset at once, so a
            // no_collect request affects only the dump it started and no earlier task can undo it.
            bool dumpAndCollect = m_DumpAndCollect;
            m_DumpAndCollect = true;
            
            // Attempt the dump.
            Task.Run(() =>
            {

                WsNotificationMessage msg = new WsNotificationMessage
                    {
                        Type = "SUCCESS",
                        Message = "trace_stop_notif",
                    };

                try
                {
                    // Dump the log.
                    string dumpRes = m_LinuxWiFiDriverService.Dump();

                    if (dumpRes != string.Empty)
                    {
                        // Handle collecting of log from BT, merging the wifi log with the bt log
                        // as part of common log, unless dump was invoke with no_collect

                        m_ServiceContext?.Logger.Debug("Dump Finished successfully. " + dumpRes);

                        msg.Data = "Collected data folder: " +  dumpRes;

                        // The return value is ignored; OnWiFiFWDumpReady and CollectBT send their
                        // own notices.
                        OnWiFiFWDumpReady(dumpRes, dumpAndCollect);
                    }
                    else
                    {
                        m_ServiceContext?.Logger.Error("Dump Failed");

                        NotifyUser("Error: Dump Failed", "ERROR");
                    }
                }
                catch (Exception ex)
                {
                    // An exception is logged only, with no user notice. The event below is still
                    // set, so later dumps are not blocked.
                    m_ServiceContext?.Logger.Error("Dump exception: " + ex.Message);
                }
                // Set the dump as finished.
                m_DumpFinishedEvent.Set();
            });

            om.Result = true;
            om.Message = "Successfully executed Dump.";

            return om;
        }

        /// <summary>
        /// Works like Dump, but the resulting folder goes under dump/ and neither the driver log
        /// nor a Bluetooth trace is collected.
        /// </summary>
        [ServiceEndPointUrl("commands/dump_no_collect")]
        internal OperationMessage DumpNoCollect()
        {
            m_ServiceContext?.Logger.Debug("");

            // Dump takes this flag once an earlier dump has finished. A plain Dump that gets its
            // turn first takes the cleared flag instead and skips the Bluetooth collection.
            m_DumpAndCollect = false;

            OperationMessage om = this.Dump();
            // A refused dump did not take the flag, so it is set back for the next dump.
            if (om.Result == false)
                m_DumpAndCollect = true;

            m_ServiceContext?.Logger.Debug("done");
            return om;
        }

        /// <summary>
        /// Deletes the contents of both log/ and dump/ under m_LogDir/prinerel2g through bash,
        /// leaving the two folders themselves. The shell output is not inspected, so Result is true
        /// regardless.
        /// </summary>
        [ServiceEndPointUrl("commands/clear_all")]
        internal OperationMessage ClearHistory()
        {
            m_ServiceContext?.Logger.Debug("");
            OperationMessage om = new OperationMessage();
            ExecCmd("rm -rf " + m_LogDir + "/prinerel2g/log/*");
            ExecCmd("rm -rf " + m_LogDir + "/prinerel2g/dump/*");

            om.Result = true;
            om.Message = "done";

            m_ServiceContext?.Logger.Debug("done");
            return om;
        }

        /// <summary>
        /// Lists the collected debug data folders (log/) as PathData: {"Path", "path_content":
        /// [{"Name", "is_folder"}], "Machine"}.
        /// </summary>
        [ServiceEndPointUrl("commands/get_output_folder")]
        internal JObject GetOutputFolder()
        {
            m_ServiceContext?.Logger.Debug("");
            // Only log/ is listed, so no_collect dumps, which go to dump/, do not appear here.
            string logDir = m_LogDir + "/prinerel2g/log";

            JArray pathContent = new JArray();
            // A missing folder yields an empty path_content instead of an exception.
            foreach (string entry in Directory.Exists(logDir) ? Directory.GetFileSystemEntries(logDir) : new string[0])
            {
                // is_folder is 1 or 0, not a JSON boolean.
                pathContent.Add(new JObject { ["Name"] = Path.GetFileName(entry), ["is_folder"] = Directory.Exists(entry) ? 1 : 0 });
            }

            JObject jo = new JObject();
            jo["Path"] = logDir;
            jo["path_content"] = pathContent;
            jo["Machine"] = Environment.MachineName;
            return jo;
        }

        /// <summary>
        /// Builds m_Presets once by joining presets.json, read from the application's base
        /// directory, with the names found in the driver's TLV data. An exception is logged, and
        /// the list is returned as far as it was filled; a non-empty partial list is then served
        /// from the cache on later calls.
        /// </summary>
        private List<Preset> GetPresets()
        {
            try
            {
                if (m_Presets.Count > 0)
                {
                    return m_Presets;
                }

                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string presetsFilePath = Path.Combine(baseDirectory, "presets.json");

                m_ServiceContext?.Logger.Debug("presetsFilePath: " + presetsFilePath);

                string json = File.ReadAllText(presetsFilePath);

                var internalPresets = JsonConvert.DeserializeObject<IEnumerable<InternalPreset>>(json);

                byte[] tlvs = m_LinuxWiFiDriverService.GetTlvs();

                var tlvToDbConverter = new DebugTlvInfoDataToEvdarenDataBaseConverter();
                var reader = TlvDataParser.CreateNew();

                // The first 88 bytes are skipped, and the rest is parsed into one entry per preset
                // name.
                var evdarenDbsByPreset = tlvToDbConverter.ConvertTlvDataToEvdarenDb(reader, tlvs.Skip(88).ToArray());

                Dictionary<string, (int id, Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.EvdarenDbData item)> indexedEvdarenDbs = new Dictionary<string, (int id, Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.EvdarenDbData item)>();

                // The entry at enumeration position idx_master supplies wifiFwMaster. Example:
                // with 12 entries, the one at index 10 (the eleventh) names it; with 10 or fewer,
                // it stays "System".
                int idx_master = 10;
                string wifiFwMaster = "System";

                int id = 0;
                // id counts entries in the order the converter yields them, so the chosen master
                // depends on that order.
                foreach (var item in evdarenDbsByPreset)
                        {
                            indexedEvdarenDbs.Add(item.Key, (id, item.Value));
                            if (idx_master == id) wifiFwMaster = item.Key;
                            m_ServiceContext?.Logger.Debug($"  int prst: {id}, {item.Key}");
                            id++;
                        }

                foreach (var ip in internalPresets)
                {
                    m_ServiceContext?.Logger.Debug(
                        "json prst: PresetId: " + ip.PresetId
                        + ", Name: " + ip.Name
                        + ", Type: " + ip.Type
                        + ", Wififw.Name: " + ip.PresetConfig.Default.Wififw.Name
                        + ", Wififw.Internal: " + ip.PresetConfig.Default.Wififw.Internal
                        + ", BtHost: " + ip.PresetConfig.Default.BtHost
                        + ", BtFw: " + ip.PresetConfig.Default.BtFw
                    );

                    string id_wifi_fw = ip.PresetConfig.Default.Wififw.Internal;
                    string name_wifi_fw = ip.PresetConfig.Default.Wififw.Name;

                    // A "bt" preset whose Internal is "-1" gets idx_master as its WifiSrc ("10")
                    // and wifiFwMaster as its WifiName; all others keep their JSON values.
                    if ("-1" == ip.PresetConfig.Default.Wififw.Internal && "bt" == ip.Type)
                    {
                        id_wifi_fw = idx_master.ToString();
                        name_wifi_fw = wifiFwMaster;
                    }
                    
                    // WifiSrc falls back to "". The SetPreset emptiness test then treats a missing
                    // value as unset, and its character check never sees null from a cached
                    // preset.
                    Preset pr = new Preset
                    {
                        PresetId = ip.PresetId,
                        Name = ip.Name,
                        Type = ip.Type,
                        BtHost = ip.PresetConfig.Default.BtHost,
                        BtFw = ip.PresetConfig.Default.BtFw,
                        WifiName = name_wifi_fw,
                        WifiSrc = id_wifi_fw ?? ""
                    };

                    m_Presets.Add(pr);
                    m_ServiceContext?.Logger.Debug(
                        "m_Presets: PresetId: " + pr.PresetId
                        + ", Name: " + pr.Name
                        + ", Type: " + pr.Type
                        + ", WifiName: " + pr.WifiName
                        + ", WifiSrc: " + pr.WifiSrc
                        + ", BtHost: " + pr.BtHost
                        + ", BtFw: " + pr.BtFw
                    );

                }

                m_ServiceContext?.Logger.Debug("GetPresets success.");
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Error("GetPresets error: " + e.Message + ".");
            }

            return m_Presets;
        }

        /// <summary>
        /// Sends host and fw to the bt service's config_start endpoint. true means the call
        /// returned without throwing; the reply is not inspected.
        /// </summary>
        private bool SetBTPreset(string bt_host, string bt_fw)
        {
            m_ServiceContext?.Logger.Debug("SetBTPreset bt_host: " + bt_host + ", bt_fw: " + bt_fw);

            try
            {
                // Up to 10 retries at 1000 ms, about 10 s of waiting when bt is absent.
                IWtfServiceProxy bt_core = ResolveService("bt", 10, 1000);
                if (bt_core == null)
                {
                    m_ServiceContext?.Logger.Error("Cannot resolve bt service");
                    return false;
                }

                CallData callData = new CallData { EndPointUrl = "config_start", CallTimeOut = TimeSpan.FromSeconds(5) };
                JObject jo = new JObject();
                jo["host"] = bt_host;
                jo["fw"] = bt_fw;

                m_ServiceContext?.Logger.Debug("bt_core.Call " + callData.EndPointUrl);
                try {
                    CallReturnData<JObject> callReturnData = bt_core.Call<JObject, JObject>(callData, jo);
                    m_ServiceContext?.Logger.Debug(callData.EndPointUrl + " succedded");

                    return true;
                }  catch (Exception ex)
                {
                    m_ServiceContext?.Logger.Error($"SetBTPreset exception: {ex}.");
                    return false;
                }
            }  catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error($"SetBTPreset exception: {ex}.");
                return false;
            }
        }

        /**
         * Resolve a service eventually trying (bit x retries)
         */
        private IWtfServiceProxy ResolveService(string svcName, int retries, int miliTimeout)
        {
            // Each GetService attempt may wait up to the 5 s ServiceResolveTimeOut; the same
            // configuration is passed by ref to every attempt.
            ServiceProviderConfiguration configuration = new ServiceProviderConfiguration
            {
                ServiceName = svcName,
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };

            // With no service context this stays null, and the loop sleeps through every retry
            // before returning null.
            IWtfServiceProxy proxy = m_ServiceContext?.ServiceProvider.GetService(ref configuration);

            // One lookup is made before the loop; the loop sleeps and looks up again only while
            // no proxy was found. With 30 retries and 1000 ms, the worst case is about 30 seconds
            // plus the resolve timeouts.
            while (proxy == null && (retries--) > 0) {

                Thread.Sleep(miliTimeout);

                m_ServiceContext?.Logger.Debug($"retries {retries}");

                proxy = m_ServiceContext?.ServiceProvider.GetService(ref configuration);

                if (proxy != null) {
                    break;
                }
            }

            return proxy;
        }

        /// <summary>
        /// Asks the bt service to stop its trace into stopFolder, notifies the user, then starts
        /// tracing again with the same payload. A failing trace_stop skips the restart. A failing
        /// trace_start returns false after the success notice was already sent.
        /// </summary>
        private bool CollectBT(string stopFolder)
        {
            // Five retries, so about 5 s of waiting when bt is absent.
            IWtfServiceProxy bt_core = ResolveService("bt", 5, 1000);
            {
                if ( bt_core == null) 
                {
                    m_ServiceContext?.Logger.Error("Cannot resolve bt service");
                    return false;
                }

                CallData callDataStop = new CallData { EndPointUrl = "trace_stop", CallTimeOut = TimeSpan.FromSeconds(5) };

                JObject jo = new JObject();
                jo["stopFolder"] = stopFolder;

                m_ServiceContext?.Logger.Debug("bt_core.Call " + callDataStop.EndPointUrl +", stopFolder: " + stopFolder);

                try {

                    CallReturnData<JObject> callReturnDataStop = bt_core.Call<JObject, JObject>(callDataStop, jo);
                    m_ServiceContext?.Logger.Debug(callDataStop.EndPointUrl + " done.");

                    NotifyUser("Dump done. Log folder: " + stopFolder, "SUCCESS");

                    CallData callDataStart = new CallData { EndPointUrl = "trace_start", CallTimeOut = TimeSpan.FromSeconds(5) };
                    CallReturnData<JObject> callReturnDataStart = bt_core.Call<JObject, JObject>(callDataStart, jo);
                    m_ServiceContext?.Logger.Debug(callDataStart.EndPointUrl + " done.");

                } catch (Exception ex)
                {
                    m_ServiceContext?.Logger.Error($"exception: {ex}.");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Moves the dump into a new folder named from the host and current time, under log/ when
        /// collecting and dump/ otherwise. When collecting, it also copies the driver log there and
        /// hands the folder to CollectBT.
        /// </summary>
        private bool OnWiFiFWDumpReady(string dumpFile, bool collectBT)
        {
            // bash expands hostname and date, giving a name of the form
            // <host>_<dd-mm-YYYY_HH_MM_SS>. The backquotes survive ExecCmd because only double
            // quotes are escaped there.
            string dn_cmd = "echo `hostname`_`date +\"%d-%m-%Y_%H_%M_%S\"`";

            m_ServiceContext?.Logger.Debug("dn_cmd: " + dn_cmd);

            string dt = ExecCmd(dn_cmd);

            string tp_dir = (collectBT == true ? "log/" : "dump/");

            string dt_name = m_LogDir + "/prinerel2g/" + tp_dir + dt;
            // echo ends its output with a newline; removing it keeps the path on one line for
            // mkdir and mv.
            string dt_name_rplc = dt_name.Replace("\n", "").Replace("\r", "");

            // -p creates prinerel2g and log/ or dump/ as needed and does not fail if the folder
            // already exists.
            string mkdir_cmd = "mkdir -p " + dt_name_rplc;

            m_ServiceContext?.Logger.Debug("cmd_mkdir: " + mkdir_cmd);

            string ret = ExecCmd(mkdir_cmd);

            string mv_dump_cmd = "mv " + dumpFile + " " + dt_name_rplc;

            m_ServiceContext?.Logger.Debug("cmd_mv_dump: " + mv_dump_cmd);

            ret = ExecCmd(mv_dump_cmd);

            // Without collection the user gets this notice here. With collection, CollectBT sends
            // the notice that names the folder.
            if (collectBT == false)
            {
                NotifyUser("Dump done.", "SUCCESS");
                return true;
            }

            // The driver log is copied, not moved, so the original file stays in place.
            string mv_drv_log_cmd = "cp " + m_LogDir + "/prinerel2g/prinerel2g.log " + dt_name_rplc;
            m_ServiceContext?.Logger.Debug(mv_drv_log_cmd);
            ret = ExecCmd(mv_drv_log_cmd);

            return CollectBT(dt_name_rplc);
        }

        /// <summary>
        /// Runs cmd through bash -c and returns its standard output. stderr is not redirected and
        /// the exit code is not read, so callers see only stdout.
        /// </summary>
        private string ExecCmd(string cmd)
        {
            // Escaping is needed because the command is wrapped in double quotes below; otherwise
            // the quoted sed expression in SetPreset would end the -c argument early.
            string cmd_replaced = cmd.Replace("\"", "\\\"");
            m_ServiceContext?.Logger.Debug("cmd : " + cmd_replaced);

            using var process = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    Arguments = "-c \"" + cmd_replaced + "\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                }
            };
            process.Start();
            // Reading stdout to the end before WaitForExit avoids a deadlock when the output fills
            // the pipe buffer.
            string result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            m_ServiceContext?.Logger.Debug("result : " + result);

            return result;
        }

        /// <summary>
        /// Wraps msg in a WsNotificationMessage and publishes it on the "ws" event channel.
        /// Failures are logged and swallowed, so a failed notice does not abort the caller's work.
        /// </summary>
        private void NotifyUser(string msg, string type = "SUCCESS")
        {

            try {

                m_ServiceContext?.Logger.Debug(msg);

                WsNotificationMessage notifm = new WsNotificationMessage
                {
                        Type = type,
                        Message = "trace_stop_notif",
                        Data = msg,
                };

                // All notices use the Message "trace_stop_notif" on "prinerel2g_notif_channel". The UI
                // tells them apart by Type and Data.
                var notification = new WsNotification<WsNotificationMessage> { Channel = "prinerel2g_notif_channel", Data = notifm };

                // Publish the notification
                m_ServiceContext?.Publisher.PublishEvent<WsNotification<WsNotificationMessage>>(new PublishEventData<WsNotification<WsNotificationMessage>>
                {
                    EventChannelName = "ws",
                    Data = notification
                });
                
            } catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error($"exception: {ex}.");
            }

        }
    }
}
