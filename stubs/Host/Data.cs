// Stand-in for the ERP host's database layer and X++ built-in functions: table rows held in memory
// (loaded from and saved to a JSON file), per-company rows, select statements with where, order,
// group by and firstonly, ttsbegin/ttscommit/ttsabort, and the X++ collection classes. Not the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dynamics.AX.Application;
using Microsoft.Dynamics.Ax.Xpp.AxShared;

namespace Microsoft.Dynamics.Ax.Xpp
{
    /// <summary>Value rules of the stand-in: X++ compares strings without case, dates and numbers by value.</summary>
    public static class Values
    {
        public static readonly DateTime DateNull = new DateTime(1900, 1, 1);

        internal static bool IsNumber(IConvertible c)
        {
            TypeCode code = c.GetTypeCode();
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        internal static object Normalize(object value)
        {
            switch (value)
            {
                case null: return "";
                case Date d: return d.Value;
                case DateTimeOffset o: return o.UtcDateTime;
                case DateTime t: return t;
                case bool b: return b ? 1m : 0m;
                case Enum e: return Convert.ToDecimal(e);
                case string s: return s;
                case IConvertible c when IsNumber(c): return Convert.ToDecimal(c);
                default: return value.ToString();
            }
        }

        public static DateTime ToDateTime(object value)
        {
            value = Normalize(value);
            if (value is DateTime t) return t;
            string s = value.ToString();
            return s.Length == 0 ? DateNull : DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public static int Compare(object a, object b)
        {
            a = Normalize(a);
            b = Normalize(b);
            if (a is DateTime || b is DateTime) return ToDateTime(a).CompareTo(ToDateTime(b));
            if (a is decimal || b is decimal)
            {
                decimal x = a is decimal da ? da : decimal.TryParse(a.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out da) ? da : 0m;
                decimal y = b is decimal db ? db : decimal.TryParse(b.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out db) ? db : 0m;
                return x.CompareTo(y);
            }
            return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        internal static object FromJson(JsonNode node)
        {
            switch (node)
            {
                case null: return null;
                case JsonArray array: return array.Select(FromJson).ToArray();
                case JsonValue value when value.TryGetValue(out bool b): return b;
                case JsonValue value when value.TryGetValue(out long l): return l;
                case JsonValue value when value.TryGetValue(out decimal m): return m;
                case JsonValue value when value.TryGetValue(out string s): return s;
                default: return node.ToJsonString();
            }
        }

        internal static JsonNode ToJson(object value)
        {
            switch (value)
            {
                case null: return null;
                case Date d: return d.ToString();
                case DateTime t: return t.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);
                case Enum e: return Convert.ToInt64(e);
                case object[] c: return new JsonArray(c.Select(ToJson).ToArray());
                case bool b: return b;
                case string s: return s;
                case long l: return l;
                case int i: return i;
                case IConvertible c when IsNumber(c): return Convert.ToDecimal(c);
                default: return value.ToString();
            }
        }
    }

    /// <summary>The rows of every table, by table name; each row carries RecId and dataAreaId.</summary>
    public static class TableStore
    {
        private static Dictionary<string, List<Dictionary<string, object>>> tables = NewTables();
        private static Dictionary<string, List<Dictionary<string, object>>> beforeTts;
        private static readonly List<string> names = new List<string>();

        private static Dictionary<string, List<Dictionary<string, object>>> NewTables()
        {
            return new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);
        }

        internal static Dictionary<string, object> NewRow() { return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase); }

        /// <summary>Table and field ids: one number per name.</summary>
        public static int Id(string name)
        {
            lock (names)
            {
                int index = names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                if (index < 0) { names.Add(name); index = names.Count - 1; }
                return index + 1;
            }
        }

        public static string Name(int id) { lock (names) { return names[id - 1]; } }

        public static List<Dictionary<string, object>> Rows(string table)
        {
            if (!tables.TryGetValue(table, out var rows)) tables[table] = rows = new List<Dictionary<string, object>>();
            return rows;
        }

        /// <summary>Loads { "Table": [ { "Field": value, ... } ] }; rows without RecId get one.</summary>
        public static void Load(string json)
        {
            tables = NewTables();
            beforeTts = null;
            foreach (var table in JsonNode.Parse(json).AsObject())
            {
                foreach (JsonObject source in table.Value.AsArray())
                {
                    var row = NewRow();
                    foreach (var field in source) row[field.Key] = Values.FromJson(field.Value);
                    Insert(table.Key, row);
                }
            }
        }

        public static string Save()
        {
            var root = new JsonObject();
            foreach (var table in tables)
            {
                root[table.Key] = new JsonArray(table.Value.Select(row => (JsonNode)new JsonObject(row.Select(f => KeyValuePair.Create(f.Key, Values.ToJson(f.Value))))).ToArray());
            }
            return root.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
        }

        internal static void Insert(string table, Dictionary<string, object> row)
        {
            if (!row.ContainsKey("RecId") || Convert.ToInt64(row["RecId"]) == 0)
            {
                // A missing or zero RecId becomes one more than the largest RecId in any table, so
                // new rows are numbered in the order they are inserted; the host instead hands out
                // RecIds from its own system sequence.
                row["RecId"] = tables.Values.SelectMany(r => r).Select(r => Convert.ToInt64(r["RecId"])).DefaultIfEmpty(5637144575L).Max() + 1;
            }
            if (!row.ContainsKey("dataAreaId")) row["dataAreaId"] = XppSession.Company;
            Rows(table).Add(row);
        }

        internal static void TtsBegin()
        {
            if (XppSession.TtsLevel++ == 0)
            {
                beforeTts = NewTables();
                foreach (var table in tables) beforeTts[table.Key] = table.Value.Select(r => new Dictionary<string, object>(r, StringComparer.OrdinalIgnoreCase)).ToList();
            }
        }

        internal static void TtsCommit()
        {
            // A ttscommit with no open transaction is ignored here, whereas X++ raises an
            // unbalanced ttsbegin/ttscommit error.
            if (XppSession.TtsLevel > 0 && --XppSession.TtsLevel == 0) beforeTts = null;
        }

        internal static void TtsAbort()
        {
            if (beforeTts != null) tables = beforeTts;
            beforeTts = null;
            XppSession.TtsLevel = 0;
        }
    }

    public abstract class exprNode
    {
        internal abstract object Eval(Dictionary<string, object> row);
    }

    public class valueNode : exprNode
    {
        private readonly object value;
        public valueNode(object value) { this.value = value; }
        internal override object Eval(Dictionary<string, object> row) { return value; }
    }

    internal class FieldNode : exprNode
    {
        internal string Field;
        internal override object Eval(Dictionary<string, object> row) { return row.TryGetValue(Field, out object v) ? v : null; }
    }

    internal class NotNode : exprNode
    {
        internal exprNode Operand;
        internal override object Eval(Dictionary<string, object> row) { return !TrueFalseHelper.TrueFalse(Operand.Eval(row)); }
    }

    internal class BinNode : exprNode
    {
        internal exprNode Left, Right;
        internal BinOp Op;
        internal override object Eval(Dictionary<string, object> row)
        {
            switch (Op)
            {
                case BinOp.LogicalAnd: return TrueFalseHelper.TrueFalse(Left.Eval(row)) && TrueFalseHelper.TrueFalse(Right.Eval(row));
                case BinOp.Equal: return Values.Compare(Left.Eval(row), Right.Eval(row)) == 0;
                // Only the logical and and equality operators are evaluated here, and any other
                // operator throws, while X++ where clauses also allow other comparisons and
                // logical operators.
                default: throw new NotSupportedException("Operator " + (int)Op);
            }
        }
    }

    /// <summary>Fields of an order by (direction 1 ascending, 0 descending) or a group by.</summary>
    public class FieldList
    {
        internal readonly List<(int Field, int Direction)> Fields = new List<(int, int)>();
        public void Add(int field, int direction) { Fields.Add((field, direction)); }
    }

    public class List : IEnumerable
    {
        internal readonly System.Collections.Generic.List<object> Items = new System.Collections.Generic.List<object>();
        public List(Types type) { }
        public void addEnd(object value) { Items.Add(value); }
        public int elements() { return Items.Count; }
        public ListEnumerator getEnumerator() { return new ListEnumerator(this); }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class ListEnumerator
    {
        private readonly List list;
        private int index = -1;
        public ListEnumerator(List list) { this.list = list; }
        public bool Movenext() { return ++index < list.Items.Count; }
        public object Current() { return list.Items[index]; }
    }

    public class ListIterator
    {
        private readonly List list;
        private int index;
        public ListIterator(List list) { this.list = list; }
        public bool More() { return index < list.Items.Count; }
        public void Next() { index++; }
        public object Value() { return list.Items[index]; }
    }

    public class Set
    {
        private readonly System.Collections.Generic.List<object> items = new System.Collections.Generic.List<object>();
        public Set(Types type) { }
        public bool In(object value) { return items.Any(i => Values.Compare(i, value) == 0); }
        public void add(object value) { if (!In(value)) items.Add(value); }
    }

    public static class PredefinedFunctions
    {
        public static int ClassName2Id(string name) { return TableStore.Id(name); }
        public static int Typename2id(string name) { return TableStore.Id(name); }
        /// <summary>
        /// The table argument is ignored, so a field name gets the same id in every table, shared
        /// with any table, class or type of that name; X++ numbers fields per table.
        /// </summary>
        public static int Fieldname2id(int table, string field) { return TableStore.Id(field); }
        public static string GetNullString() { return ""; }
        public static string curext() { return XppSession.Company; }
        public static string getcurrenttenant() { return ""; }

        /// <summary>changecompany: the returned scope switches back to the previous company.</summary>
        public static IDisposable changecompany(string company)
        {
            string previous = XppSession.Company;
            XppSession.Company = company;
            return new CompanyScope(previous);
        }

        private sealed class CompanyScope : IDisposable
        {
            private readonly string previous;
            public CompanyScope(string previous) { this.previous = previous; }
            public void Dispose() { XppSession.Company = previous; }
        }

        public static void ttsbegin() { TableStore.TtsBegin(); }
        public static void ttscommit() { TableStore.TtsCommit(); }
        public static void ttsabort() { TableStore.TtsAbort(); }

        public static exprNode newFieldExpr(Common buffer, int field) { return new FieldNode { Field = TableStore.Name(field) }; }
        public static exprNode newBinNode(exprNode left, exprNode right, BinOp op) { return new BinNode { Left = left, Right = right, Op = op }; }
        public static exprNode newNotNode(exprNode operand) { return new NotNode { Operand = operand }; }
        public static void Where(exprNode where, Common buffer) { buffer.where = where; }

        /// <summary>strfmt: %1..%9 replaced by the arguments.</summary>
        public static string strfmt(string format, params object[] args)
        {
            string result = format ?? "";
            for (int i = args.Length; i >= 1; i--) result = result.Replace("%" + i, Convert.ToString(args[i - 1], CultureInfo.InvariantCulture));
            return result;
        }

        /// <summary>substr: 1-based start; a start before 1 counts from the first character.</summary>
        public static string Substr(string text, int start, int length)
        {
            text ??= "";
            int from = Math.Max(start, 1) - 1;
            // A length of zero or below gives an empty string in this stub, whereas in X++ a
            // negative length takes characters to the left of the start position.
            if (from >= text.Length || length <= 0) return "";
            return text.Substring(from, Math.Min(length, text.Length - from));
        }

        /// <summary>str2Date with sequence 123 (day, month, year; ddmmyy or ddmmyyyy); dateNull when invalid.</summary>
        public static Date Str2Date(string text, int sequence)
        {
            string digits = new string((text ?? "").Where(char.IsDigit).ToArray());
            // Only sequence 123 with exactly six or eight digits is read, and any other sequence
            // gives dateNull, whereas X++ str2Date also accepts other sequences such as 321.
            if (sequence == 123 && (digits.Length == 6 || digits.Length == 8))
            {
                int year = int.Parse(digits.Substring(4));
                if (digits.Length == 6) year += year < 50 ? 2000 : 1900;
                if (DateTime.TryParseExact(digits.Substring(0, 4) + year.ToString("0000"), "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                {
                    return new Date(date);
                }
            }
            return new Date(Values.DateNull);
        }

        public static int qlen(object[] container) { return container == null ? 0 : container.Length; }
        public static object qpeek(object[] container, int position) { return container[position - 1]; }

        public static int SwapOutRetryCount() { return 0; }
        public static void ReplaceRetryCount(int count) { }
        /// <summary>Returns the transaction level: inside a transaction an X++ catch rethrows.</summary>
        public static int TryStart(ref IntPtr savepoint) { return XppSession.TtsLevel; }
        public static int TryBlockLevelCount() { return 0; }
        public static void EnterTryBlock() { }
        public static void SetTryBlockLevelCount(int count) { }
        public static IntPtr delprefix(IntPtr savepoint) { return savepoint; }
        public static bool IsInFinallyBlock() { return false; }
        public static void SetIsInFinallyBlock(bool value) { }
    }
}
