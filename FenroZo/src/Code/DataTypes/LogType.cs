namespace FenroZo.Code.DataTypes
{
    /// <summary>
    /// Kind of a log entry; it is written in front of the entry's text.
    /// </summary>
    public enum LogType
    {
        Null,
        Trace,
        Debug,
        DEBUG,
        Info,
        INFO,
        Trivial,
        Event,
        EventFyi,
        EventCall2,
        FunctionCall,
        Openvpn,
        Error
    }
}
