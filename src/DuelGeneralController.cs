/*
 * Animates one general in the duel and carries out the command chosen for it. PerformCommand shows
 * a spoken line, then _startCommand either resolves Induce or Flee through CoreMethod or starts a
 * charge. Update runs a small state machine on _action: Forward moves toward _destination, and
 * Attack plays an animation once and schedules _attack and _endAttack with Invoke. Back returns to
 * the start position and Flee runs away. Each path ends in DuelScene.NextTurn, and Start must run
 * first so the opponent's controllers and both armies are cached.
 */
using Game.Core;
using Game.Logic;
using UnityEngine;

public class DuelGeneralController : MonoBehaviour
{
    public DuelSide Side;
    public GameObject CriticalEffect;
    /// <summary>
    /// Distance along the x axis from the start position to the attack point ahead and to the flee
    /// point behind.
    /// </summary>
    public float MoveOffset;

    private Vector3 _originalPosition;
    private Vector3 _destination;
    private Vector3 _fleePosition;
    private bool _acting;
    private DuelAction _action;
    private Animator _animator;
    private DuelCommand _command;
    private DuelGeneralUIController _myGeneralUICtrl;
    private DuelGeneralUIController _opGeneralUICtrl;
    private DuelGeneralController _opGeneralCtrl;
    private float _moveSpeed = 50;
    private FightArmy _myArmy;
    private FightArmy _opArmy;
    /// <summary>
    /// None leaves Update idle even while _acting is true. Attack lasts a single frame before it is
    /// set back to None.
    /// </summary>
    enum DuelAction { None, Forward, Attack, Back, Flee }

    void Start()
    {
        _animator = GetComponent<Animator>();
        _originalPosition = transform.position;
        _destination = _originalPosition + Vector3.right * MoveOffset;
        _fleePosition = _originalPosition - Vector3.right * MoveOffset;
        _acting = false;
        _action = DuelAction.None;
        CriticalEffect.SetActive(false);

        var opSide = DuelLogic.GetOpponentDuelSide(Side);
        _myArmy = DuelLogic.GetFightArmyBySide(Side);
        _opArmy = DuelLogic.GetFightArmyBySide(opSide);
        // Looked up through DuelScene, so DuelScene.Init must have run before this Start.
        _opGeneralCtrl = DuelScene.GetGeneralControllerBySide(opSide);
        _opGeneralUICtrl = DuelScene.GetGeneralUIControllerBySide(opSide);
        _myGeneralUICtrl = DuelScene.GetGeneralUIControllerBySide(Side);
    }

    void Update()
    {
        if (!_acting) return;
        switch (_action)
        {
            case DuelAction.Forward:
                _animator.SetFloat("moveSpeed", 0.3f);
                transform.position = Vector3.MoveTowards(transform.position, _destination, _moveSpeed * Time.deltaTime);
                if (Vector3.Distance(transform.position, _destination) < 0.001f)
                {
                    // Once the general is at the attack point, the next frame enters Attack.
                    _action = DuelAction.Attack;
                }
                break;
            case DuelAction.Attack:
                GameUI.PlaySound(gameObject, "Duel/Soar");
                string animationName = "attack01";
                // Default timing for a plain attack: damage at 1.3 s and turning back at 2 s.
                // Heavy and Ctritical use their own animations with 1.5 s and 2.5 s.
                float backTime = 2;
                float damageTime = 1.3f;
                if (_command == DuelCommand.Heavy)
                {
                    animationName = "attack03";
                    backTime = 2.5f;
                    damageTime = 1.5f;
                }
                if (_command == DuelCommand.Ctritical)
                {
                    animationName = "attack02";
                    backTime = 2.5f;
                    damageTime = 1.5f;
                    CriticalEffect.SetActive(true);
                }
                _animator.SetFloat("moveSpeed", 0);
                _animator.SetTrigger(animationName);
                // Reset to None so the trigger and the two Invoke calls happen once. _acting stays
                // true until _end.
                _action = DuelAction.None;
                Invoke("_attack", damageTime);
                Invoke("_endAttack", backTime);
                break;
            case DuelAction.Back:
                _animator.SetFloat("moveSpeed", 0.3f);
                transform.position = Vector3.MoveTowards(transform.position, _originalPosition, _moveSpeed * Time.deltaTime);
                if (Vector3.Distance(transform.position, _originalPosition) < 0.001f)
                {
                    _end();
                }
                break;
            case DuelAction.Flee:
                _animator.SetFloat("moveSpeed", 0.3f);
                transform.position = Vector3.MoveTowards(transform.position, _fleePosition, _moveSpeed * Time.deltaTime);
                // The flee move uses a looser 0.01 threshold than the other moves.
                if (Vector3.Distance(transform.position, _fleePosition) < 0.01f)
                {
                    _fleed();
                }
                break;
        }
    }

    public void PerformCommand(int command)
    {
        DuelScene.UI_Skills.gameObject.SetActive(false);
        // The command arrives as an int and is cast to DuelCommand. A value outside the listed
        // cases does nothing and leaves the skills panel hidden.
        _command = (DuelCommand)command;
        switch (_command)
        {
            case DuelCommand.Attack:
                _myGeneralUICtrl.Talk("今日就让你见识一下我{MYNAME}之武艺,吃我一击!", _startCommand);
                break;
            case DuelCommand.Heavy:
                _myGeneralUICtrl.Talk("今日不施展下我之绝招,不知道我{MYNAME}的厉害!", _startCommand);
                break;
            case DuelCommand.Ctritical:
                _myGeneralUICtrl.Talk("今日你我势不两立,吃我{MYNAME}的最后一招!", _startCommand);
                break;
            case DuelCommand.Induce:
                _myGeneralUICtrl.Talk("{OPNAME}稍安勿躁,听我{MYNAME}一言......", _startCommand);
                break;
            case DuelCommand.Flee:
                _myGeneralUICtrl.Talk("{OPNAME}果然名不虚传,我今日非你敌手,后会有期!", _startCommand);
                break;
            default:
                break;
        }
    }

    void _startCommand()
    {
        if (_command == DuelCommand.Induce)
        {
            _myGeneralUICtrl.Talk("将军乃当世豪杰,何不与我{MYNAME}共保明主!", _induce);
        }
        else if (_command == DuelCommand.Flee)
        {
            // A non-Idle result is written to this general's leader. Only a Flee result makes the
            // general run; any other result gives the opponent a line and then passes the turn.
            FightUnitStatus status = CoreMethod.Duel_Flee(_myArmy, _opArmy);
            if (status != FightUnitStatus.Idle)
            {
                _myArmy.Leader.Status = status;
            }
            if (status == FightUnitStatus.Flee)
            {
                Flee();
            }
            else
            {
                _opGeneralUICtrl.Talk("有我{MYNAME}在此,岂容你说走就走!", _nextTurn);
            }
        }
        else
        {
            forward();
        }
    }

    void forward()
    {
        _action = DuelAction.Forward;
        _acting = true;
        run();
    }

    void _attack()
    {
        CriticalEffect.SetActive(false);
        // The sign of the result decides the outcome. A positive value hurts the opponent. A
        // negative value is applied to this general while the opponent blocks. Zero makes the
        // opponent block and refreshes the opponent's stamina bar.
        int damage = CoreMethod.Duel_GetDamage(_myArmy, _opArmy, _command);
        Debug.Log(string.Format("{0} 向 {1} 发起 {2} 攻击 , 造成伤害 {3}", _myArmy.BattleArmy.General.Name, _opArmy.BattleArmy.General.Name, _command, damage));
        if (damage > 0)
        {
            GameUI.PlaySound(gameObject, "Duel/Hit");
            _opGeneralCtrl.Hurt(damage);
            _opGeneralUICtrl.ShowHurt();
        }
        else if (damage < 0)
        {
            // The negative value reaches Hurt unchanged, so no hurt animation plays and
            // DuelLogic.MakeDamage receives it as it is.
            Hurt(damage);
            _myGeneralUICtrl.ShowHurt();
            _opGeneralCtrl.Block();
        }
        else
        {
            _opGeneralCtrl.Block();
            _opGeneralUICtrl.ShowHurt();
        }
    }

    void _endAttack()
    {
        // Turns the general toward the start point, and Update walks it back in the Back state.
        transform.LookAt(_originalPosition);
        _action = DuelAction.Back;
    }

    void _return()
    {
        transform.LookAt(_originalPosition);
        _action = DuelAction.Back;
        run();
    }

    void _end()
    {
        _action = DuelAction.None;
        _animator.SetFloat("moveSpeed", 0);
        // Faces forward again toward the attack point before the turn passes, 1.5 s later.
        transform.LookAt(_destination);
        _acting = false;
        Invoke("_nextTurn", 1.5f);
    }

    private void _induce()
    {
        float rate;
        // A non-Idle result is stored on the opponent's leader. Flee makes the opponent's
        // controller run away, and any other such result passes the turn without a reply. Idle
        // brings the opponent's refusal, and then the turn passes.
        FightUnitStatus status = CoreMethod.Duel_Induce(_myArmy, _opArmy, out rate);
        if (status != FightUnitStatus.Idle)
        {
            _opArmy.Leader.Status = status;
            if (status == FightUnitStatus.Flee)
            {
                _opGeneralCtrl.Flee();
            }
            else
            {
                _nextTurn();
            }
        }
        else
        {
            _opGeneralUICtrl.Talk("区区妄言,就想说我{MYNAME},实乃痴心妄想!", _nextTurn);
        }
    }

    public void Flee()
    {
        transform.LookAt(_fleePosition);
        _action = DuelAction.Flee;
        _acting = true;
        run();
    }

    void _fleed()
    {
        _action = DuelAction.None;
        _animator.SetFloat("moveSpeed", 0);
        _acting = false;
        // Reaching the flee point passes the turn at once, without the 1.5 s wait used after an
        // attack.
        _nextTurn();
    }

    void _nextTurn()
    {
        DuelScene.NextTurn();
    }

    void run()
    {
        GameUI.PlaySound(gameObject, "Duel/Horse");
    }

    public void Hurt(int damage)
    {
        if (damage > 0)
        {
            _animator.SetTrigger("hurt");
        }
        // Stamina changes through DuelLogic for any value, while the hurt trigger fires only for
        // positive damage.
        DuelLogic.MakeDamage(_myArmy, damage);
        
    }

    public void Block()
    {
        GameUI.PlaySound(gameObject, "Duel/Block");
        _animator.SetTrigger("block");
    }

    public void Die()
    {
        _animator.SetTrigger("die");
    }
}
