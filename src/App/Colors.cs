/*
 * Holds a shared grey color that tints the text of disabled buttons.
 */
using UnityEngine;

namespace App
{
    public struct Colors
    {
        public static Color Disable = new Color(0.25882354021072388f, 0.25882354021072388f, 0.25882354021072388f, 1.0f);
    }
}
