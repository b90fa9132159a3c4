/*
 * Title-screen behaviour: Awake sets the mobile save path, loads settings and sends a one-time
 * entry report, and Start initialises game data and screen size and shows the version. The
 * report's reply can offer the install page of a newer version. A save slot can also be sent to
 * the server as a report.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Game;

public class Title : MonoBehaviour { 
    /// <summary>
    /// Set when a newer version is offered, and opened by _showInstallPage if the player agrees.
    /// </summary>
    private string _installUrl;

    // Use this for initialization
	public void Awake () { 
		// On mobile, saves go under the persistent data path; this is set before the settings are
		// loaded.
		if(Application.isMobilePlatform) {
			GameData.SAVE_PATH = Application.persistentDataPath;
		}

		GameInstance.LoadSetting();

        _sendEntryReport();
   }
	
	private void Start () {
		// Game data is initialised before screen sizing, and the title text then shows the
		// application version.
		GameData.InitGame();
		GameUI.InitGameUI();

        transform.FindChild("palBack/txtTitle").GetComponent<Text>().text = String.Format("霸王的梦想 (ver {0})", Application.version);
	}

    private void Update() {
		// F1 restores the default 1064×638 window; F2 goes full screen at scale 2.0, which is
		// 1600×960.
		if(Input.GetKeyDown(KeyCode.F1)) {
			GameUI.ScreenScale = GameUI.BEST_SCREEN_SCALE;
			GameUI.FullScreen = false;
            GameUI.SetScreenResolution();
        }

		if(Input.GetKeyDown(KeyCode.F2)) {
			GameUI.ScreenScale = 2.0f;
			GameUI.FullScreen = true;
            GameUI.SetScreenResolution();
        }

		// Runs every frame so the title music follows the Music setting as it changes.
		GameUI.ToggleAudio(gameObject, true);
    }

	#region Ui Action
    public void ExitGame() {
		Application.Quit();
    }

    public void NewGame() {
        ScenarioSelectController scenarioSelectController = transform.FindChild("palScenario").GetComponent<ScenarioSelectController>();
		scenarioSelectController.Show();
    }

	public void LoadGame() {
		GameUI.ShowGameLoad();
	}

	public void StartScenario(Game.Data.GameScenario scenario) {
		GameData.StartGamePlay(scenario);
		// The Select scene loads once the fade completes.
		GameUI.FadeOut("Select");
	}

	public void ShowSetting() {
		GameUI.ShowSetting();
	}
	#endregion

	#region Send entry report to server
	/// <summary>
	/// JsonUtility serialises these public fields as the report body.
	/// </summary>
	public class UnityEntryDetail {
		public string ProductName;
		public string Platform;
		public string EntryTime;
		public string Version;
		public string DeviceIdentity;
		public string DeviceModel;
		public string DeviceType;
		public string DeviceName;
		public string OperationSystem;
	}

	public class UnityEntryResult {
		public string Version;
		public string Url;
	}

    void _sendEntryReport() {
		// The report is sent only while FirstEntry is false, and the flag is set as soon as the
		// send starts rather than when a reply arrives.
		if(!GameInstance.FirstEntry) {
			var entryDetail = new UnityEntryDetail() {
				ProductName = Application.productName,
				Platform = Application.platform.ToString(),
				EntryTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
				Version = Application.version,
				DeviceIdentity = SystemInfo.deviceUniqueIdentifier,
				DeviceModel = SystemInfo.deviceModel,
				DeviceType = SystemInfo.deviceType.ToString(),
				DeviceName = SystemInfo.deviceName,
				OperationSystem = SystemInfo.operatingSystem
			};

            string url = "";
            // In the editor, reports go to a local server.
            if (Application.isEditor) {
                url = "http://localhost:8888/api/unity/reportentry";
            } else {
                url = "http://www.reports.example:88/api/unity/reportentry";
            }
            StartCoroutine(NetworkHelper.HttpSendJson(url, entryDetail, _receiveEntryResult));

			GameInstance.FirstEntry = true;
		}
    }

    void _receiveEntryResult(string result) {
        UnityEntryResult entryResult = JsonUtility.FromJson<UnityEntryResult>(result);
        if (entryResult != null)
        {
            Debug.Log(entryResult.Version);
            Debug.Log(entryResult.Url);
        }

        // Versions compare by their numbers (1.10 is newer than 1.9); only a web page is offered
        // as the install page.
        Version newVersion;
        Uri installUri;
        // For example, a reply of 2.1 against app version 2.0 with an https URL prompts. Equal
        // versions, a version with no minor part such as 2, or a relative URL do not.
        if (entryResult != null && Version.TryParse(entryResult.Version, out newVersion) && newVersion > new Version(Application.version)
            && Uri.TryCreate(entryResult.Url, UriKind.Absolute, out installUri) && (installUri.Scheme == Uri.UriSchemeHttp || installUri.Scheme == Uri.UriSchemeHttps))
        {
            _installUrl = entryResult.Url;
            // Only the yes action is given, so declining does nothing further.
            GameUI.ShowConfirmBox(String.Format("发现新的版本 {0} , 是否现在安装?", entryResult.Version), _showInstallPage);
        }
    }

	void _showInstallPage() {
        Application.OpenURL(_installUrl);
    }

	#endregion

	public void ReportRecord() {
        GameObject palSave = AlleriaUnity.Instantiate<GameObject>("Title/palSave", transform);
        SaveSelectController controller = palSave.GetComponent<SaveSelectController>();
		// The save dialog calls _sendBadRecord with the index of the chosen slot.
		controller.Show(SaveSelectController.Usage.Report, _sendBadRecord);
    }

    void _sendBadRecord(int recordIndex) {
		var indexFilePath = GameData.GetSaveIndexFilePath(recordIndex);
        var recordFilePath = GameData.GetSaveFilePath(recordIndex);
		// Reads the slot's index file as the title and its save file as bytes, which are sent
		// base64-encoded. A missing file throws before anything is sent.
		var title = System.IO.File.ReadAllText(indexFilePath); 
		var record = System.IO.File.ReadAllBytes(recordFilePath); 

        var recordDetail = new UnityRecordDetail()
        {
            ProductName = Application.productName,
			Platform = Application.platform.ToString(),
			ReportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
			Version = Application.version,
			DeviceIdentity = SystemInfo.deviceUniqueIdentifier,
            Title = title,
			ContentBase64 = Convert.ToBase64String(record)
        };

        string url = "";
        if (Application.isEditor) { 
            url = "http://localhost:8888/api/unity/reportrecord";
        } else {
            url = "http://www.reports.example:88/api/unity/reportrecord";
        }
        // No callback is given, so the reply is only logged.
        StartCoroutine(NetworkHelper.HttpSendJson(url, recordDetail, null));
    }
	public class UnityRecordDetail { 
		public string ProductName;
        public string Platform;
        public string ReportTime;
        public string Version;
        public string DeviceIdentity;

        public string Title;
		public string ContentBase64;
	}
}
