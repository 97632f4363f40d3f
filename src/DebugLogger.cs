/*
 * Collects error logs and in-progress "tracking" operations, keeps them across sessions in
 * PlayerPrefs, and posts them to a remote log endpoint at startup. HandleLog, fed through
 * DebugCallback.logCallback, keeps the last few messages as context. For errors, exceptions and
 * asserts, it saves an entry into a capped local error list. StartTracking, StepTracking and
 * FinishTracking keep a map of open operations that is rewritten to PlayerPrefs on every change.
 * CheckTracking, in the next session, reports any still open when the app died as errors. At
 * Start, SendToServer restores saved errors, runs that check and, when the network is up, sends
 * entries not sent before, remembering their messages so repeats are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garmerel.Native.Crossplatform;
using UnityEngine;

public class DebugLogger : MonoBehaviour
{
    //ELASTIC INDEX DBS
    public string elasticSearchDb = "fairytale";

    public const string LoadZone = "Loading";
    public const string AuthZone = "Authorization";
    public const string BankZone = "Bank";
    public const string StockZone = "Stock";
    public const string LivesZone = "Lives";
    public const string DailyQuestZone = "Daily Quest";
    public const string BulbulatorZone = "Bulbulator";
    public const string MarketZone = "Market";
    public const string NavigatorZone = "Navigator";
    public const string FriendsZone = "Friends";
    public const string MailZone = "Mail";
    public const string LevelZone = "Level";

    private System.DateTime _startTime;

    //LOG OBSERVING
    private readonly Dictionary<string, LogForm> _stackTracking = new Dictionary<string, LogForm>();
    /// <summary>
    /// Names of trackings left open in an earlier session; StepTracking records steps only for
    /// these names.
    /// </summary>
    private readonly List<string> _suspectTracking = new List<string>();
    /// <summary>
    /// Rolling window of the last MAX_DEBUG_LOG (5) messages, each cut to MAX_MESSAGE_LENGTH,
    /// copied into each saved error as context.
    /// </summary>
    private readonly List<string> _messageLog = new List<string>(MAX_DEBUG_LOG);
    /// <summary>
    /// Errors waiting to be sent, capped at MAX_ERROR_LOG (50) by dropping the oldest, and mirrored
    /// in PlayerPrefs under LOG_FILE_NAME.
    /// </summary>
    private readonly List<LogForm> _localErrorList = new List<LogForm>(MAX_ERROR_LOG);

    private const int MAX_MESSAGE_LENGTH = 255;
    private const int MAX_TRACE_LENGTH = 1023;
    private const int MAX_DEBUG_LOG = 5;
    private const int MAX_ERROR_LOG = 50;

    private const string CURRENT_VERSION_KEY = "DebugObserverVer";

    private const string LOG_FILE_NAME = "error.log";
    private const string LOG_SERVER_FILE_NAME = "server.log";

    private const string TRACKING_FILE_NAME = "tracking.log";
    private const string SUSPECT_FILE_NAME = "suspect.log";
    private const string TRACKING_START = "start";

    //SEND TO SERVER
    private List<string> _serverErrorList;
    /// <summary>
    /// Entries picked for the current send pass; like _serverErrorList, which holds messages
    /// already sent, it is filled in SendServerLogFile and set back to null when the pass ends.
    /// </summary>
    private List<LogForm> _sendErrorList;
    /// <summary>
    /// Trackings still open when the previous session ended; loaded once from PlayerPrefs and null
    /// until LoadTracking first runs.
    /// </summary>
    private MessageList _unfinishedTracking;
    private const string LOG_PF_URL = "https://logs.gameservice.example/elastic.php";

    private static string Platform
    {
        // Reports "and" whatever platform is running.
        get { return "and"; }
    }

    private static string BuildType
    {
        get
        {
            if (Debug.isDebugBuild)
                return "debug";

            return "release";
        }
    }

    private static string CurrentVersion
    {
        get { return DeviceInfo.BundleVersion; }
    }

    private static DebugLogger _instance;

    private void Awake()
    {
        // The last DebugLogger to wake becomes the instance the static tracking methods use;
        // before any Awake, they return without doing anything.
        _instance = this;

        _startTime = System.DateTime.Now;

        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        //START SENDING PROCESS
        SendToServer();
    }

    private void OnEnable()
    {
        // Messages reach HandleLog only while a DebugCallback component is also enabled and
        // relaying them.
        DebugCallback.DebugCallback.logCallback += HandleLog;
    }

    private void OnDisable()
    {
        DebugCallback.DebugCallback.logCallback -= HandleLog;
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Empty messages are skipped entirely, even when they are errors.
        if (string.IsNullOrEmpty(logString))
            return;

        // The error is saved before its own text joins _messageLog, so its context holds only the
        // messages before it.
        if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
        {
            SaveErrorList(logString, stackTrace, type);
        }

        if (logString.Length > MAX_MESSAGE_LENGTH)
        {
            logString = logString.Substring(0, MAX_MESSAGE_LENGTH);
        }

        // Drops the oldest until there is room, so the window never holds more than MAX_DEBUG_LOG
        // entries.
        while (_messageLog.Count >= MAX_DEBUG_LOG)
        {
            _messageLog.RemoveAt(0);
        }

        _messageLog.Add(logString);
    }

    private void SaveErrorList(string logString, string stackTrace, LogType type)
    {
        // Only the trace is cut, to MAX_TRACE_LENGTH (1023) characters; the error message is
        // stored whole, unlike the copies in _messageLog.
        if (stackTrace.Length > MAX_TRACE_LENGTH)
        {
            stackTrace = stackTrace.Substring(0, MAX_TRACE_LENGTH);
        }

        StringBuilder debugLog = new StringBuilder();

        foreach (string s in _messageLog)
        {
            debugLog.AppendLine(s);
        }

        StringBuilder trackLog = new StringBuilder();

        // The names of every tracking open at this moment go into the entry, to show which
        // operations were running when the error happened.
        string[] tracks = _stackTracking.Keys.ToArray();
        foreach (string s in tracks)
        {
            trackLog.AppendLine(s);
        }

        LogForm logForm = new LogForm
        {
            errorMessage = logString,
            stackTrace = stackTrace,
            elapsedTime = (System.DateTime.Now - _startTime).ToString(),
            debugLog = debugLog.ToString(),
            type = type,
            tracking = trackLog.ToString(),
            social_id = UserData.instance != null ? UserData.instance.socialID : string.Empty,
            uid = UserData.instance != null ? UserData.instance.uid : string.Empty
        };

        // Oldest errors go first: with 50 stored, the 51st error removes the earliest one.
        while (_localErrorList.Count >= MAX_ERROR_LOG)
        {
            _localErrorList.RemoveAt(0);
        }

        _localErrorList.Add(logForm);

        MessageList messageList = new MessageList(_localErrorList);

        // The whole list is rewritten and saved on every error, so errors survive a crash and
        // SendToServer restores them at the next launch.
        PlayerPrefs.SetString(LOG_FILE_NAME, messageList.Json);
        PlayerPrefs.Save();
    }

    public static void StartTracking(string name)
    {
        if (_instance == null)
            return;

        // A name that is already open is ignored, and its first start time is kept.
        if (_instance._stackTracking.ContainsKey(name))
            return;

        LogForm log = new LogForm
        {
            errorMessage = name,
            stackTrace = TRACKING_START,
            elapsedTime = (System.DateTime.Now - _instance._startTime).ToString(),
            debugLog = string.Empty,
            type = LogType.Assert,
            tracking = name,
            social_id = UserData.instance != null ? UserData.instance.socialID : string.Empty,
            uid = UserData.instance != null ? UserData.instance.uid : string.Empty
        };

        _instance._stackTracking.Add(name, log);

        _instance.SaveTracking();
    }

    public static void StepTracking(string name, string step)
    {
        if (_instance == null)
            return;

        LogForm log;
        if (!_instance._stackTracking.TryGetValue(name, out log))
            return;

        // Steps are recorded only for names marked suspect in an earlier session, so most
        // trackings store just their start and finish.
        if (!_instance._suspectTracking.Contains(name))
            return;

        // stackTrace holds the latest step, while debugLog builds up all steps separated by
        // commas.
        log.stackTrace = step;
        log.debugLog += step + ", ";
        // debugLog keeps only its last MAX_TRACE_LENGTH characters, so the oldest steps go first.
        if (log.debugLog.Length > MAX_TRACE_LENGTH)
        {
            log.debugLog = log.debugLog.Substring(log.debugLog.Length - MAX_TRACE_LENGTH);
        }

        log.elapsedTime = (System.DateTime.Now - _instance._startTime).ToString();

        _instance.SaveTracking();
    }

    public static void FinishTracking(string name)
    {
        if (_instance == null)
            return;

        if (!_instance._stackTracking.ContainsKey(name))
            return;

        // A finished tracking leaves the saved set, so it is not reported as unfinished next
        // session.
        _instance._stackTracking.Remove(name);

        _instance.SaveTracking();
    }

    public static void PauseTracking()
    {
        if (_instance == null)
            return;

        // Every open tracking gets a pause step: a last step "load" becomes "pause load".
        LogForm[] logs = _instance._stackTracking.Values.ToArray();
        foreach (LogForm log in logs)
        {
            string step = "pause " + log.stackTrace;
            log.stackTrace = step;
            log.debugLog += step + ", ";
        }

        // With no suspect names, the saved tracking set is deleted instead of written, so
        // trackings open at this pause are not reported next session unless a later call saves
        // them again.
        if (_instance._suspectTracking.Count > 0)
            _instance.SaveTracking();
        else
            PlayerPrefs.DeleteKey(TRACKING_FILE_NAME);
    }

    private void SaveTracking()
    {
        // LoadTracking must run first because it deletes the saved key after reading it; loading
        // after this write would read back and erase this session's own data.
        LoadTracking();

        MessageList messageList = new MessageList(_stackTracking);

        PlayerPrefs.SetString(TRACKING_FILE_NAME, messageList.Json);
        PlayerPrefs.Save();
    }

    private void CheckTracking()
    {
        string suspect = PlayerPrefs.GetString(SUSPECT_FILE_NAME);
        if (!string.IsNullOrEmpty(suspect))
        {
            // Restores the suspect names saved in earlier sessions before new ones are added.
            ReceiveList list = JsonUtility.FromJson<ReceiveList>(suspect);
            _suspectTracking.AddRange(list.array);
        }

        LoadTracking();

        // Every tracking left open last session marks its name as suspect and is queued as an
        // error, with the list capped at MAX_ERROR_LOG.
        foreach (LogForm log in _unfinishedTracking.array)
        {
            if (!_suspectTracking.Contains(log.errorMessage))
                _suspectTracking.Add(log.errorMessage);

            while (_localErrorList.Count >= MAX_ERROR_LOG)
            {
                _localErrorList.RemoveAt(0);
            }

            _localErrorList.Add(log);
        }

        // The grown suspect list is written back, so names stay suspect in later sessions too.
        ReceiveList suspectList = new ReceiveList(_suspectTracking);

        PlayerPrefs.SetString(SUSPECT_FILE_NAME, suspectList.Json);
        PlayerPrefs.Save();
    }

    private void LoadTracking()
    {
        // Runs at most once per session; later calls keep the first result.
        if (_unfinishedTracking != null)
            return;

        string trackingString = PlayerPrefs.GetString(TRACKING_FILE_NAME, string.Empty);

        if (string.IsNullOrEmpty(trackingString))
        {
            _unfinishedTracking = new MessageList(new List<LogForm>(1));
        }
        else
        {
            _unfinishedTracking = JsonUtility.FromJson<MessageList>(trackingString);
            // The saved key is deleted once read, so the same unfinished trackings are not
            // reported twice.
            PlayerPrefs.DeleteKey(TRACKING_FILE_NAME);
        }
    }

    private void SendToServer()
    {
        // Using CurrentVersion as the default makes a first launch count as the same version. On a
        // version change both saved logs are dropped, and neither sending nor the tracking check
        // happens this session.
        string versionString = PlayerPrefs.GetString(CURRENT_VERSION_KEY, CurrentVersion);
        PlayerPrefs.SetString(CURRENT_VERSION_KEY, CurrentVersion);
        if (!versionString.Equals(CurrentVersion))
        {
            PlayerPrefs.DeleteKey(LOG_SERVER_FILE_NAME);
            PlayerPrefs.DeleteKey(LOG_FILE_NAME);
            return;
        }

        MessageList localList = JsonUtility.FromJson<MessageList>(PlayerPrefs.GetString(LOG_FILE_NAME));
        if (localList != null && localList.array.Length > 0)
        {
            _localErrorList.AddRange(localList.array);
        }

        CheckTracking();

        SendServerLogFile();
    }

    private void SendServerLogFile()
    {
        // Returns before anything is cleared, so saved errors stay in PlayerPrefs for a later
        // launch.
        if (!DeviceInfo.IsNetworkAvailable())
        {
            return;
        }

        _serverErrorList = new List<string>();
        ReceiveList serverList = JsonUtility.FromJson<ReceiveList>(PlayerPrefs.GetString(LOG_SERVER_FILE_NAME));
        if (serverList != null && serverList.array.Length > 0)
        {
            _serverErrorList.AddRange(serverList.array);
        }

        _sendErrorList = new List<LogForm>(_localErrorList.Count);

        foreach (var log in _localErrorList)
        {
            if (IsUniqueLine(log))
            {
                _sendErrorList.Add(log);
            }
        }
        // The local list and its saved copy are cleared before any request is made.
        _localErrorList.Clear();
        PlayerPrefs.DeleteKey(LOG_FILE_NAME);

        if (_sendErrorList.Count > 0)
        {
            StartCoroutine(ElasticSend());
        }
        else
        {
            _serverErrorList = null;
            _sendErrorList = null;
        }
    }

    private bool IsUniqueLine(LogForm error)
    {
        if (string.IsNullOrEmpty(error.errorMessage))
            return false;

        // Debug builds send every non-empty message, repeats included; release builds skip
        // messages already recorded as sent.
        if (Debug.isDebugBuild)
            return true;

        foreach (var line in _serverErrorList)
        {
            if (line.Equals(error.errorMessage))
                return false;
        }

        return true;
    }

    private IEnumerator ElasticSend()
    {
        // Entries are sent one at a time. The first request error stops the loop, and only
        // messages sent before it are added to the sent list.
        foreach (LogForm errorForm in _sendErrorList)
        {
            WWW www = errorForm.GetRequest();

            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                break;
            }
            _serverErrorList.Add(errorForm.errorMessage);
        }

        ReceiveList stringList = new ReceiveList(_serverErrorList);

        // Stored so that later sessions skip these messages in release builds.
        PlayerPrefs.SetString(LOG_SERVER_FILE_NAME, stringList.Json);

        _serverErrorList = null;
        _sendErrorList = null;
    }

    [System.Serializable]
    private class LogForm
    {
        public string errorMessage;
        public string stackTrace;
        public string elapsedTime;
        public string debugLog;
        public LogType type;
        public string tracking;
        public string platform;
        public string social_id;
        public string uid;

        public WWW GetRequest()
        {
            WWWForm form = new WWWForm();
            // The entry is posted as one form field, data, holding the JSON built by Json.
            form.AddField("data", Json);
            WWW www = new WWW(LOG_PF_URL, form);

            return www;
        }

        private string Json
        {
            get
            {
                // Device details are read when the request is built, not when the error happened,
                // so they describe the sending session.
                LogDic.TypeDic.ErrorDic.SystemData capabilities = new LogDic.TypeDic.ErrorDic.SystemData
                {
                    model = SystemInfo.deviceModel,
                    os = SystemInfo.operatingSystem,
                    memory = SystemInfo.systemMemorySize.ToString(),
                    lang = Application.systemLanguage.ToString()
                };

                LogDic.TypeDic.ErrorDic error = new LogDic.TypeDic.ErrorDic
                {
                    build_version = CurrentVersion,
                    message = errorMessage,
                    elapsed_time = elapsedTime,
                    log = debugLog,
                    stack_trace = stackTrace,
                    tracking = tracking,
                    capabilities = capabilities
                };

                LogDic.TypeDic typeDic = new LogDic.TypeDic
                {
                    build_type = BuildType,
                    error = error
                };

                LogDic.UserDic userDic = new LogDic.UserDic
                {
                    platform = Platform,
                    social_id = social_id,
                    uid = uid
                };

                LogDic.DataDic dataDic = new LogDic.DataDic
                {
                    mobile = typeDic,
                    user = userDic
                };

                LogDic logDic = new LogDic
                {
                    index = _instance.elasticSearchDb,
                    index_type = "error",
                    data = dataDic
                };

                string json = JsonUtility.ToJson(logDic);
                return json;
            }
        }

        [System.Serializable]
        private struct LogDic
        {
            public string index;
            public string index_type;
            public DataDic data;

            [System.Serializable]
            internal struct DataDic
            {
                public TypeDic mobile;
                public UserDic user;
            }

            [System.Serializable]
            internal struct TypeDic
            {
                public string build_type;
                public ErrorDic error;

                [System.Serializable]
                internal struct ErrorDic
                {
                    public string build_version;
                    public string message;
                    public string elapsed_time;
                    public string log;
                    public string stack_trace;
                    public string tracking;
                    public SystemData capabilities;

                    [System.Serializable]
                    internal struct SystemData
                    {
                        public string model;
                        public string os;
                        public string memory;
                        public string lang;
                    }
                }
            }

            [System.Serializable]
            internal struct UserDic
            {
                public string platform;
                public string social_id;
                public string uid;
            }
        }
    }

    [System.Serializable]
    private class MessageList
    {
        public LogForm[] array;

        public MessageList(List<LogForm> list)
        {
            array = list.ToArray();
        }

        /// <summary>
        /// Only the values are kept; for tracking entries the name is already in each entry's
        /// errorMessage.
        /// </summary>
        public MessageList(Dictionary<string, LogForm> dic)
        {
            List<LogForm> list = new List<LogForm>(dic.Values);
            array = list.ToArray();
        }

        public string Json
        {
            get
            {
                // JsonUtility cannot serialize a bare array or list at top level, so the entries
                // are wrapped in this object's array field.
                return JsonUtility.ToJson(this);
            }
        }
    }

    [System.Serializable]
    private class ReceiveList
    {
        public string[] array;

        public ReceiveList(List<string> list)
        {
            array = list.ToArray();
        }

        public string Json
        {
            get
            {
                return JsonUtility.ToJson(this);
            }
        }
    }
}
