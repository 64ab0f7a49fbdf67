/*
 * Makes a partial update of one user's display preferences. UpdateThemes finds the userInfo row by
 * userNo through the DB context from BaseService, copies each non-null Themes member onto the
 * tracked entity, and saves. It returns false, and writes nothing, when userNo is null or no row
 * matches.
 */
using FrameSDK.Extensions;
using FrameSDK.Models;
using FrameSDK.Services;
using FrameSDK.UserInfo.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace FrameSDK.UserInfo.Services
{
    public class LoginService : BaseService<UserInfoModel>
    {
        public LoginService(IServiceProvider provider, UserInfoContext ctx) : base(provider, ctx) { }
        public async Task<bool> UpdateThemes(Themes t){
            if (t.userNo == null){
                return false;
            }
            // If several rows share the userNo, only the first one returned is changed.
            UserInfoModel d = await DB.Set<UserInfoModel>().Where(s => s.userNo == t.userNo).FirstOrDefaultAsync();
            if (d == null){
                return false;
            }
            if (t.themes !=null){
                d.themes = t.themes;
            }
            if (t.bgStyle != null){
                // The cast is safe because the null check above guarantees a value.
                d.bgStyle = (short)t.bgStyle;
            }
            if (t.bgImg != null){
                d.bgImg = (short)t.bgImg;
            }
            if (t.skin != null){
                d.skin = (short)t.skin;
            }
            if (t.fontSize !=null){
                d.fontSize = t.fontSize;
            }
            if (t.language!=null){
                d.language = t.language;
            }
            if (t.menuStyle != null){
                d.menuStyle = t.menuStyle;
            }
            // Only changed columns are saved. A Themes object with every member null still returns
            // true.
            await DB.SaveChangesAsync();
            return true;
        }
    }
}
