// The host: it plays the part of the Unity player for the game in src/. It builds each scene's root
// objects with their root scripts (no scene files exist), runs frames at a fixed step of game time,
// and takes the player's input as commands, one a line (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameHost : IDisposable
{
    private readonly TextWriter _out;

    public GameHost(TextWriter output)
    {
        _out = output;
        SceneManager.sceneLoaded += _buildScene;
        // Scripts that a prefab holds and that no code adds.
        Resources.PrefabScripts["Common/Setting"] = new[] { typeof(SettingPrefab), typeof(SettingController) };
        Resources.PrefabScripts["Title/btnSave"] = new[] { typeof(SaveButtonPrefab) };
        Resources.PrefabScripts["Main/objResourceSelect"] = new[] { typeof(ResourceSelect) };
    }

    /// <summary>
    /// What the slot button prefab holds: the "New" mark of the newest save, hidden until
    /// SaveSelectController shows it.
    /// </summary>
    private class SaveButtonPrefab : MonoBehaviour
    {
        private void Awake()
        {
            var mark = _child(gameObject, "New", typeof(Text));
            mark.GetComponent<Text>().text = "New";
            mark.SetActive(false);
        }
    }

    /// <summary>
    /// What the Setting prefab holds under Options/FightSpeed: a toggle group of three speeds
    /// (FightSpeed 0-2; the fight's wait is 0.3 - 0.1 x FightSpeed s), only one of them on.
    /// </summary>
    private class SettingPrefab : MonoBehaviour
    {
        private void Awake()
        {
            var group = transform.Find("Options/FightSpeed");
            var toggles = new Toggle[3];
            for (int i = 0; i < toggles.Length; i++)
            {
                toggles[i] = _child(group.gameObject, "Speed" + i, typeof(Toggle)).GetComponent<Toggle>();
            }
            foreach (var toggle in toggles)
            {
                toggle.onValueChanged.AddListener(on =>
                {
                    foreach (var other in toggles)
                    {
                        if (on && other != toggle) other.isOn = false;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Stops building scenes (tests start a new host after each run).
    /// </summary>
    public void Dispose()
    {
        SceneManager.sceneLoaded -= _buildScene;
    }

    /// <summary>
    /// Loads the first scene and runs the frames that bring it up.
    /// </summary>
    public void Start(string scene = "Title")
    {
        SceneManager.LoadScene(scene);
        Frames(2);
    }

    public bool Quit { get { return EngineLoop.QuitRequested; } }

    /// <summary>
    /// Reads commands until the end of input or until the game quits.
    /// </summary>
    public void Run(TextReader input)
    {
        string line;
        while (!Quit && (line = input.ReadLine()) != null)
        {
            Execute(line);
        }
    }

    public void Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return;
        }
        var space = line.IndexOf(' ');
        var verb = space < 0 ? line : line.Substring(0, space);
        var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
        switch (verb)
        {
            case "click": Click(arg); break;
            case "call": Call(arg); break;
            case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg)); Frames(1); break;
            case "mouse": Input.PressMouseButton(int.Parse(arg)); Frames(1); break;
            case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "show": Show(arg); break;
            default: _out.WriteLine("unknown command: " + verb); break;
        }
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count && !Quit; i++)
        {
            EngineLoop.RunFrame();
        }
    }

    public void Wait(float seconds)
    {
        Frames((int)Math.Ceiling(seconds / EngineLoop.FrameStep));
    }

    /// <summary>
    /// Selects the object as a pointer click would and fires its Button or Toggle.
    /// </summary>
    public void Click(string path)
    {
        var go = Find(path);
        if (go == null || !go.activeInHierarchy)
        {
            _out.WriteLine("no active object: " + path);
            return;
        }
        EventSystem.current.SetSelectedGameObject(go);
        var button = go.GetComponents<Button>().FirstOrDefault();
        var toggle = go.GetComponents<Toggle>().FirstOrDefault();
        if (button != null && button.interactable)
        {
            button.onClick.Invoke();
        }
        else if (toggle != null && toggle.interactable)
        {
            toggle.isOn = !toggle.isOn;
        }
        else
        {
            _out.WriteLine("not clickable: " + path);
        }
        Frames(1);
    }

    /// <summary>
    /// Calls a public handler that a scene button would call: "Component[#n].Method args".
    /// </summary>
    public void Call(string arg)
    {
        var parts = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var dot = parts[0].LastIndexOf('.');
        var typeName = parts[0].Substring(0, dot);
        var methodName = parts[0].Substring(dot + 1);
        var index = 0;
        var hash = typeName.IndexOf('#');
        if (hash >= 0)
        {
            index = int.Parse(typeName.Substring(hash + 1));
            typeName = typeName.Substring(0, hash);
        }
        var type = typeof(Title).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName);
        var target = type == null ? null : UnityEngine.Object.FindObjectsOfType(type, false).ElementAtOrDefault(index);
        var args = parts.Skip(1).ToArray();
        var method = type == null ? null : type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
        if (target == null || method == null)
        {
            _out.WriteLine("no handler: " + parts[0]);
            return;
        }
        var values = method.GetParameters()
            .Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        try
        {
            method.Invoke(target, values);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
        Frames(1);
    }

    /// <summary>
    /// Prints the active texts under a path (all loaded scenes when empty), each with its path.
    /// </summary>
    public void Show(string path)
    {
        foreach (var pair in Texts(path))
        {
            _out.WriteLine(pair.Key + ": " + pair.Value);
        }
    }

    public List<KeyValuePair<string, string>> Texts(string path)
    {
        var result = new List<KeyValuePair<string, string>>();
        var roots = string.IsNullOrEmpty(path) ? Roots() : new[] { Find(path) }.Where(g => g != null);
        foreach (var root in roots)
        {
            _collectTexts(root.transform, _pathOf(root.transform), result);
        }
        return result;
    }

    /// <summary>
    /// The object on a path from a scene root, or null; unlike Transform.Find it makes nothing.
    /// A name may end in #n to pick the n-th (from 0) of the objects of that name there.
    /// </summary>
    public GameObject Find(string path)
    {
        var names = path.Split('/');
        var current = _pick(Roots().Select(r => r.transform), names[0]);
        foreach (var name in names.Skip(1))
        {
            current = current == null ? null : _pick(_children(current), name);
        }
        return current == null ? null : current.gameObject;
    }

    private static Transform _pick(IEnumerable<Transform> candidates, string name)
    {
        var hash = name.LastIndexOf('#');
        var index = hash < 0 ? 0 : int.Parse(name.Substring(hash + 1));
        name = hash < 0 ? name : name.Substring(0, hash);
        return candidates.Where(c => c.name == name).ElementAtOrDefault(index);
    }

    public IEnumerable<GameObject> Roots()
    {
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
            {
                yield return root;
            }
        }
    }

    private static IEnumerable<Transform> _children(Transform t)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            yield return t.GetChild(i);
        }
    }

    private static string _pathOf(Transform t)
    {
        return t.parent == null ? t.name : _pathOf(t.parent) + "/" + t.name;
    }

    private static void _collectTexts(Transform t, string path, List<KeyValuePair<string, string>> result)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        foreach (var text in t.gameObject.GetComponents<Text>())
        {
            result.Add(new KeyValuePair<string, string>(path, text.text));
        }
        foreach (var child in _children(t))
        {
            _collectTexts(child, path + "/" + child.name, result);
        }
    }

    /// <summary>
    /// What each scene file would hold: its root objects, tagged "Root" with a Canvas, their root
    /// scripts, and the few objects that no code looks up by a path that would make them.
    /// </summary>
    private void _buildScene(Scene scene, LoadSceneMode mode)
    {
        if (mode == LoadSceneMode.Single)
        {
            EventSystem.current = new GameObject("EventSystem").AddComponent<EventSystem>();
        }
        switch (scene.name)
        {
            case "Title": _buildTitle(); break;
            case "Select": _buildSelect(); break;
            case "Main": _buildMain(); break;
            case "Battle": _buildBattle(); break;
            case "Fight": _buildFight(); break;
            case "Duel": _buildDuel(); break;
            case "End": _root("End", typeof(EndController)); break;
        }
    }

    private static void _buildTitle()
    {
        _root("Title", typeof(ExceptionHandler), typeof(Title));
    }

    private static void _buildSelect()
    {
        // Its Inspector's difficulty marks: blank frames, difficulty 1-4 then the random one.
        _root("Select", typeof(Select)).GetComponent<Select>().Difficulty = AlleriaUnity.LoadAll<Sprite>("Select/Difficulty", true);
    }

    private static void _buildMain()
    {
        var main = _root("Main");
        _child(main, "palDomination", typeof(DominationController));
        // The message text sits on imgMessage itself, which the panel turns back on for each message.
        _child(_child(main, "palResult", typeof(ResultController)), "imgMessage", typeof(Text), typeof(MessageController));
        // The help line: a button whose first child holds the text.
        _child(_child(main, "imgHelp", typeof(Button)), "Text", typeof(Text));
        // Main last, so that DominationController.Start hides its panels before Main.Start
        // deactivates palDomination (else it would run at the first city click and hide them).
        main.AddComponent<Main>();
    }

    private static void _buildBattle()
    {
        var battle = _child(_root("BattleRoot"), "Battle");
        // The turn banner, shown by BattleInstance.ShowAnnounce; the HUD, which nothing looks up.
        var announce = _child(battle, "BattleAnnounce");
        announce.SetActive(false);
        announce.AddComponent<BattleAnnounceController>();
        _child(battle, "BattleHUB", typeof(BattleHUBController));
        // A button per stratagem, named Strategy{BattleStrategy value}.
        var strategy = _child(battle, "BattleStrategy");
        foreach (int n in Enum.GetValues(typeof(Game.Logic.BattleStrategy)))
        {
            if (n > 0) _child(strategy, "Strategy" + n, typeof(Button));
        }
        battle.AddComponent<BattleController>();
    }

    private static void _buildFight()
    {
        var fight = _child(_root("FightRoot"), "Fight");
        // The command panel, whose parts FightCommandController hides as it wakes, until Show.
        var command = _child(fight, "FightCommand");
        FightCommandController panel = null;
        _child(command, "GeneralLeft");
        _child(command, "GeneralRight");
        // It reaches these rows by index, one per unit type (General..Knife): the counts with two
        // strategy marks on each side, and a button per command (Wait..Charge; the general's Flee
        // is "Back") that sends "type:command".
        var left = _child(command, "ArmyInfoLeft");
        var right = _child(command, "ArmyInfoRight");
        var control = _child(command, "ArmyControl");
        for (var type = Game.Logic.FightUnitType.General; type <= Game.Logic.FightUnitType.Knife; type++)
        {
            foreach (var info in new[] { left, right })
            {
                var row = _child(info, type.ToString());
                _child(row, "Status1").SetActive(false);
                _child(row, "Status2").SetActive(false);
            }
            var buttons = _child(control, type.ToString());
            for (var order = Game.Logic.FightCommand.Wait; order <= Game.Logic.FightCommand.Charge; order++)
            {
                var name = type == Game.Logic.FightUnitType.General && order == Game.Logic.FightCommand.Flee ? "Back" : order.ToString();
                var arg = (int)type + ":" + (int)order;
                _child(buttons, name, typeof(Button)).GetComponent<Button>().onClick.AddListener(() => panel.SendCommand(arg));
            }
        }
        // The strategy panel: a button per strategy, Skill{FightStrategy value}.
        var strategy = _child(command, "Strategy");
        foreach (int n in Enum.GetValues(typeof(Game.Logic.FightStrategy)))
        {
            var arg = n.ToString();
            if (n > 0) _child(strategy, "Skill" + n, typeof(Button)).GetComponent<Button>().onClick.AddListener(() => panel.SendStrategy(arg));
        }
        panel = command.AddComponent<FightCommandController>();
        fight.AddComponent<FightController>();
    }

    private static void _buildDuel()
    {
        // The two horsemen: each rides MoveOffset along x to strike (the right one leftward) and
        // back, or flees the other way; the critical strike's effect is hidden until used.
        var generals = new GameObject("Generals");
        var sides = new[] { Game.Logic.DuelSide.Left, Game.Logic.DuelSide.Right };
        var riders = new DuelGeneralController[2];
        for (int i = 0; i < 2; i++)
        {
            riders[i] = _child(generals, sides[i] + "General", typeof(Animator)).AddComponent<DuelGeneralController>();
            riders[i].Side = sides[i];
            riders[i].MoveOffset = i == 0 ? 10 : -10;
            riders[i].CriticalEffect = _child(riders[i].gameObject, "CriticalEffect");
        }
        // The camera whose field of view the opening zoom eases back to its own (60).
        var camera = new GameObject("DuelCamera", typeof(Camera));
        // DuelController reads its camera in Awake, so the panel wakes once it is set.
        var duel = _child(_root("UI"), "Duel");
        duel.SetActive(false);
        for (int i = 0; i < 2; i++)
        {
            _child(duel, sides[i] + "General").AddComponent<DuelGeneralUIController>().Side = sides[i];
        }
        // The player's moves, Skill{DuelCommand value} (1 attack .. 5 flee).
        var skills = _child(duel, "Skills");
        for (int n = 1; n <= 5; n++)
        {
            var move = n;
            _child(skills, "Skill" + n, typeof(Button)).GetComponent<Button>().onClick.AddListener(() => riders[0].PerformCommand(move));
        }
        duel.AddComponent<DuelController>().DuelCamera = camera;
        duel.SetActive(true);
    }

    private static GameObject _root(string name, params Type[] scripts)
    {
        var go = new GameObject(name);
        go.tag = "Root";
        go.AddComponent<Canvas>();
        foreach (var script in scripts)
        {
            go.AddComponent(script);
        }
        return go;
    }

    private static GameObject _child(GameObject parent, string name, params Type[] scripts)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        foreach (var script in scripts)
        {
            go.AddComponent(script);
        }
        return go;
    }
}
