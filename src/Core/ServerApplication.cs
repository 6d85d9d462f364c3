namespace Welririx.Core
{
    /// <summary>The user on whose behalf an event handler runs.</summary>
    public class UserInfo
    {
    }

    /// <summary>A configured event handler, such as a merchant account's payment formula.</summary>
    public interface IEventHandler
    {
        Result Invoke(UserInfo userInfo, object[] arguments, out object returnValue);
    }

    /// <summary>Runs configured event handlers.</summary>
    public static class ServerApplication
    {
        public static Result InvokeSpecificEvent(IEventHandler handler, UserInfo userInfo, out object returnValue, object[] arguments)
        {
            return handler.Invoke(userInfo, arguments, out returnValue);
        }
    }
}
