/*
 * Integer codes for programmer type, link type and tip type. Each class uses -1 for NONE, below
 * all of its other codes.
 */
namespace WeldeTec
{
    public static class ProgType
    {
        public const int NONE = -1;
        /// <summary>
        /// Values 0 and 2 are not assigned.
        /// </summary>
        public const int HiPro = 1;
        public const int ValtarenDSP = 3;
        public const int NoahLink = 4;
    }

    public static class HALink
    {
        public const int NONE = -1;
        public const int STD = 0;
        public const int PWR = 1;
    }

    public static class HATip
    {
        public const int NONE = -1;
        public const int OPEN = 0;
        public const int FOAM = 1;
        public const int CLOSED = 2;
        public const int OPEN_BUGFIX = 3;
    }
}
