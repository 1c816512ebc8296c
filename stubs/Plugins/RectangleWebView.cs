// Stand-in for the ad web view component of the rectangle ad: it has no members.
using UnityEngine;

public class RectangleWebView : MonoBehaviour
{
}
