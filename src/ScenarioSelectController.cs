/*
 * Shows one button per scenario from GameData while hiding the palBack panel. A click reads the
 * scenario Id from the button name and starts it through the parent Title. Right click or Hide
 * closes the list and brings palBack back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Game;
using Game.Data;

public class ScenarioSelectController : MonoBehaviour
{
    private const string SCENARIO_PREFIX = "scenario";
    // Use this for initialization
    public void Awake()
    {
        gameObject.SetActive(false);
    }

    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(1))
        {
            Hide();
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Recentres the panel each time it opens.
        transform.localPosition = Vector2.zero;
        transform.parent.FindChild("palBack").gameObject.SetActive(false);
        GameScenario[] scenarios = GameData.GetAllScenarios();
        Vector2 pos = new Vector2(0, 140);
        // The buttons of an earlier Show go, so showing again does not stack a second set.
        foreach (Transform child in transform)
            if (child.name.StartsWith(SCENARIO_PREFIX)) Destroy(child.gameObject);

        for(int i=0;i<scenarios.Length;i++)
        {
            GameScenario scenario = scenarios[i];
            // Buttons run down 50 units apart from y=140. Scenarios that are not Available are
            // listed but disabled.
            GameObject btnScenario = AlleriaUnity.Instantiate<GameObject>("Title/btnSave", transform, new Vector2(pos.x, pos.y - 50*i), true);
            btnScenario.name = SCENARIO_PREFIX + scenario.Id;
            btnScenario.GetComponent<Button>().interactable = scenario.Available;
            btnScenario.GetComponent<Button>().onClick.AddListener(_select);
            btnScenario.GetComponentInChildren<Text>().text = string.Format("{0}年 {1}", scenario.StartYear, scenario.LongName);
        }
    }

    private void _select()
    {
        GameObject btnScenario = EventSystem.current.currentSelectedGameObject;
        // The Id is parsed as a short, so a name like "scenario3" gives 3. This relies on the
        // clicked button being the selected object.
        short id = short.Parse(btnScenario.name.Substring(SCENARIO_PREFIX.Length));
        GetComponentInParent<Title>().StartScenario(GameData.GetScenarioById(id));
        GameUI.PlaySound(gameObject, "Common/ButtonEnter");
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        transform.parent.FindChild("palBack").gameObject.SetActive(true);
    }
}
