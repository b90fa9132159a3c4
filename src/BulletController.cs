/*
 * Moves one projectile sprite across the fight field and applies its hit when it arrives.
 * FireArrow or FireBomb sets the start point, target and a four-frame sprite strip, and activates
 * the object. Update then loops those frames and steps toward the target, but only while the fight
 * status is Fight, so pausing freezes bullets mid-flight. Within one unit of the target, _finalize
 * applies damage through FightUnitLogic and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Data;
using Game.Logic;
using Game.Core;
using System;
using System.Linq;

public class BulletController : MonoBehaviour {
	enum BulletType {
		Arrow = 1,
		Bomb = 2
	}
	Image _arrowImage;
	BulletType _type { get; set; }
	FightUnit _attacker { get; set; }
	Vector2 _targetPosition { get; set; }
	float _animationCounter;
	public float AnimationSpeed = 5f;
	public float MoveSpeed = 150f;
	Sprite[] _currentSprites;
	Action _callback;
	bool _active;
	
	/// <summary>
	/// Stays hidden and inert until one of the Fire methods activates it.
	/// </summary>
	void Awake() {
		_arrowImage = GetComponent<Image>();
		gameObject.SetActive(false);
		_active = false;
	}

	void Update() {
		if(_attacker != null && _active && FightLogic.CurrentFight.Status == FightStatus.Fight) {
			// At the default AnimationSpeed of 5, the counter gains 5 per second, so frames
			// advance five times a second and wrap to frame 0 once the index reaches the strip
			// length.
			_animationCounter += Time.deltaTime * AnimationSpeed;
			int spriteIndex = Mathf.FloorToInt(_animationCounter);
			if(spriteIndex >= _currentSprites.Length) {
				spriteIndex = 0;
				_animationCounter = 0f;
			}

			_arrowImage.sprite = _currentSprites[spriteIndex];
			// Speed grows with FightSpeed: at FightSpeed 2 the step is 150 × 1.5 = 225 units per
			// second.
			transform.localPosition = Vector2.MoveTowards(transform.localPosition,_targetPosition,
			                                                      MoveSpeed * (1f + GameInstance.FightSpeed * 0.25f) * Time.deltaTime);
			if(Vector2.Distance(transform.localPosition,_targetPosition) < 1) {
				_finalize();
			}
		}
	}

	public void FireArrow(FightUnit attacker, Action callback) {
		gameObject.SetActive(true);
		_active = true;
		_callback = callback;
		_type = BulletType.Arrow;
		_attacker = attacker;
		transform.localPosition = FightFieldLogic.GetFightFieldPosition(attacker.Location);
		_targetPosition = FightFieldLogic.GetFightFieldPosition(_attacker.TargetUnit.Location);
		var sprites =  AlleriaUnity.LoadAll<Sprite>("Fight/" + (FightArmyLogic.HasStrategy(attacker.FightArmy,FightStrategy.FireArrow) ? "FireArrow" : "Arrow"));
		// Each direction owns four consecutive frames, so direction value 2 takes frames 4 to 7.
		_currentSprites = sprites.Skip(((int)attacker.Direction - 1) * 4).Take(4).ToArray();

	}

	public void FireBomb(FightUnit attacker) {
		gameObject.SetActive(true);
		_active = true;
		_type = BulletType.Bomb;
		_attacker = attacker;
		transform.localPosition = FightFieldLogic.GetFightFieldPosition(attacker.Location);
		FightUnitDirection direction = FightArmyLogic.GetForwardDirection(attacker.FightArmy);
		// A bomb always travels two cells ahead along its army's forward direction, whatever it is
		// aimed at.
		_targetPosition = FightFieldLogic.GetFightFieldPosition(_attacker.Location + ((direction == FightUnitDirection.Left) ? Point.Left : Point.Right) * 2);
		var sprites =  AlleriaUnity.LoadAll<Sprite>("Fight/Bomb");
	   _currentSprites = sprites.Skip(((int)direction - 1) * 4).Take(4).ToArray();
	}

	void  _finalize() {
		// Cleared first so Update stops acting while a bomb waits out its two-second delayed
		// destruction.
		_active = false;
		switch(_type) {
		case  BulletType.Arrow:
			FightUnitLogic.AttackTarget(_attacker);
			DestroyObject(gameObject);
			if(_callback != null)
				_callback();
			break;
		case  BulletType.Bomb:
			// The image turns fully transparent and the Explode child is shown for the two seconds
			// before destruction.
			_arrowImage.color = new Color(0,0,0,0);
			transform.FindChild("Explode").gameObject.SetActive(true);
			FightUnitLogic.BombTarget(_attacker);
			DestroyObject(gameObject,2f);
			break;
		}
	}
}
