using System.Drawing;

namespace CommonUI
{
    /// <summary>
    /// Ear colours: right ear red, left ear blue.
    /// </summary>
    public static class Colors
    {
        public static readonly Color ZRed = Color.FromArgb(204, 0, 0);
        public static readonly Color ZBlue = Color.FromArgb(0, 51, 204);
    }
}
