/*
 * Data service for UserInfoModel rows over UserInfoContext, with its behavior from BaseService.
 * The constructor only sets _serviceName to "UserInfo".
 */
using FrameSDK.Extensions;
using FrameSDK.Models;
using FrameSDK.Services;
using FrameSDK.UserInfo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Runtime.CompilerServices;

namespace FrameSDK.UserInfo.Services
{
    public class UserInfoService : BaseService<UserInfoModel>
    {
        public UserInfoService(IServiceProvider provider, UserInfoContext context) : base(provider, context) { _serviceName= "UserInfo"; }
    }
}
