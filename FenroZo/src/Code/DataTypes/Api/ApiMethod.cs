namespace FenroZo.Code.DataTypes.Api
{
    /// <summary>
    /// HTTP method of an Api request.
    /// </summary>
    public enum ApiMethod
    {
        Get,
        Post
    }
}
