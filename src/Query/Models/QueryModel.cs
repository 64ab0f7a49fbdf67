/*
 * Holds the paging, sorting and filter state of one list query and carries it to and from a
 * PostgreSQL procedure. A QueryModel is filled from a PagingParamModel, from its JSON, or through
 * Init<T>, which types each filter value by the matching property of T; Params then indexes the
 * filters by key. InitParamForProcedure adds each filter's parameter plus the paging values to a
 * command, and InitPagingFromCMD reads the paging values back after the call. ComputedPaging works
 * out the page and row range in code, and sortString builds a sort list from fields checked by
 * SortField.
 */
using FrameSDK.Query.Searchers;
using Npgsql;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Text.Json;

namespace FrameSDK.Query.Models
{
    public class QueryModel
    {
        public QueryModel() { }
        public QueryModel(PagingParamModel qm)
        {
            InitFromPaging(qm);
        }

        public QueryModel(string param)
        {
            // Property names must match the short names exactly, since the default serializer
            // options are case-sensitive; a JSON null gives null, and InitFromPaging then throws
            // NullReferenceException.
            PagingParamModel? query = System.Text.Json.JsonSerializer.Deserialize<PagingParamModel>(param);
            InitFromPaging(query);
        }

        private void InitFromPaging(PagingParamModel qm)
        {
            // Sorts shares qm.ss rather than copying it, while Items is a new list; pn and ps
            // widen from int to long.
            Items = qm.GetConditionItems();
            PageNo = qm.pn;
            PageSize = qm.ps;
            SortName = qm.sn;
            SortOrder = qm.so;
            Sorts = qm.ss;
        }
        public List<ConditionItem> Items { get; set; }

        Dictionary<string, ConditionItem> mparams;
        /// <summary>
        /// Built from Items on first read and cached: later changes to Items are not seen, a null
        /// Items throws, and two items with the same Key throw ArgumentException.
        /// </summary>
        public Dictionary<string, ConditionItem> Params
        {
            get
            {
                if (mparams == null)
                {
                    mparams = new Dictionary<string, ConditionItem>();
                    foreach (ConditionItem p in Items)
                    {
                        mparams.Add(p.Key, p);
                    }
                }
                return mparams;
            }
        }

        public long? PageNo { get; set; }

        public long? PageSize { get; set; }

        public string? SortName { get; set; }

        public OrderType? SortOrder { get; set; }

        public List<OrdersModel> Sorts { get; set; }

        public long RowCount { get; set; }

        /// <summary>
        /// With no Sorts, uses SortName and SortOrder, and a null SortOrder adds nothing after the
        /// space. Otherwise SortName is ignored and every Sorts entry is joined in order: entries
        /// name and id give "name X, id Y", X and Y being the OrderType names.
        /// </summary>
        public string sortString
        {
            get
            {
                if (Sorts == null || Sorts.Count <= 0)
                {
                    return SortField(SortName) + " " + SortOrder;
                }
                else
                {
                    OrdersModel sr = Sorts[0];
                    string s = SortField(sr.k) + " " + sr.v;
                    for (int i = 1; i <= Sorts.Count - 1; i += 1)
                    {
                        s = s + ", " + SortField(Sorts[i].k) + " " + Sorts[i].v;
                    }
                    return s;
                }
            }
        }

        /// <summary>
        /// Allows only letters, digits, '_', '.' and '$', since sortString joins the name into its
        /// text as is; null and empty pass through. char.IsLetterOrDigit accepts any Unicode
        /// letter, not just ASCII.
        /// </summary>
        private static string? SortField(string? name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                foreach (char ch in name)
                {
                    if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '.' && ch != '$')
                    {
                        throw new ArgumentException(name + " 不是有效的排序字段");
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Adds parameters in a fixed order: every filter item, then PageNo, PageSize, RowCount,
        /// SortName and SortOrder. Null paging and sort values go as DBNull, and RowCount goes as
        /// its current value, which is 0 on a new model.
        /// </summary>
        public void InitParamForProcedure(NpgsqlCommand cmd)
        {
            foreach (ConditionItem item in Items)
            {
                cmd.Parameters.Add(item.GetParameter());
            }
            ParameterDirection output = ParameterDirection.InputOutput;
            // PageNo and PageSize are InputOutput too: InitPagingFromCMD reads back the page that
            // the procedure settled on.
            NpgsqlParameter param = new NpgsqlParameter("PageNo", NpgsqlTypes.NpgsqlDbType.Integer) { Direction = output };
            if (PageNo == null)
                param.Value = DBNull.Value;
            else
                param.Value = PageNo;
            cmd.Parameters.Add(param);

            param = new NpgsqlParameter("PageSize", NpgsqlTypes.NpgsqlDbType.Integer) { Direction = output };
            if (PageSize == null)
                param.Value = DBNull.Value;
            else
                param.Value = PageSize;
            cmd.Parameters.Add(param);

            param = new NpgsqlParameter("RowCount", NpgsqlTypes.NpgsqlDbType.Integer)
            {
                Value = RowCount,
                Direction = output
            };
            cmd.Parameters.Add(param);

            param = new NpgsqlParameter("SortName", NpgsqlTypes.NpgsqlDbType.Varchar);
            if (SortName == null)
                param.Value = DBNull.Value;
            else
                param.Value = SortName;
            cmd.Parameters.Add(param);

            // Sent as the enum's name, "asc" or "desc": Npgsql writes no enum to a Varchar.
            param = new NpgsqlParameter("SortOrder", NpgsqlTypes.NpgsqlDbType.Varchar);
            if (SortOrder == null)
                param.Value = DBNull.Value;
            else
                param.Value = SortOrder.ToString();
            cmd.Parameters.Add(param);

        }
        /// <summary>
        /// Reads back values the procedure set, or those InitParamForProcedure put there; a DBNull
        /// here makes the conversion throw.
        /// </summary>
        public void InitPagingFromCMD(DbCommand cmd)
        {
            // Needs parameters named PageNo, PageSize and RowCount, as InitParamForProcedure adds
            // them.
            PageNo = Convert.ToInt64(cmd.Parameters["PageNo"].Value);
            PageSize = Convert.ToInt64(cmd.Parameters["PageSize"].Value);
            RowCount = Convert.ToInt64(cmd.Parameters["RowCount"].Value);
        }

        /// <summary>
        /// 计算相关数据MaxRecord，并返回 pagesize
        /// </summary>
        public long ComputedPaging(long count, ref long startRowNo, ref long endRowNo)
        {
            // Both must be set: .Value on a null throws InvalidOperationException, and a PageSize
            // of 0 makes the division below throw DivideByZeroException.
            long ps = PageSize.Value;
            long pn = PageNo.Value;

            // Number of pages, rounded up: count 25 and ps 10 give 2, then 3.
            long MaxRecord = count / ps;
            if (count % ps > 0)
            {
                MaxRecord += 1;
            }

            // pn -1 asks for the last page, 0 or below becomes 1, and a page past the end becomes
            // the last; count 25, ps 10 and pn 7 give 3. When all rows fit on one page, count 0
            // included, pn is 1.
            if (count > ps)
            {
                if (pn == -1)
                {
                    pn = MaxRecord;
                }
                else if (pn <= 0)
                {
                    pn = 1;
                }
                else if (pn > MaxRecord)
                {
                    pn = MaxRecord;
                }
            }
            else
            {
                pn = 1;
            }
            PageNo = pn;
            RowCount = count;
            // Zero-based, inclusive row bounds of the chosen page: pn 3 and ps 10 give 20 to 29,
            // even when only 25 rows exist.
            startRowNo = (pn - 1) * ps;
            endRowNo = startRowNo + ps - 1;
            return ps;
        }

        //  索引组共用一个条件
        // column(prifix)[method] :or:      to search
        //  |
        // prifix  begin with  ', ('  or ','
        // column  ->  [A-Za-z0-9.] 
        // method -> 
        //       isValue [eq,le,lt,ne,ge,gt,ls] 
        //              isString -> like -> % _ ? * + = [ ]
        // 
        // for example :    name{and}[ls]=qq%,id{}[ne]=5, date(Begin)[ge]=time1 and date(End)[lt]=time2
        // 
        // only one parameter groups,the extended parameter description definitely only useful for 
        // comparison parameters.
        private void AddSearchItem(string key, string val)
        {
            string field = "";
            string prix = "";
            string orGroup = "";
            string method = "";

            foreach (string item in key.Split(']', ')', '}'))
            {
                if (char.IsLetterOrDigit(item[0]))
                {
                    field = item;
                }
                string txt = item.Substring(1);
                if (item[0] == '(')
                {
                    prix = txt;
                }
                if (item[0] == '{')
                {
                    orGroup = txt;
                }
                if (item[0] == '[')
                {
                    method = txt;
                }
            }
            if (string.IsNullOrEmpty(method))
            {
                return;
            }
            if (!string.IsNullOrEmpty(field))
            {
                ConditionItem si = new ConditionItem
                {
                    Field = field,
                    Value = val.Trim(),
                    Prefix = prix,
                    OrGroup = orGroup,
                    Method = (QueryMethod)Enum.Parse(typeof(QueryMethod), method)
                };
                Items.Add(si);
            }
        }

        public bool Has(string key)
        {
            // Looks up by ConditionItem.Key through Params, which builds the cache if needed.
            return Params.ContainsKey(key);
        }

        public object GetValue(string key)
        {
            // A key not in Params throws KeyNotFoundException.
            ConditionItem cond = Params[key];
            return cond.Value;
        }

        DbParameter[] readyParams;
        public DbParameter[] ReadyParams
        {
            get { return readyParams; }
            set { readyParams = value; }
        }

        DbParameter[] paramList;
        public DbParameter[] paramsList
        {
            get { return paramList; }
            set { paramList = value; }
        }
    }

    public static class QueryModelExtension
    {
        /// <summary>
        /// Sets only the members whose short names occur in the JSON and leaves the others
        /// unchanged; a present "i" replaces Items, but a Params cache built earlier keeps the old
        /// filters. Numbers are read with GetInt32, which throws for a non-integer or for a value
        /// outside Int32 range.
        /// </summary>
        public static void Init<T>(this QueryModel model, String jsonParams)
        {
            using var doc = System.Text.Json.JsonDocument.Parse(jsonParams);
            var root = doc.RootElement;
            if (root.TryGetProperty("pn", out JsonElement el))
            {
                model.PageNo = el.GetInt32();
            }
            if (root.TryGetProperty("ps", out el))
            {
                model.PageSize = el.GetInt32();
            }
            if (root.TryGetProperty("sn", out el))
            {
                model.SortName = el.GetString();
            }
            if (root.TryGetProperty("so", out el))
            {
                // so, and each v under ss, are OrderType numbers, cast as they are.
                model.SortOrder = (OrderType)el.GetInt32();
            }
            if (root.TryGetProperty("ss", out el))
            {
                model.Sorts = new List<OrdersModel>();
                foreach (var item in el.EnumerateArray())
                {
                    OrdersModel order = new OrdersModel();
                    if (item.TryGetProperty("k", out JsonElement el2))
                        order.k = el2.GetString();
                    if (item.TryGetProperty("v", out el2))
                        order.v = (OrderType)el2.GetInt32();
                    model.Sorts.Add(order);
                }
            }
            if (root.TryGetProperty("i", out el))
            {
                model.Items = new List<ConditionItem>();
                Type type = typeof(T);
                foreach (var item in el.EnumerateArray())
                {
                    ConditionItem conditionItem = new ConditionItem();
                    if (item.TryGetProperty("k", out JsonElement el2))
                        conditionItem.Key = el2.GetString();
                    if (item.TryGetProperty("f", out el2))
                        conditionItem.Field = el2.GetString();
                    if (item.TryGetProperty("m", out el2))
                        conditionItem.Method = (QueryMethod)el2.GetInt32();
                    if (item.TryGetProperty("g", out el2))
                        conditionItem.OrGroup = el2.GetString();
                    if (item.TryGetProperty("v", out el2))
                    {
                        // The filter's "f" names a public property of T, matched case-sensitively;
                        // an item with "v" but no "f" passes null here and throws
                        // ArgumentNullException.
                        PropertyInfo? pi = type.GetProperty(conditionItem.Field);
                        if (pi == null)
                        {
                            throw new Exception(conditionItem.Field + " 找不到，请检查Model是否有这个元素");
                        }
                        // The property's TypeCode picks the reader: an int property reads v as
                        // Int32, while a nullable int? gives TypeCode.Object and so stores the
                        // element's ValueKind.
                        conditionItem.Value = model.ReadCI(Type.GetTypeCode(pi.PropertyType), el2);
                        conditionItem.property = pi;
                    }
                    model.Items.Add(conditionItem);
                }
            }
        }

        /// <summary>
        /// Returns a value of the property's type when the JSON fits it, else the element's
        /// JsonValueKind: for a Byte property, 300 fails TryGetByte and Number is returned. The
        /// TryGet readers need a number, or a string for DateTime, and throw on other kinds.
        /// </summary>
        static object ReadCI(this QueryModel model, TypeCode xcode, JsonElement el)
        {
            switch (xcode)
            {
                case TypeCode.Boolean:
                    return el.GetBoolean();
                case TypeCode.Byte:
                    if (el.TryGetByte(out byte bval))
                        return bval;
                    break;
                case TypeCode.Char:
                    if (el.TryGetByte(out byte c))
                        return c;
                    break;
                case TypeCode.SByte:
                    if (el.TryGetSByte(out sbyte sb))
                        return sb;
                    break;
                case TypeCode.Int16:
                    if (el.TryGetInt16(out Int16 i16))
                        return i16;
                    break;
                case TypeCode.UInt16:
                    if (el.TryGetUInt16(out UInt16 u16))
                        return u16;
                    break;
                case TypeCode.Int32:
                    if (el.TryGetInt32(out Int32 i32))
                        return i32;
                    break;
                case TypeCode.UInt32:
                    if (el.TryGetUInt32(out UInt32 u32))
                        return u32;
                    break;
                case TypeCode.Int64:
                    if (el.TryGetInt64(out Int64 i64))
                        return i64;
                    break;
                case TypeCode.UInt64:
                    if (el.TryGetUInt64(out UInt64 u64))
                        return u64;
                    break;
                case TypeCode.Single:
                    if (el.TryGetSingle(out Single fv))
                        return fv;
                    break;
                case TypeCode.Double:
                    if (el.TryGetDouble(out Double dv))
                        return dv;
                    break;
                case TypeCode.Decimal:
                    if (el.TryGetDecimal(out Decimal decv))
                        return decv;
                    break;
                case TypeCode.DateTime:
                    if (el.TryGetDateTime(out DateTime tv))
                        return tv;
                    break;
                case TypeCode.String:
                    return el.GetString();
                default:
                    return el.ValueKind;
            }
            return el.ValueKind;
        }
    }
}
