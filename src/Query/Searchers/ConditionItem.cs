/*
 * Holds one filter condition: a field, a QueryMethod and a value, plus a Key used as the SQL
 * parameter name, a Prefix and an OrGroup string. Transform providers build new items from an
 * existing one. GetParameter turns an item into an Npgsql parameter, adding % wildcards for
 * pattern methods and sending DBNull for blank values.
 */
using System.Data;
using System.Reflection;

using Npgsql;

namespace FrameSDK.Query.Searchers;

public class ConditionItem
{
    private string m_Field;
    private QueryMethod m_Method;
    private string m_smethod;
    private object? m_Value;
    private string m_Prefix;
    private string? m_OrGroup;

    public ConditionItem()
    {
    }

    public ConditionItem(string field, QueryMethod method, object val)
    {
        Field = field;
        Method = method;
        Value = val;
    }
    public ConditionItem(string key, string field, QueryMethod method, object val, string group)
    {
        Key = key;
        Field = field;
        Method = method;
        Value = val;
        OrGroup = group;
    }

    public PropertyInfo property { get; set; }
    public string? Key { get; set; }

    public string Field
    {
        get => m_Field;
        set => m_Field = value;
    }

    public QueryMethod Method
    {
        get => m_Method;
        set => m_Method = value;
    }

    /// <summary>
    /// Setting the method by name also sets Method through Enum.Parse, which is case-sensitive and
    /// throws on a name that is not a QueryMethod member.
    /// </summary>
    public string Smethod
    {
        get => m_smethod;
        set
        {
            m_smethod = value;
            Method = (QueryMethod)Enum.Parse(typeof(QueryMethod), value);
        }
    }

    public object Value
    {
        get => m_Value;
        set => m_Value = value;
    }

    public string Prefix
    {
        get => m_Prefix;
        set => m_Prefix = value;
    }

    public string OrGroup
    {
        get => m_OrGroup;
        set => m_OrGroup = value;
    }

    public NpgsqlParameter GetParameter()
    {
        var result = new NpgsqlParameter();
        result.ParameterName = Key;
        // Because of the cast, the value must be a string or null here. Null, empty or whitespace
        // values become DBNull.Value.
        if (!string.IsNullOrWhiteSpace((string)m_Value))
        {
            // In this overload only Contains is wrapped, so ab becomes %ab%. StartsWith and
            // EndsWith values pass through as given.
            if (Method == QueryMethod.Contains)
            {
                result.Value = $"%{m_Value}%";
            }
            else
            {
                result.Value = m_Value;
            }
        }
        else
        {
            result.Value = DBNull.Value;
        }
        return result;
    }

    public NpgsqlParameter GetParameter(SqlDbType dbtype)
    {
        // Typed overload that also adds the % wildcard for StartsWith (ab becomes ab%) and
        // EndsWith (ab becomes %ab).
        var result = new NpgsqlParameter(Key, dbtype);
        if (!string.IsNullOrWhiteSpace((string)m_Value))
        {
            if (Method == QueryMethod.Contains)
            {
                result.Value = $"%{m_Value}%";
            }
            else if (Method == QueryMethod.StartsWith)
            {
                result.Value = $"{m_Value}%";
            }
            else if (Method == QueryMethod.EndsWith)
            {
                result.Value = $"%{m_Value}";
            }
            else
            {
                result.Value = m_Value;
            }

        }
        else
        {
            result.Value = DBNull.Value;
        }
        return result;
    }
}
