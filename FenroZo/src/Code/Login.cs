using FenroZo.Code.DataTypes.Api;

namespace FenroZo.Code
{
    /// <summary>
    /// The signed-in user. Token is set only once the challenge login has been verified.
    /// </summary>
    public static class Login
    {
        public static string UserName;
        public static string Password;
        public static string Token;
        public static UserData UserData;
        public static bool Remember;
    }
}
