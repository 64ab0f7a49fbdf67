/*
 * Declares the data calls that one application's user features go through: login, permission and
 * page-right checks, saved page settings, themes, and lists of systems, companies and role menus.
 * Only the contract is here, and each call's work is done by whatever class implements it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FrameSDK.Services
{
    /// <summary>
    /// User data access of one application: login, page rights, permissions, page settings and
    /// themes.
    /// </summary>
    public interface IUserDBService
    {
        string DBType { get; }
        string ConnectionString { get; }

        Task<string> GetPageInitAsync(string UserNo, string ServiceName);
        Task<int> SavePageSettingAsync(string UserNo, string ServiceName, string setting);
        int CheckPermission(string userNo, string controllerName, string actionName);
        Task<HashSet<string>> GetPageRightsAsync(string roleName, string pageName);
        void InitPermissActions();
        /// <summary>
        /// Login answers with an int and passes the user's number, name, language, role and extra
        /// data back through out parameters.
        /// </summary>
        int Login(string json, string ip, string proxy, out string userNo, out string userName, out string language, out string role, out string data);
        Task<string> GetUserLoginInfoAsync(string uno);
        Task<int> UpdateThemesAsync(string themes, string userNo);
        Task<string> GetAllSystem();
        Task<string> GetAllCompany();
        Task<string> GetMenusForRoles(string systemNo);
    }
}
