/*
 * Builds a JSON object text one property at a time, or wraps ready-made JSON text, and hands the
 * result on as a FrameJsonResult. Properties are appended to a shared StringBuilder with a comma
 * before each one except the first, which isFirst tracks. The outer braces are added only when
 * ToJsonString runs. An instance built from a finished string is locked: later additions are
 * ignored and that string is returned unchanged. A static helper loads system numbers and names,
 * ordered by sort, and passes them to the service under the key systemInfo.
 */
using FrameSDK.Results;
using System.Data.Common;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace FrameSDK.Services
{
    public class CustomData
    {
        /// <summary>
        /// Holds the comma-separated properties without braces; it stays null for a locked
        /// instance, which never reads it.
        /// </summary>
        StringBuilder sb;
        string cdata;
        /// <summary>
        /// Set only by the single-string constructor; when true, both Add methods do nothing and
        /// ToJsonString returns cdata.
        /// </summary>
        bool isLock;
        bool isFirst = true;

        public CustomData()
        {
            sb = new StringBuilder();
            isFirst = true;
        }
        public CustomData(string data)
        {
            cdata = data;
            isLock = true;
        }

        public CustomData(string key, object value)
        {
            sb = new StringBuilder();
            isFirst = true;
            AddCustomData(key, value);
        }

        public CustomData(string key, string value)
        {
            sb = new StringBuilder();
            isFirst = true;
            AddCustomJson(key, value);
        }

        /// <summary>
        /// Serializes value with its runtime type, so a derived object keeps its own properties. A
        /// null value adds nothing and leaves isFirst unchanged. For key a and value 3 on an empty
        /// builder, sb becomes "a":3.
        /// </summary>
        public void AddCustomData(string key, object value)
        {
            if (value != null)
            {
                if (!isLock)
                {
                    if (!isFirst)
                    {
                        sb.Append(",");
                    }
                    sb.Append("\"").Append(key).Append("\":").Append(JsonSerializer.Serialize(value, value.GetType()));
                    isFirst = false;
                }
            }
        }

        /// <summary>
        /// Unlike AddCustomData, the json text is appended without serializing, so it must already
        /// be valid JSON.
        /// </summary>
        public void AddCustomJson(string key, string json)
        {
            if (json != null)
            {
                if (!isLock)
                {
                    if (!isFirst)
                    {
                        sb.Append(",");
                    }
                    sb.Append("\"").Append(key).Append("\":").Append(json);
                    isFirst = false;
                }
            }
        }

        /// <summary>
        /// An unlocked instance with nothing added yields {}.
        /// </summary>
        public string ToJsonString()
        {
            if (!isLock)
            {
                return "{" + sb.ToString() + "}";
            }
            else
                return cdata;
        }

        public FrameJsonResult ToJsonResult()
        {
            return new FrameJsonResult(ToJsonString());
        }
    }
}

namespace FrameSDK.Services
{
    public static class CustomDataExtensions
    {
        /// <summary>
        /// Adds "systemInfo" as the log services do: systemNo and systemName of every system,
        /// untracked and ordered by sort. The service's context must be the FrameApi
        /// UserInfoContext.
        /// </summary>
        public static async Task AddSystemInfo<TModel>(BaseService<TModel> service) where TModel : class
        {
            var systemInfo = await service.DB.Set<FrameSDK.FrameApi.Models.SystemInfoModel>().AsNoTracking().OrderBy(s => s.sort)
                .Select(s => new { s.systemNo, s.systemName }).ToListAsync();
            service.AddInitData("systemInfo", systemInfo);
        }
    }
}
