namespace WeldeTec
{
    /// <summary>
    /// Code names of the calling programs, as Wolverine.cs uses them. They are the CallingProgram
    /// values under other names, so both compare equal to ZH.callingProgram.
    /// </summary>
    internal static class ZHPrograms
    {
        public const int Shellac = CallingProgram.PRIBELIO;
        public const int Wind = CallingProgram.PRODTEST;
        public const int Styx = CallingProgram.ENGG;
        public const int Renledex = CallingProgram.RENLEDEX;
    }
}
