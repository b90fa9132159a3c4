/*
 * Animates one unit on the battle field and carries out its turn when the fight logic flags it as
 * acting. Show binds a unit and loads its move and attack sprite sheets for its side. Update syncs
 * status changes into animations and handles hits and the general's bomb, and LateUpdate plays
 * frames, moves the unit and, at the end of a move or attack, calls _done so control passes to the
 * next unit. Every path that ends a turn clears the unit's Action flag before the next unit is
 * started, so a unit never acts twice.
 */
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.UI;
using Game;
using Game.Logic;

public class FightUnitController : MonoBehaviour
{
    private Image _unitImage;
    /// <summary>
    /// Fractional frame position; its whole part is the sprite index.
    /// </summary>
    private float _animationCounter;
    private Sprite[] _moveSprites;
    private Sprite[] _attackSprites;
    private float _moveAnimationSpeed = 5f;
    private float _attackAnimationSpeed = 8f;
    private Sprite[] _currentSprites;
    /// <summary>
    /// Last status an animation was built for; a difference triggers a rebuild.
    /// </summary>
    private FightUnitStatus _prevStatus;
    private AudioSource _audio;
    private UIGraphicEffect _uiEffect;
    private Transform _amountBack;
    private Text _amount;
    private Transform _star;
    public FightUnit CurrentFightUnit { get; private set; }

    private void Awake()
    {
        var trImage = transform.Find("Image");
        _unitImage = trImage.GetComponent<Image>();
        _uiEffect = trImage.GetComponent<UIGraphicEffect>();
        _amountBack = transform.FindChild("AmountBack");
        _amount = _amountBack.GetComponentInChildren<Text>();
        _star = transform.FindChild("Star");
        // Stays hidden until Show binds a unit.
        gameObject.SetActive(false);
    }
	private void Start()
	{
        _audio = GetComponentInParent<AudioSource>();
	}

    private void Update()
    {
        if (CurrentFightUnit == null)
            return;

        _amount.text = CurrentFightUnit.Amount.ToString();
        // Fleeing or dead units are hidden, and any turn they held is passed on.
        if (CurrentFightUnit.Status == FightUnitStatus.Flee || CurrentFightUnit.Status == FightUnitStatus.Dead)
        {
            _destroy();
            return;
        }

        if (FightLogic.CurrentFight.Status == FightStatus.Fight)
        {
            if (CurrentFightUnit.Hurting)
            {
                _uiEffect.ShowEffect();
                // Hurting is a one-shot flag: the flash and sound play once, then it is cleared.
                _audio.PlayOneShot(AlleriaUnity.Load<AudioClip>("Fight/Hit"));
                CurrentFightUnit.Hurting = false;
            }

            if (CurrentFightUnit.Type == FightUnitType.General)
            {
                // A pending bomb strategy is used up on the army's general, which switches to
                // casting; LateUpdate then fires the bomb.
                if (FightArmyLogic.HasStrategy(CurrentFightUnit.FightArmy, FightStrategy.Bomb))
                {
                    FightArmyLogic.RemoveStrategy(CurrentFightUnit.FightArmy, FightStrategy.Bomb);
                    CurrentFightUnit.Status = FightUnitStatus.Cast;
                }
            }

            if (CurrentFightUnit.Status != _prevStatus)
                _changeAnimation();
        }
    }

    private void LateUpdate()
    {
        if (CurrentFightUnit == null || FightLogic.CurrentFight.Status != FightStatus.Fight)
            return;

        // Only these states animate; an attack animates only while the unit holds the turn.
        if (CurrentFightUnit.Status == FightUnitStatus.Idle ||
            CurrentFightUnit.Status == FightUnitStatus.Move ||
            CurrentFightUnit.Status == FightUnitStatus.Cast ||
            (CurrentFightUnit.Action && CurrentFightUnit.Status == FightUnitStatus.Attack))
        {
            var animationSpeed = CurrentFightUnit.Status == FightUnitStatus.Cast || CurrentFightUnit.Status == FightUnitStatus.Attack ? _attackAnimationSpeed : _moveAnimationSpeed;
            // Game speed scales playback: at FightSpeed 2 the factor is 1.5, so walking runs at
            // 7.5 frames per second.
            _animationCounter += Time.deltaTime * animationSpeed * (1 + GameInstance.FightSpeed * 0.25f);
            var index = Mathf.FloorToInt(_animationCounter);
            if (index >= _currentSprites.Length)
            {
                index = 0;
                _animationCounter = 0;
                // An acting unit's attack lands when its animation wraps: ranged units shoot,
                // adjacent ones strike directly.
                if (CurrentFightUnit.Action && CurrentFightUnit.Status == FightUnitStatus.Attack)
                {
                    if (CurrentFightUnit.AttackRange > 1)
                        _fire();
                    else
                        _attack();
                    return;
                }
            }
            _unitImage.sprite = _currentSprites[index];
        }

        // An acting unit that is already idle has nothing to do, so its turn ends with the
        // shortest delay.
        if (CurrentFightUnit.Action && CurrentFightUnit.Status == FightUnitStatus.Idle)
        {
            _done(true, true);
            return;
        }

        if (CurrentFightUnit.Action && CurrentFightUnit.Status == FightUnitStatus.Move)
        {
            var position = FightFieldLogic.GetFightFieldPosition(CurrentFightUnit.Location);
            // Moves 100 units per second scaled by game speed, and snaps onto the target within 1
            // unit to finish the move.
            transform.localPosition = Vector2.MoveTowards(transform.localPosition, position, 100 * (1 + GameInstance.FightSpeed * 0.25f) * Time.deltaTime);
            
            if (Vector2.Distance(transform.localPosition, position) < 1)
            {
                transform.localPosition = position;
                _done(true);
                return;
            }
        }

        // Cast is handled in the same frame it is seen; _cast sets Idle, so the acting unit ends
        // its turn through the idle branch on a later frame.
        if (CurrentFightUnit.Status == FightUnitStatus.Cast)
        {
            _cast();
            return;
        }
    }

    private void _changeAnimation()
    {
        _prevStatus = CurrentFightUnit.Status;
        _animationCounter = 0;

        // Each sheet holds 4 frames per direction, with directions numbered from 1: direction 3
        // uses sprites 8-11. Cast keeps the current sprites.
        if (CurrentFightUnit.Status == FightUnitStatus.Idle || CurrentFightUnit.Status == FightUnitStatus.Move)
            _currentSprites = _moveSprites.Skip(((int)CurrentFightUnit.Direction - 1) * 4).Take(4).ToArray();

        if (CurrentFightUnit.Status == FightUnitStatus.Attack)
            _currentSprites = _attackSprites.Skip(((int)CurrentFightUnit.Direction - 1) * 4).Take(4).ToArray();

        _unitImage.sprite = _currentSprites[0];
        _unitImage.SetNativeSize();
    }

    public void Show(FightUnit unit)
    {
        gameObject.SetActive(true);

        CurrentFightUnit = unit;

        // The sprite set is named after the unit type, except generals who are not military use
        // the adviser set.
        var fightType = unit.Type.ToString();
        if (unit.Type == FightUnitType.General && !unit.FightArmy.BattleArmy.General.IsMilitary)
            fightType = "Adviser";

        var isAI = unit.FightArmy.BattleArmy.Corps.IsAI;
        // Sheets end in 1 for the player side and 2 for the AI side.
        var sideSuffix = isAI ? 2 : 1;
        _moveSprites = AlleriaUnity.LoadAll<Sprite>("Fight/" + fightType + sideSuffix, true);
        _attackSprites = AlleriaUnity.LoadAll<Sprite>("Fight/" + fightType + "Attack" + sideSuffix, true);

        transform.localPosition = FightFieldLogic.GetFightFieldPosition(unit.Location);

        _star.gameObject.SetActive(unit.Type == FightUnitType.General);

        _changeAnimation();

        _amount.color = isAI ? Color.red : Color.blue;
        var x = Mathf.Abs(_amountBack.localPosition.x);
        // The troop-count badge sits on the right for AI units and on the left for the player's.
        _amountBack.localPosition = new Vector2(isAI ? x : -x, _amountBack.localPosition.y);
    }

    private void _attack()
    {
        FightUnitLogic.AttackTarget(CurrentFightUnit);
        _done();
    }

    private void _fire()
    {
        // Shooting costs gold; without it the turn ends as if the attack had happened.
        if (FightUnitLogic.SpendArrowGold(CurrentFightUnit))
        {
            // Clears the turn without a timer and passes _next to the arrow instead of scheduling
            // it here.
            _done(false);
            _audio.PlayOneShot(AlleriaUnity.Load<AudioClip>("Fight/Fire"));
            var arrow = AlleriaUnity.Instantiate<GameObject>("Fight/FightArrow", transform.parent);
            arrow.GetComponent<BulletController>().FireArrow(CurrentFightUnit, _next);
        }
        else
        {
            _done();
        }
    }

    private void _cast()
    {
        // Set before firing so the status is not handled again as a cast.
        CurrentFightUnit.Status = FightUnitStatus.Idle;
        _audio.PlayOneShot(AlleriaUnity.Load<AudioClip>("Fight/Fire"));
        var bomb = AlleriaUnity.Instantiate<GameObject>("Fight/FightBomb", transform.parent);
        bomb.GetComponent<BulletController>().FireBomb(CurrentFightUnit);
    }

    /// <summary>
    /// Ends this unit's turn at most once, since later calls find Action already false.
    /// </summary>
    private void _done(bool autonext = true, bool nowait = false)
    {
        if (CurrentFightUnit.Action)
        {
            CurrentFightUnit.Action = false;
            CurrentFightUnit.Status = FightUnitStatus.Idle;

            if (autonext)
            {
                // AI turns and nowait use 0.1 s; player turns wait 0.3 s minus 0.1 s per speed
                // step, e.g. 0.2 s at FightSpeed 1.
                var timeSpan = nowait || CurrentFightUnit.FightArmy.BattleArmy.Corps.IsAI ? 0.1f : 0.3f - GameInstance.FightSpeed * 0.1f;
                AlleriaUnity.Invoke(this, _next, timeSpan);
            }
        }
    }

    private void _next()
    {
        FightLogic.ActionNextUnit();
    }

    private void _destroy()
    {
        if (CurrentFightUnit.Action)
        {
            CurrentFightUnit.Action = false;
            _next();
        }

        gameObject.SetActive(false);
    }
}
