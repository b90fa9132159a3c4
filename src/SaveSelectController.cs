/*
 * Lists nine save slots as buttons, each labelled with its index file's text or a "no record"
 * label, and marks the one with the newest write time. Show records the usage and callback. A slot
 * click reads the index back from the button name and either passes it to the callback for Save
 * and Report or loads that game and fades to Main for Load. Hide destroys the whole object, so
 * each use needs a fresh instance.
 */
using System;
using System.IO;
using Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveSelectController : MonoBehaviour
{
    private const string SAVE_PREFIX = "save";
	private Action<int> _handleSave;
	private Usage _usage;
	public enum Usage
	{
		Save, Load, Report
	}
    // Use this for initialization
    public void Awake()
    {
        // Stays hidden until Show is called.
        gameObject.SetActive(false);
    }

    void Start()
    {       
    }

    // Update is called once per frame
    void Update()
    {
        // Right click closes the list only in Load and Report modes, so a save cannot be dismissed
        // this way.
        if (Input.GetMouseButtonDown(1))
        {
			if (_usage == Usage.Load || _usage == Usage.Report)
				Hide();
        }
    }

	public void Show(Usage usage, Action<int> click = null)
    {
		_usage = usage;
        _handleSave = click;
        gameObject.SetActive(true);
		transform.FindChild("btnBack").gameObject.SetActive(_usage == Usage.Load || _usage == Usage.Report);
        Vector2 pos = new Vector2(0, 200);
        GameObject mostNewSave = null;
        DateTime newestSaveTime = DateTime.MinValue;
        for (int i = 0; i < 9; i++)
        {
            string savePath = GameData.GetSaveIndexFilePath(i);
            FileInfo saveFile = new FileInfo(savePath);
            // Slots run down 50 units apart from y=200, so slot 8 sits at y=-200.
            GameObject saveObject = AlleriaUnity.Instantiate<GameObject>("Title/btnSave", transform, new Vector3(pos.x, pos.y - 50 * i), true);
            saveObject.name = SAVE_PREFIX + i;
			// In Save mode every slot can be clicked, empty or not. Otherwise only slots with a
			// file can be clicked.
			saveObject.GetComponent<Button>().interactable = _usage == Usage.Save || saveFile.Exists;
            saveObject.GetComponent<Button>().onClick.AddListener(_selectSave);
            Text saveText = saveObject.GetComponentInChildren<Text>();
            if (saveFile.Exists)
            {
                using (StreamReader sr = saveFile.OpenText())
                {
                    saveText.text = sr.ReadToEnd();
                }
                if (saveFile.LastWriteTime > newestSaveTime)
                {
                    newestSaveTime = saveFile.LastWriteTime;
                    mostNewSave = saveObject;
                }
            }
            else
            {
                saveText.text = string.Format("{0}. {1}", i + 1, "无记录");
            }
			// The last slot, index 8, is shown but cannot be chosen for saving. It can still be
			// loaded or reported.
			if (i == 8 && _usage == Usage.Save) {
				saveObject.GetComponent<Button>().interactable = false;
			}
        }
        if (mostNewSave != null)
        {
            mostNewSave.transform.FindChild("New").gameObject.SetActive(true);
        }
    }

    private void _selectSave()
    {
        GameObject save = EventSystem.current.currentSelectedGameObject;
        // A button named "save3" gives index 3. The clicked button is read as the EventSystem's
        // selected object.
        int index = int.Parse(save.name.Substring(SAVE_PREFIX.Length));
		GameUI.PlaySound(gameObject, "Common/ButtonEnter");
		if (_usage == Usage.Save || _usage == Usage.Report) {
			_handleSave(index);
			Hide ();
		} else {
			GameData.LoadGamePlay(index);
			GameUI.FadeOut("Main");
		}
    }

    public void Hide()
    {
		DestroyObject (gameObject);
    }
}
