using System;
using System.Windows;
using System.Windows.Forms;

namespace CalleVan
{
    /// <summary>
    /// Marked serializable, so its property values can be saved and restored with the object.
    /// </summary>
    [Serializable]
    public class KeyCode
    {
        public Byte Mode { get; set; }
        public String Name { get; set; }
        public int HidCode { get; set; }
        public float Delay { get { return _delay; } set { _delay = value; } }

        /// <summary>
        /// New instances get a delay of 0.1 until Delay is set.
        /// </summary>
        private float _delay = 0.1f;
    }
}
