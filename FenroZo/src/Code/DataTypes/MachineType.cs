namespace FenroZo.Code.DataTypes
{
    /// <summary>
    /// Bitness of the operating system; picks the _32 or _64 build of a bundled driver or binary.
    /// </summary>
    public enum MachineType
    {
        x32,
        x64
    }
}
