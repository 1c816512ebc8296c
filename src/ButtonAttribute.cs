/*
 * Property attribute that only stores a method name and a button label, both set by its
 * constructor.
 */
using UnityEngine;

/// <summary>
/// インスペクタにボタンを出し、押されたら指定メソッドを呼ぶ
/// </summary>
public class ButtonAttribute : PropertyAttribute
{
    public string Method;
    public string Label;

    public ButtonAttribute(string method, string label)
    {
        Method = method;
        Label = label;
    }
}
