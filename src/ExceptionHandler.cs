/*
 * Reports errors. Awake subscribes to Unity's log event and picks a report URL by whether the game
 * runs in the editor. Each Error or Exception entry becomes a record of the message, the stack
 * trace and app and device details. The record is posted as JSON through a coroutine. OnDestroy
 * removes the subscription.
 */
using UnityEngine;

public class ExceptionHandler : MonoBehaviour {

    public class UnityExceptionDetail {
        public string ProductName;
        public string Message;
        public string StatckTrace;
        public string Platform;
        public string ReportTime;
        public string Version;
        public string DeviceIdentity;
        public string DeviceModel;
        public string DeviceType;
        public string DeviceName;
        public string OperationSystem;
    }

    private string _reportUrl;


    void Awake() {
        // 监听处理Unity异常
        Application.logMessageReceived += _handleUnityLog;

        if (Application.isEditor) {
            _reportUrl = "http://localhost:8888/api/unity/reporterror";
        } else {
            _reportUrl = "http://www.errorreport.example:88/api/unity/reporterror"; 
        }
    }

    void OnDestroy() {
        // logMessageReceived is a static event. Without this line the destroyed handler would
        // still be called.
        Application.logMessageReceived -= _handleUnityLog; 
    }

    void _handleUnityLog(string logString, string stackTrace, LogType type) {

        // Plain logs, warnings and asserts are not reported.
        if (type == LogType.Exception || type == LogType.Error) {
            var item = new UnityExceptionDetail() {
                ProductName = Application.productName,
                Message = logString,
                StatckTrace = stackTrace,
                Platform = Application.platform.ToString(),
                ReportTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Version = Application.version,
                DeviceIdentity = SystemInfo.deviceUniqueIdentifier,
                DeviceModel = SystemInfo.deviceModel,
                DeviceType = SystemInfo.deviceType.ToString(),
                DeviceName = SystemInfo.deviceName,
                OperationSystem = SystemInfo.operatingSystem
            };

            // The coroutine belongs to this component, so a send still in progress stops if the
            // object is destroyed or deactivated.
            StartCoroutine(NetworkHelper.HttpSendJson(_reportUrl, item)); 
        }

    }

}
