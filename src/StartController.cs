using UnityEngine;

/// <summary>
/// スタート・トンネルの高さ
/// </summary>
public class StartController : MonoBehaviour
{
    public int Height;
}
