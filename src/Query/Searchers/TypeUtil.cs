/*
 * Unwraps Nullable<T> to its T, so int? becomes int, while non-nullable types such as int or
 * string are returned unchanged.
 */
using System.ComponentModel;

namespace FrameSDK.Query.Searchers;

public class TypeUtil
{
    public static Type GetUnNullableType(Type conversionType)
    {
        //判断type类型是否为Nullable泛型类型的，如int?
        if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
        {
            //Nullable泛型类型的Converter为该泛型类型的参数类型相应的Converter
            var nullableConverter = new NullableConverter(conversionType);
            conversionType = nullableConverter.UnderlyingType;
        }

        return conversionType;
    }
}
