using UnityEngine;

/// <summary>
/// Handler of the menu's iOS orientation workaround; it has no behaviour of its own.
/// </summary>
public class Orient : MonoBehaviour
{
}
