/// <summary>
/// Pairs an application name with its number.
/// </summary>
public struct AvaApInfo
{
    public AvaApInfo(string ap_name, int ap_num)
    {
        Name = ap_name;
        Num = ap_num;
    }

    public string Name;
    public int Num;
}
