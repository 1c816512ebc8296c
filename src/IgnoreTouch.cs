/*
 * A Button that ignores every raycast, so pointer events pass through it.
 */
using UnityEngine;
using UnityEngine.UI;

public class IgnoreTouch : Button , ICanvasRaycastFilter {

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
	{
		return false;
	}
}
