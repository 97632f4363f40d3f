/*
 * Unity component holding the label, button and console entry for one displayed row.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConsoleItemView : MonoBehaviour
{
    public Text label;
    public Button button;

    public ConsoleItem item;
}
