/*
 * Stores the current HTTP context in an AsyncLocal, so each asynchronous flow sees the value it or
 * its caller set.
 */
using System.Threading;
using Microsoft.AspNetCore.Http;

namespace FrameSDK.Contexts
{
    public class HttpContextAccessor : IHttpContextAccessor
    {
        #region Fields
        private AsyncLocal<HttpContext?> _httpContextCurrent = new();
        #endregion
        #region Props
        public HttpContext? HttpContext 
        { 
            get => _httpContextCurrent.Value; 
            set => _httpContextCurrent.Value = value; 
        }
        #endregion
    }
}
