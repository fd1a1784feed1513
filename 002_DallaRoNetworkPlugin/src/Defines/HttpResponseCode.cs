/*
 * Integer result codes for HTTP replies: failure, success, room already exists, room not found.
 */
namespace DallaRo.Network.Plugin.Defines
{
    public static class HttpResponseCode
    {
        public const int FAILED = 0;
        public const int SUCCEED = 1;
        public const int ROOM_ALREADY_EXIST = 2;
        public const int ROOM_NOT_FOUND = 3;
    }
}
