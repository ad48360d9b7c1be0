/*
 * Fixed integer codes 0 to 3, one per calling program.
 */
namespace WeldeTec
{
    public static class CallingProgram
    {
        public const int PRIBELIO = 0;
        public const int PRODTEST = 1;
        public const int ENGG = 2;
        public const int RENLEDEX = 3;
    }
}
