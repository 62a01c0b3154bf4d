/*
 * Numeric Windows edition codes, with 32- and 64-bit pairs adjacent, which MainWindow.GetOsType
 * assigns.
 */
namespace RunUpd
{
    public enum OSTYPE
    {
        WIN2K = 1,
        WIN7 = 6,
        WIN7_64 = 7,
        WIN81 = 10,
        WIN81_64 = 11,
        WIN8 = 8,
        WIN8_64 = 9,
        UNKNOWN = 0,
        VISTA32 = 4,
        VISTA64 = 5,
        WINXP = 2,
        WINXP64 = 3
    }
}
