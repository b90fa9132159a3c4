/*
 * Presents sliders for choosing how many soldiers, or how much gold, food or treasure, a command
 * should use, with one to three sliders depending on the command's current step. ConfirmSelect
 * reads the sliders back by index, writes the amounts into the parent DominationController's
 * TargetCommand and then advances it with NextStep. Hide destroys the sliders and slides the panel
 * out. The slider order created in the Show methods must match the indices ConfirmSelect reads.
 */
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class ResourceSelectController : MonoBehaviour
{
    public Vector2 ShowPosition = new Vector2(80, 32);

    private Text _description;
    private Command _currentCommand;
    private GameObject[] _scrollerBars;

    private DominationController _domination;

    public void Awake()
    {
        _domination = GetComponentInParent<DominationController>();
        _description = transform.GetComponentInChildren<Text>();
    }

    /// <summary>
    /// 显示资源选择窗口
    /// </summary>
    public void ShowForRecruitment(Command command)
    {
        // Calls while the panel is already showing are ignored, so sliders are not created over
        // existing ones.
        if (gameObject.activeSelf)
            return;

        _currentCommand = command;
        var generals = _currentCommand.CurrentCity.GetGenerals();

        //mark max army
        var shortfall = generals.Length*1000 - generals.Sum(g => g.Army) - _currentCommand.CurrentCity.Redif;
        _description.text = "20金换取100兵 本城最多可招募" + command.NeedArmy + "兵";
        if (shortfall > 0)
        {
            _description.text += string.Format("\n<color=orange>满编还需要招{0}兵</color>", shortfall);
        }
        else
        {
            _description.text += "\n<color=lime>该城市的兵力已经满编</color>";
        }

        //create slider bars
        _scrollerBars = new GameObject[1];
        // The recruit slider runs from 0 to the command's NeedArmy in steps of 100.
        _addResourceSlider(new Vector3(0, 0), 0, "招兵", command.NeedArmy, 100);
        
        //show panel
        GameUI.MoveIn(gameObject, ShowPosition, Vector2.left);
    }

    public void ShowForResource(Command command)
    {
        if (gameObject.activeSelf)
            return;

        _currentCommand = command;

        //count resource
        if (_currentCommand.CurrentStep == CommandStep.SelectFood)
        {
            _description.text = ("请选择<color=lime>" + command.Order.Name + "</color>需要的米");
            _scrollerBars = new GameObject[1];
            _addResourceSlider(new Vector3(0, 0), 0, "米", command.CurrentCity.Food, 10);
        }
        if (_currentCommand.CurrentStep == CommandStep.SelectGold)
        {
            _description.text = ("请选择<color=lime>" + command.Order.Name + "</color>需要的金");
            _scrollerBars = new GameObject[1];
            // Gold for the reward-gold order is capped at 1000 and treasure for the
            // reward-treasure order at 10; other orders may use the city's whole stock.
            var max = command.Order.Id == GameOrder.ORDER_REWARD_GOLD
                ? GameMath.Min(command.CurrentCity.Gold, 1000)
                : command.CurrentCity.Gold;
            _addResourceSlider(new Vector3(0, 0), 0, "金", max, 10);
        }
        if (_currentCommand.CurrentStep == CommandStep.SelectTreasure)
        {
            _description.text = ("请选择<color=lime>" + command.Order.Name + "</color>需要的宝");
            _scrollerBars = new GameObject[1];
            var max = command.Order.Id == GameOrder.ORDER_REWARD_TREASURE
                ? GameMath.Min(command.CurrentCity.Treasure, 10)
                : command.CurrentCity.Treasure ;
            _addResourceSlider(new Vector3(0, 0), 0, "宝", max, 1);
        }
        ////////////runtime impl:Payment 2 resource 
        if (_currentCommand.CurrentStep == CommandStep.SelectGoldFood)
        {
            _description.text = ("请选择<color=lime>" + command.Order.Name + "</color>需要的金和米");
            _scrollerBars = new GameObject[2];
            // Multi-resource steps stack sliders vertically; their indices here (gold 0, food 1,
            // treasure 2) are what ConfirmSelect reads back.
            _addResourceSlider(new Vector3(0, -25), 0, "金", command.CurrentCity.Gold, 10);
            _addResourceSlider(new Vector3(0, 25), 1, "米", command.CurrentCity.Food, 10);
        }
        if (_currentCommand.CurrentStep == CommandStep.SelectGoldFoodTreasure)
        {
            _description.text = ("请选择<color=lime>" + command.Order.Name + "</color>需要的金,米,宝");
            _scrollerBars = new GameObject[3];
            _addResourceSlider(new Vector3(0, -55), 0, "金", command.CurrentCity.Gold, 10);
            _addResourceSlider(new Vector3(0, -10), 1, "米", command.CurrentCity.Food, 10);
            _addResourceSlider(new Vector3(0, 35), 2, "宝", command.CurrentCity.Treasure, 1);
        }

        //show panel
        GameUI.MoveIn(gameObject, ShowPosition, Vector2.left);
    }

    private void _addResourceSlider(Vector3 position, int index, string name, int max, int step)
    {
        var obj = AlleriaUnity.Instantiate<GameObject>("Main/objResourceSelect", transform, position, true);
        var res = obj.GetComponent<ResourceSelect>();
        res.ShowResourceSelect(name, max, step, 0);

        _scrollerBars[index] = obj;
    }

    private int _getSliderValueByIndex(int index)
    {
        // Reads the SliderBar on the sliderInt child of the slider created at this index; the
        // index must be below the number of sliders the current step created.
        return _scrollerBars[index].transform.FindChild("sliderInt").GetComponent<SliderBar>().CurrentValue;

    }
    //post event to core
    public void ConfirmSelect()
    {
        //招兵
        if (_currentCommand.CurrentStep == CommandStep.SelectRecruiment)
        {
            // Values go to the domination's TargetCommand rather than _currentCommand, and each
            // slider starts from the 0 it was given.
            _domination.TargetCommand.NeedArmy = _getSliderValueByIndex(0);
        }
        //1x
        if (_currentCommand.CurrentStep == CommandStep.SelectFood)
        {
            _domination.TargetCommand.NeedFood = _getSliderValueByIndex(0);
        }
        if (_currentCommand.CurrentStep == CommandStep.SelectGold)
        {
            _domination.TargetCommand.NeedGold = _getSliderValueByIndex(0);
        }
        if (_currentCommand.CurrentStep == CommandStep.SelectTreasure)
        {
            _domination.TargetCommand.NeedTreasure = _getSliderValueByIndex(0);
        }
        //runtime impl:Payment 2 resource 
        if (_currentCommand.CurrentStep == CommandStep.SelectGoldFood ||
            _currentCommand.CurrentStep == CommandStep.SelectGoldFoodTreasure)
        {
            // The gold-food-treasure step shares the gold and food assignments with the gold-food
            // step and adds treasure below.
            _domination.TargetCommand.NeedGold = _getSliderValueByIndex(0);
            _domination.TargetCommand.NeedFood = _getSliderValueByIndex(1);
        }
        if (_currentCommand.CurrentStep == CommandStep.SelectGoldFoodTreasure)
        {
            _domination.TargetCommand.NeedTreasure = _getSliderValueByIndex(2);
        }

        // NextStep runs after every confirm, even when no branch above matched the step.
        _domination.NextStep();
    }

    public void Hide()
    {
        if (_scrollerBars != null)
        {
            foreach (var bar in _scrollerBars)
            {
                // Sliders are destroyed before the slide-out so the next Show starts with a fresh
                // set.
                DestroyObject(bar);
            }
        }
        GameUI.MoveOut(gameObject, Vector2.right, true);
    }

}
