/*
 * Detects mouse or touch swipes over part of the screen and calls methods by name for matching
 * directions. Down records where and when a press starts. Up measures distance, duration and
 * angle, then sends CallbackName through SendMessage for the first rule in rules whose angle
 * window holds the swipe.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Flick : MonoBehaviour
{
    [System.Serializable]
    public class FlickCallBackRule
    {
        public int Deg;
        public int DegRange;
        public string CallbackName;
    }

    public float TouchTime = 0.5f;
    public float TouchDistance = 20;

    public float FlickTime = 0.5f;
    public float FlickMinDistance = 30;

    public FlickCallBackRule[] rules;

    bool _IsTouch = false;
    Vector3 _Pos;
    float _Time;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Down();
        }

        if (Input.GetMouseButtonUp(0))
        {
            Up();
        }
    }

    public void Down()
    {
        if (!IsTouchRange())
        {
            return;
        }

        _Pos = Input.mousePosition;
        _Time = Time.time;
        _IsTouch = true;
    }

    public void Up()
    {
        if (!IsTouchRange())
        {
            return;
        }

        if (_IsTouch == false)
        {
            return;
        }

        Vector3 endPos = Input.mousePosition;

        float dis = Vector3.Distance(_Pos, endPos);
        int deg = getDeg(_Pos, endPos);

        // How long the touch lasted, from Down to now, limits this as well as swipe distance.
        if (IsFlick(Time.time - _Time, dis))
        {
            foreach (var rule in rules)
            {
                if (CheckFlickDeg(rule.Deg, rule.DegRange, deg))
                {
                    SendMessage(rule.CallbackName);
                    break;
                }
            }
        }

        _IsTouch = false;
    }

    bool IsFlick(float duration, float distance)
    {
        if (FlickTime < duration)
        {
            return false;
        }

        return FlickMinDistance < distance;
    }

    bool CheckFlickDeg(int ruleDeg, int degRange, int deg)
    {

        var min = ruleDeg - degRange;
        var max = ruleDeg + degRange;
        // Bounds are exclusive. The second check shifts the window by 360, so Deg 0 with range 45
        // matches 316 to 360 as well as 0 to 44.
        if (min < deg && deg < max)
        {
            return true;
        }

        min += 360;
        max += 360;
        if (min < deg && deg < max)
        {
            return true;
        }

        return false;
    }

    int getDeg(Vector3 a, Vector3 b)
    {
        // Angles run clockwise from straight up: up is 0 or 360, right 90, down 180 and left 270.
        return Mathf.RoundToInt(180 + Mathf.Atan2(a.x - b.x, a.y - b.y) * Mathf.Rad2Deg);
    }

    bool IsTouchRange()
    {
        var rect = GetComponent<RectTransform>();

        var minY = rect.offsetMin.y;
        var height = rect.rect.height;

        var touchY = Input.mousePosition.y;
        // Scales y to the 1920-unit reference height. Only an upper bound is tested, so x does not
        // matter.
        touchY *= Define.BASE_SCREEN_HEIGHT / Screen.height;

        return touchY < (minY + height);
    }
}
