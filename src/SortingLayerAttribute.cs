/*
 * Marks a field with a Unity PropertyAttribute that carries no data.
 */
using UnityEngine;

internal class SortingLayerAttribute : PropertyAttribute
{
}
