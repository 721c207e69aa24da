using UnityEngine;

namespace AT
{
    /// <summary>
    /// Цвет маркера можно изменить в этом классе, по умолчанию - оранжевый
    /// </summary>
    public static class ATEdittorDefault
    {
        /// <summary>
        /// Static and writable, so one assignment changes the colour for every reader.
        /// </summary>
        public static Color color = new Color(1f, 0.75f, 0f, 1f);
    }
}
