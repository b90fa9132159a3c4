/*
 * Builds and drives the battle map. On start it loads the map sprite, places deployment tiles and
 * both sides' army buttons, then moves to the player's leader. Every tile button is built by one
 * routine that names it by its index, so a click maps back into _battleFieldTiles. For a move,
 * ShowPathForCurrentArmy lists the reachable spots, a tile click narrows the display to one path,
 * and StartMoveArmy stacks that path for Update to pop one step every 0.1 seconds. The march
 * pauses for delay strategies, then spends action points and calls back, while Update separately
 * slides the map toward a pending center.
 */
using System;
using UnityEngine;
using Game.Logic;
using Game.Data;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using Game;

public class BattleFieldController : MonoBehaviour {
    #region Tile
    /// <summary>
    /// Pairs a map point with its spawned button and an optional label; the button's name is
    /// PREFIX_NAME plus the tile's index in _battleFieldTiles.
    /// </summary>
    private class BattleFieldTile {
        public const string PREFIX_NAME = "BattleFieldTile";

        public GameObject Button { get; set; }
        public Point Location { get; set; }
        public string Text { get; set; }
    }
    #endregion

    List<BattleFieldTile> _battleFieldTiles;
    /// <summary>
    /// Holds the reachable spots from the latest ShowPathForCurrentArmy; tile clicks during the
    /// move command look up their spot here by location.
    /// </summary>
    List<PathSpot> _currentPathSpots;
    /// <summary>
    /// The path end chosen by a tile click or passed to StartMoveArmy; its Cost is spent when the
    /// move ends.
    /// </summary>
    PathSpot _selectedPathSpot;
    public bool IsArmyMoving { get; set; }
    float _movingCounter;
    /// <summary>
    /// Remaining steps with the first step on top, because StartMoveArmy pushes from the
    /// destination back toward the start.
    /// </summary>
    Stack<Point> _movingPath;

    float _mapWidth;
    float _mapHeight;
    float _screenWidth;
    float _screenHeight;

    bool _movingCenter;
    Vector2 _center;


    void Awake() {
        GameObject mapGrid = GameObject.Find("BattleRoot/Battle/Map");
        // 屏幕和地图宽高
        _mapWidth = GetComponent<RectTransform>().sizeDelta.x;
        _mapHeight = GetComponent<RectTransform>().sizeDelta.y;
        _screenWidth = mapGrid.GetComponent<RectTransform>().sizeDelta.x;
        _screenHeight = mapGrid.GetComponent<RectTransform>().sizeDelta.y;

        _battleFieldTiles = new List<BattleFieldTile>();
        _currentPathSpots = new List<PathSpot>();
        IsArmyMoving = false;
        _movingPath = new Stack<Point>();

        // Removes any children already in the scene so the field holds only buttons created at
        // runtime.
        foreach(Transform child in transform) {
            GameObject.DestroyObject(child.gameObject);
        }
    }

    void Start() {
        GetComponent<Image>().sprite = AlleriaUnity.LoadAny<Sprite>("Battle/BattleField/map" + BattleLogic.CurrentBattle.TargetCity.Id, "Battle/BattleField/map3");
        // place deployment / attack tiles
        _placeDeploymentTiles();

        // place armys
        _placeDefenceArmys();
        _placeAttackArmys();

        BattleInstance.MoveToMyLeader();
    }

    void Update() {
        if(IsArmyMoving) {
            if(_movingPath.Count > 0) {
                _movingCounter += Time.deltaTime;
                // A step is taken once more than 0.1 seconds have built up; the counter is reset
                // to zero after each pop, so leftover time is dropped.
                if(_movingCounter > 0.1f) {
                    var army = BattleLogic.GetCurrentBattleArmy();
                    army.Location = _movingPath.Pop();
                    _movingCounter = 0;

                    // Checked after every step so a delay strategy can halt the march on the
                    // square just entered.
                    _checkDelayStrategy(army);
                }
            } else {
                // The end is detected on the frame after the last pop, when the stack is empty
                // while still moving.
                _endMoveArmy();
            }
        }

        if(_movingCenter) {
            // Slides at 400 units per second and snaps to the target once within 0.1, so the slide
            // does not end in endless tiny steps.
            transform.localPosition = Vector2.MoveTowards(transform.localPosition, _center, 400 * Time.deltaTime);
            if(Vector2.Distance(transform.localPosition, _center) < 0.1f) {
                transform.localPosition = _center;
                _movingCenter = false;
            }
        }
    }

    private void _moveToCenter(Vector2 center) {
        // Adds half the screen size to turn the clamped offset into the field's local position;
        // e.g. an 800x600 screen and offset (0,0) give a target of (400,-300).
        _center = center + new Vector2(_screenWidth / 2, -_screenHeight / 2);
        _movingCenter = true;
    }

    #region Public API
    internal void CenterPosition(Point position, bool forceCenter) {
        Vector2 mapPosition = BattleFieldLogic.GetBattleFieldPosition(position);
        // A point counts as visible when it lies within half the screen size, minus a 20 unit
        // margin, of the view's middle on both axes.
        bool inView = Math.Abs((-mapPosition.x + _screenWidth / 2) - transform.localPosition.x) < _screenWidth / 2 - 20
                        && Math.Abs((-mapPosition.y - _screenHeight / 2) - transform.localPosition.y) < _screenHeight / 2 - 20;
        // With forceCenter the map recenters even on a visible point; otherwise it scrolls only
        // for points near or past the edge.
        if(forceCenter || !inView) {
            // 移动到 mapPosition 居中的位置
            float moveMaxX = (_mapWidth - _screenWidth) / 2;
            // Clamping keeps the field from scrolling past its edges; e.g. a map 1600 wide on an
            // 800 wide screen allows -400 to 400, so a point at x 600 gives -400.
            float moveX = Mathf.Clamp(-mapPosition.x, -moveMaxX, moveMaxX);

            float moveMaxY = (_mapHeight - _screenHeight) / 2;
            float moveY = Mathf.Clamp(-mapPosition.y, -moveMaxY, moveMaxY);

            _moveToCenter(new Vector2(moveX, moveY));
        }
    }

    internal void ClearSelectTileButtons() {
        foreach(var fieldTile in _battleFieldTiles) {
            GameObject.DestroyObject(fieldTile.Button);
        }
        // Emptying the list lets new buttons be indexed from zero again.
        _battleFieldTiles.Clear();
    }

    internal void PlaceSelectTileButtons(Point[] points) {
        // These tiles carry no text, so their buttons keep the prefab label.
        BattleFieldTile[] tiles = points.Select(p => new BattleFieldTile { Location = p }).ToArray();

        _placeBattleTileButton(tiles);
    }
    #endregion

    #region private: place buttons and armys
    private void _placeDefenceArmys() {
        Battle battle = BattleLogic.CurrentBattle;
        BattleArmy[] armys = battle.DefendCorps.AllArmies;
        var locations = battle.BattleField.DefendLocations.ToList();

        for(int i = 0; i < armys.Length; i++) {
            var army = armys[i];
            Point location;
            // The defending leader always stands on the castle; every other defender takes a
            // random location, which is then removed so no two defenders share one.
            if(army.Equals(battle.DefendCorps.Leader)) {
                location = battle.BattleField.CastleLocation;
            } else {
                int index = GameMath.Rand(0, locations.Count - 1);
                location = locations[index];
                locations.RemoveAt(index);
            }
            _placeArmyButton(army, location);
        }
    }

    private void _placeAttackArmys() {
        Battle battle = BattleLogic.CurrentBattle;
        BattleArmy[] armys = battle.AttackCorps.AllArmies;
        // The attack locations are copied into a new list so the removals below do not touch the
        // collection that was returned.
        var locations = new List<Point>(BattleFieldLogic.GetAttackLocations(battle.BattleField, battle.SourceCity));

        for(int i = 0; i < armys.Length; i++) {
            var army = armys[i];
            int index = GameMath.Rand(0, locations.Count - 1);
            _placeArmyButton(army, locations[index]);
            locations.RemoveAt(index);
        }
    }

    private void _placeArmyButton(BattleArmy army, Point location) {
        Vector2 pos = BattleFieldLogic.GetBattleFieldPosition(location);

        var button = AlleriaUnity.Instantiate<GameObject>("Battle/btnArmy", transform, pos, true);
        // Clicks reach _selectArmy, which reads the army back through BattleArmyController.
        button.GetComponent<Button>().onClick.AddListener(_selectArmy);

        army.Location = location;
        button.GetComponent<BattleArmyController>().Army = army;
    }

    private void _placeDeploymentTiles() {
        Battle battle = BattleLogic.CurrentBattle;
        var defendLocations = battle.BattleField.DefendLocations.ToList();
        var attackLocations = BattleFieldLogic.GetAttackLocations(battle.BattleField, battle.SourceCity);

        if(battle.PlayerSide == BattleSide.Defence) {
            // 防守方显示王宫和防守点
            var tiles = defendLocations.Union(new Point[] { battle.BattleField.CastleLocation })
                                .Select(p => new BattleFieldTile { Location = p }).ToArray();
            // Union drops the castle point if it is already a defend location, so no duplicate
            // tile is made.
            _placeBattleTileButton(tiles);
        }

        if(battle.PlayerSide == BattleSide.Attack) {
            // 进攻方显示进攻点
            var tiles = attackLocations.Select(p => new BattleFieldTile { Location = p }).ToArray();
            _placeBattleTileButton(tiles);
        }
    }


    #region private: place battle tile buttons
    private void _placeBattleTileButton(BattleFieldTile[] tiles) {
        // Clearing first keeps each i equal to the tile's position in _battleFieldTiles, which
        // _selectMapTile parses back from the button name.
        ClearSelectTileButtons();

        for(int i = 0; i < tiles.Length; i++) {
            BattleFieldTile tile = tiles[i];

            Vector2 pos = BattleFieldLogic.GetBattleFieldPosition(tile.Location);

            var button = AlleriaUnity.Instantiate<GameObject>("Battle/btnTile", transform, pos, true);
            button.name = BattleFieldTile.PREFIX_NAME + i;
            button.GetComponent<Button>().onClick.AddListener(_selectMapTile);

            // Only tiles with text overwrite the label, such as the remaining action points on
            // move tiles.
            if(!string.IsNullOrEmpty(tile.Text)) {
                button.transform.FindChild("txtTile").GetComponent<Text>().text = tile.Text;
            }
            tile.Button = button;
            _battleFieldTiles.Add(tile);
        }
    }
    #endregion

    /// <summary>
    /// Hides every tile, then walks the parent links from the chosen spot and shows the tile for
    /// each spot on the path; the loop stops at the spot with no parent, so that spot's tile stays
    /// hidden.
    /// </summary>
    private void _showPathTiles(PathSpot pathSpot) {
        foreach(var tile in _battleFieldTiles) {
            tile.Button.SetActive(false);
        }
        _selectedPathSpot = pathSpot;

        var tempSpot = pathSpot;
        while(tempSpot.ParentPathSpot != null) {
            var currentBattleFieldTile = _battleFieldTiles.Where(b => b.Location.Equals(tempSpot.SpotPoint)).FirstOrDefault();
            if(currentBattleFieldTile != null) {
                currentBattleFieldTile.Button.SetActive(true);
                // Only the chosen end stays clickable; the other tiles on the path are shown but
                // disabled.
                currentBattleFieldTile.Button.GetComponent<Button>().interactable = _selectedPathSpot.SpotPoint.Equals(currentBattleFieldTile.Location);
            }
            tempSpot = tempSpot.ParentPathSpot;
        }
    }
    #endregion

    internal void ShowPathForCurrentArmy(BattleArmy battleArmy) {
        // Each label shows the action points left after reaching the spot; e.g. 10 points and a
        // spot cost of 3 give 7.
        int curActionPoint = battleArmy.Corps.ActionPoint;

        var allPath = BattleFieldLogic.FindPathForRange(battleArmy, true, BattleFieldLogic.FindPathOption.NeverIgnoreArmy);
        var tiles = new BattleFieldController.BattleFieldTile[allPath.Length];
        for(int i = 0; i < allPath.Length; i++) {
            tiles[i] = new BattleFieldController.BattleFieldTile {
                Location = allPath[i].SpotPoint,
                Text = (curActionPoint - allPath[i].Cost).ToString()
            };
        }

        _placeBattleTileButton(tiles);
        
        _currentPathSpots.Clear();
        // The spots are kept so that a later tile click can find the matching PathSpot by
        // location.
        _currentPathSpots.AddRange(allPath);
    }

    internal void StartMoveArmy(PathSpot startSpot, System.Action callback) {
        // A null startSpot reuses the spot picked earlier through _showPathTiles.
        if(startSpot != null) {
            _selectedPathSpot = startSpot;
        }

        ClearSelectTileButtons();

        // 计算移动的路径
        _movingPath.Clear();
        var temp = _selectedPathSpot;
        // Pushing from the destination back along the parents leaves the first step on top; the
        // spot with no parent is not pushed.
        while(temp.ParentPathSpot != null) {
            _movingPath.Push(temp.SpotPoint);
            temp = temp.ParentPathSpot;
        }

        _moveCallback = callback;

        IsArmyMoving = true;
        // Resetting the counter makes the first step wait a full 0.1 seconds.
        _movingCounter = 0;
    }

    private void _checkDelayStrategy(BattleArmy army) {
        int turn = BattleLogic.CurrentBattle.Turn;
        BattleDelayStrategy delayStrategy = BattleStrategyLogic.GetDelayStrategy(army);
        // Movement stops unless the strategy's AffectTurn is the current turn; the effect display
        // later calls _resumeMoveArmy.
        if(delayStrategy != null && delayStrategy.AffectTurn != turn) {
            IsArmyMoving = false;
            BattleInstance.ShowStrategyDelayEffect(army, delayStrategy, _resumeMoveArmy);
        }
    }

    /// <summary>
    /// Continues from whatever steps remain on the stack.
    /// </summary>
    private void _resumeMoveArmy() {
        IsArmyMoving = true;
        _movingCounter = 0;
    }

    Action _moveCallback;
    /// <summary>
    /// The selected spot's whole Cost is spent once here rather than per step, then the callback
    /// given to StartMoveArmy runs.
    /// </summary>
    private void _endMoveArmy() {
        IsArmyMoving = false;

        // 扣除行动点
        BattleLogic.SpendActionPoint(_selectedPathSpot.Cost);

        if(_moveCallback != null) {
            _moveCallback();
        }
    }

    #region events:
    /// <summary>
    /// 选中了一支部队
    /// </summary>
    private void _selectArmy() {
        // Clicks are ignored while the AI side is acting.
        if(BattleLogic.GetCurrentSide().Equals(BattleLogic.CurrentBattle.AISide)) {
            return;
        }
        // Outside deployment, leftover tile buttons are cleared before the new selection.
        if(BattleLogic.CurrentBattle.CurrentStage != BattleStage.Deployment) {
            ClearSelectTileButtons();
        }
        // The listener gets no arguments, so the clicked button is read from the event system.
        GameObject button = EventSystem.current.currentSelectedGameObject;
        BattleArmyController controller = button.GetComponent<BattleArmyController>();

        BattleArmy army = controller.Army;

        if(army.Marked) {
            // 如果此时army的确认框是显示的，并且有标记，那么取消所有标记（隐藏确认框）
            BattleLogic.ClearArmyMarks();
            BattleInstance.ShowCommandConfirm(army);                // 这里传入army是为了显示确认框
        } else {
            // An unmarked army becomes the selected one.
            BattleInstance.SelectBattleArmy(army);
        }
    }

    private void _selectMapTile() {
        GameObject button = EventSystem.current.currentSelectedGameObject;
        // Recovers the tile index from the name suffix; e.g. BattleFieldTile7 gives 7.
        int index = int.Parse(button.name.Substring(BattleFieldTile.PREFIX_NAME.Length));
        var currentBattleFieldTile = _battleFieldTiles[index];

        switch(BattleLogic.CurrentBattle.CurrentStage) {
            case BattleStage.Deployment:
                BattleArmy army = BattleLogic.GetCurrentBattleArmy();
                // During deployment only armies of the player's side can be moved to the clicked
                // tile.
                if(army.Corps.Side == BattleLogic.CurrentBattle.PlayerSide) {
                    army.Location = currentBattleFieldTile.Location;
                }
                break;
            case BattleStage.AttackTurn:
            case BattleStage.DefenceTurn:
                if(BattleLogic.CurrentCommand == BattleCommand.Move) {
                    // First needs a spot at this location; move tiles are built from
                    // _currentPathSpots, so each has one.
                    var pathSpot = _currentPathSpots.Where(p => p.SpotPoint.Equals(currentBattleFieldTile.Location)).First();
                    _showPathTiles(pathSpot);
                    BattleInstance.ShowCommandConfirm(null);
                }
                break;
        }
    }
    #endregion
}
