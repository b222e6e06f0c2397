/*
 * Carries every failure the client and its transport report, optionally wrapping the underlying
 * cause.
 */
using System;

namespace CalleNo.Exceptions
{
    /// <summary>
    /// 参数无效、服务返回错误或请求失败时抛出。
    /// </summary>
    public class VelvatroApiException : Exception
    {
        public VelvatroApiException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The transport passes the HttpRequestException, timeout exception or JsonException behind
        /// the failure here. It passes null when the failure is only a status code.
        /// </summary>
        public VelvatroApiException(string message, Exception? inner)
            : base(message, inner)
        {
        }
    }
}
