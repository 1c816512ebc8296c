/*
 * Relays the seven EventSystem pointer and drag callbacks to UnityEvents set in the inspector, so
 * listeners can be wired without code. Each handler drops the PointerEventData and invokes its
 * event with no arguments, so listeners cannot tell where the pointer was.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GUIEvent : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	public UnityEvent eventBeginDrag;
	public UnityEvent eventDrag;
	public UnityEvent eventEndDrag;
	public UnityEvent eventPointerEnter;
	public UnityEvent eventPointerExit;
	public UnityEvent eventPointerDown;
	public UnityEvent eventPointerUp;

	public void OnBeginDrag(PointerEventData ped)
	{
		eventBeginDrag.Invoke();
	}

	public void OnDrag(PointerEventData ped)
	{
		eventDrag.Invoke();
	}

	public void OnEndDrag(PointerEventData ped)
	{
		eventEndDrag.Invoke();
	}

	public void OnPointerEnter(PointerEventData ped)
	{
		eventPointerEnter.Invoke();
	}

	public void OnPointerExit(PointerEventData ped)
	{
		eventPointerExit.Invoke();
	}

	public void OnPointerDown(PointerEventData ped)
	{
		eventPointerDown.Invoke();
	}

	public void OnPointerUp(PointerEventData ped)
	{
		eventPointerUp.Invoke();
	}
}
