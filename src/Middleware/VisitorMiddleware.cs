/*
 * Request middleware that copies the matched route's controller and action into the Visitor passed
 * to Invoke, whose user fields are filled through Init, for loggers such as FrameLogger to read.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using System;

namespace FrameSDK.Middleware
{
    /// <summary>
    /// 访问状态, Role格式为 @ + 部门, 系统管理员为 :, 匿名用户为: @
    /// 根目录类型 , 则为 @/ 
    /// </summary>
    public class Visitor
    {
        /// <summary>
        /// 用户号
        /// </summary>
        public string UserNo { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 控制器
        /// </summary>
        public string? Controller { get; set; }

        /// <summary>
        /// 行为
        /// </summary>
        public string? Action { get; set; }

        /// <summary>
        /// 角色
        /// </summary>
        public string? Role { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init(string userNo, string userName, string controller, string action, string role)
        {
            // Overwrites all five fields at once, including the Controller and Action that the
            // middleware may already have set.
            UserNo = userNo;
            UserName = userName;
            Controller = controller;
            Action = action;
            Role = role;
        }
    }

    public class VisitorMiddleware
    {
        private readonly RequestDelegate _next;

        public VisitorMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext httpContext, Visitor visitor)
        {
            // RouteValues are filled by endpoint routing, so this has to run after routing has
            // matched; an absent key gives null.
            visitor.Controller = httpContext.Request.RouteValues["controller"]?.ToString();
            visitor.Action = httpContext.Request.RouteValues["action"]?.ToString();
            // The values are set before the rest of the pipeline runs, so controllers see them.
            await _next(httpContext);
        }
    }
}
