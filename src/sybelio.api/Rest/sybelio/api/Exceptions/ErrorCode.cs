/*
 * Codes 401 and 500 match HTTP status numbers; the rest are negative.
 */
namespace sybelio.api.Exceptions
{
    public enum ErrorCode
    {
        UNAUTHORIZED = 401,
        INVALID_SIGNATURE = 500,

        INVALID_RESPONSE_TEXT = -2,
        INVALID_FORMAT = -3,
        EMPTY_STRING = -4,
        SERVER_ERROR = -5
    }
}
