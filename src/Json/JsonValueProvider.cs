using FrameSDK.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;

using System;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace FrameSDK.Json
{
    /// <summary>
    /// 需要注册到 mvc 请求的 ValueProviders 列表最前面，由 IValueProvider = JsonValueProviderFactory 创建
    /// </summary>
    public class JsonValueProvider : IValueProvider
    {
        private readonly JsonDocument _document;
        private readonly JsonElement _root;

        public JsonValueProvider(string json)
        {
            // Throws JsonException on invalid JSON. The root is cloned, so the document's pooled
            // buffers go back at once.
            _document = JsonDocument.Parse(json);
            _root = _document.RootElement.Clone();
            _document.Dispose();
        }

        public bool ContainsPrefix(string prefix)
        {
            return _root.ValueKind == JsonValueKind.Object && _root.TryGetProperty(prefix, out _);
        }

        public ValueProviderResult GetValue(string key)
        {
            // A root that is no object, objects and null yield no value; arrays and numbers are
            // passed as raw JSON text.
            if (_root.ValueKind != JsonValueKind.Object || !_root.TryGetProperty(key, out var element) || (element.ValueKind == JsonValueKind.Object) || (element.ValueKind == JsonValueKind.Null))
            {
                return ValueProviderResult.None;
            }

            string outv = element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
            // JSON numbers are written without regard to culture, so values are parsed with the
            // invariant culture.
            return new ValueProviderResult(new StringValues(outv), CultureInfo.InvariantCulture);
        }
    }

    public class JsonValueProviderFactory
    {
        public static async Task<IValueProvider> GetValueProvider(ControllerBase controller)
        {
            string json = await controller.GetJsonDataAsync();
            return new JsonValueProvider(json);
        }

        public static IValueProvider GetValueProvider(string json)
        {
            return new JsonValueProvider(json);
        }
    }
}
