using System.IO;
using System.Reflection;

/// <summary>
/// Resources embedded in this build, looked up by their logical name.
/// </summary>
public static class Content
{
    /// <summary>
    /// T is byte[], System.Drawing.Icon or System.Drawing.Image; an unknown name gives null.
    /// </summary>
    public static T Get<T>(string Name) where T : class
    {
        using (Stream Stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Name))
        {
            if (Stream == null)
            {
                return null;
            }

            if (typeof(T) == typeof(System.Drawing.Icon))
            {
                return new System.Drawing.Icon(Stream) as T;
            }
            if (typeof(T) == typeof(System.Drawing.Image))
            {
                return System.Drawing.Image.FromStream(new MemoryStream(ReadAll(Stream))) as T;
            }
            return ReadAll(Stream) as T;
        }
    }

    private static byte[] ReadAll(Stream Stream)
    {
        using (MemoryStream Memory = new MemoryStream())
        {
            Stream.CopyTo(Memory);
            return Memory.ToArray();
        }
    }
}
