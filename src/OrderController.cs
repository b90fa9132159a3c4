/*
 * Shows order buttons for a city as a menu tree: clicking an order that has sub-orders for that
 * city replaces the buttons with them, and an order without any is handed to the parent
 * DominationController. Each level shown is pushed on a stack so BackOrder can return to the level
 * above.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Game;
using Game.Logic;

public class OrderController : MonoBehaviour
{
	public Vector2 ShowPosition = new Vector2(0, -142);

	private City _city;
	private Stack _orderStack;
	private const string ORDER_PREFIX = "order";
	private GameObject[] _orderButtons;

	private void Awake()
	{
		_orderStack = new Stack();
	}

	private void Update()
	{
	}

	public void EnterOrder()
	{
		var currentObj = EventSystem.current.currentSelectedGameObject;
		// The order id is recovered from the clicked button's name, which relies on _updateButtons
		// naming each button ORDER_PREFIX plus the id.
		short id = short.Parse(currentObj.name.Substring(ORDER_PREFIX.Length));

		var order = GameData.GetOrderById(id);

		var subOrders = order.GetSubOrdersByCity(_city);
		if (subOrders.Length > 0)
		{
			_updateButtons(subOrders);

		}
		else
		{
			GetComponentInParent<DominationController>().StartOrder(order);
		}
	}
	public  bool BackOrder()
	{
		if (!gameObject.activeSelf)
			return true;

		//pop current
		if(_orderStack.Count > 0)
			_orderStack.Pop();

		// The current level was dropped above; the parent is popped and redisplayed, which pushes
		// it again. From top then sub, Back leaves only top and returns false, and a second Back
		// empties the stack and returns true so the caller can close the menu.
		if (_orderStack.Count > 0)
		{
			_updateButtons((GameOrder[])_orderStack.Pop());
			return false;
		}

		return true;
	}

	private void _updateButtons(GameOrder[] orders)
	{
		for (int i = 0; _orderButtons != null && i < _orderButtons.Length; i++)
		{
			DestroyObject(_orderButtons[i]);
		}
		_orderButtons = new GameObject[orders.Length];
		for (int i = 0; i < orders.Length; i++)
		{
			// Buttons sit 103 units apart starting at x = -208, so the fifth is at 204.
			var btnOrder = AlleriaUnity.Instantiate<GameObject>("Main/btnOrder", transform, new Vector2(-208 + 103 * i, 0), true);
			btnOrder.GetComponent<Image>().sprite = AlleriaUnity.Load<Sprite>("Main/Order/order" + orders[i].Id);
			btnOrder.name = ORDER_PREFIX + orders[i].Id;
			btnOrder.GetComponent<Button>().onClick.AddListener(EnterOrder);

			_orderButtons[i] = btnOrder;
		}

		//show panel
		if (!gameObject.activeSelf)
		{
			GameUI.MoveIn(gameObject, ShowPosition, Vector2.up);
		}
		_orderStack.Push(orders);
	}
	public void Show(City city)
	{
		_city = city;

		DisableButtons(true);
		_orderStack.Clear();
		_updateButtons(GameData.GetTopOrders());
	}
	
	public void Hide()
	{
		GameUI.MoveOut(gameObject, Vector2.down, true);
	}

	public void DisableButtons(bool enable = false)
	{
		for (int i = 0; _orderButtons != null && i < _orderButtons.Length; i++)
		{
			_orderButtons[i].GetComponent<Button>().interactable = enable;
		}
	}
}
