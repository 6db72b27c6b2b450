// Stand-in for the ERP host's standard application (namespace Dynamics.AX.Application): table
// buffers (Common) on the in-memory table store, the standard tables and classes the project uses,
// the infolog, the electronic-reporting import engine and the form runtime. Members only as called;
// plain behaviour that lets the project's code run. Not the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Microsoft.Dynamics.Ax.Xpp;
using Microsoft.Dynamics.Ax.Xpp.AxShared;
using Microsoft.Dynamics.Client.ServerForm.Contexts;

namespace Dynamics.AX.Application
{
    public enum NoYes { NoYes_No = 0, NoYes_Yes = 1 }

    /// <summary>A table buffer: one row's fields by name, and the select statement it runs.</summary>
    public class Common : XppObjectBase
    {
        private Dictionary<string, object> values = TableStore.NewRow();
        internal exprNode where;
        private FieldList order, group;
        private bool firstOnly, crossCompany;
        private List<Dictionary<string, object>> result;
        private int position;

        public long RecId { get { return GetInt64("RecId"); } set { Set("RecId", value); } }
        public string dataAreaId { get { return GetString("dataAreaId"); } set { Set("dataAreaId", value); } }
        public int __tablehandle() { return TableStore.Id(GetType().Name); }
        public object getFieldValue(string field) { return values.TryGetValue(field, out object value) ? value : null; }
        public IEnumerable<KeyValuePair<string, object>> Fields() { return values; }

        protected internal void Set(string field, object value) { values[field] = value; }
        protected string GetString(string field) { return Convert.ToString(getFieldValue(field)) ?? ""; }
        protected long GetInt64(string field) { object v = getFieldValue(field); return v == null ? 0 : Convert.ToInt64(Values.Normalize(v)); }
        protected int GetInt32(string field) { return (int)GetInt64(field); }
        protected bool GetBoolean(string field) { return TrueFalseHelper.TrueFalse(getFieldValue(field)); }
        protected DateTime GetDateTime(string field) { return Values.ToDateTime(getFieldValue(field)); }
        protected Date GetDate(string field) { return new Date(Values.ToDateTime(getFieldValue(field))); }

        public void Search(int table) { Reset(); }
        public void Find(int table) { Reset(); }
        public void FirstOnly() { firstOnly = true; }
        public void Order(FieldList fields) { order = fields; }
        public void AggregationList(FieldList fields) { group = fields; }
        /// <summary>select crossCompany: rows of every company.</summary>
        public void CrossCompany() { crossCompany = true; }

        private void Reset()
        {
            where = null;
            order = group = null;
            firstOnly = crossCompany = false;
            result = null;
        }

        public bool NextRec()
        {
            if (result == null)
            {
                result = Select();
                position = -1;
            }
            if (++position < result.Count)
            {
                values = new Dictionary<string, object>(result[position], StringComparer.OrdinalIgnoreCase);
                return true;
            }
            values = TableStore.NewRow();
            return false;
        }

        public void EndFind()
        {
            result = null;
            NextRec();
            result = null;
        }

        private List<Dictionary<string, object>> Select()
        {
            IEnumerable<Dictionary<string, object>> rows = TableStore.Rows(GetType().Name)
                .Where(r => crossCompany || Values.Compare(r.GetValueOrDefault("dataAreaId"), XppSession.Company) == 0)
                .Where(r => where == null || TrueFalseHelper.TrueFalse(where.Eval(r)));
            Comparer<object> comparer = Comparer<object>.Create(Values.Compare);
            if (group != null)
            {
                string[] names = group.Fields.Select(f => TableStore.Name(f.Field)).ToArray();
                rows = rows.GroupBy(r => string.Join("\u0001", names.Select(n => Values.Normalize(r.GetValueOrDefault(n)).ToString().ToUpperInvariant())))
                    .Select(g => names.ToDictionary(n => n, n => g.First().GetValueOrDefault(n), StringComparer.OrdinalIgnoreCase))
                    .OrderBy(r => r[names[0]], comparer);
            }
            if (order != null)
            {
                IOrderedEnumerable<Dictionary<string, object>> sorted = null;
                foreach (var (field, direction) in order.Fields)
                {
                    string name = TableStore.Name(field);
                    Func<Dictionary<string, object>, object> key = r => r.GetValueOrDefault(name);
                    sorted = sorted == null
                        ? (direction == 0 ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer))
                        : (direction == 0 ? sorted.ThenByDescending(key, comparer) : sorted.ThenBy(key, comparer));
                }
                rows = sorted;
            }
            return (firstOnly ? rows.Take(1) : rows).ToList();
        }

        public void Insert()
        {
            Dictionary<string, object> row = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
            if (!row.ContainsKey("CreatedDateTime")) row["CreatedDateTime"] = DateTime.UtcNow;
            TableStore.Insert(GetType().Name, row);
            values = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the buffer's fields into the stored row without needing a transaction or a
        /// forUpdate select. This differs from the host, whose update fails outside
        /// ttsbegin/ttscommit and on a record not selected for update.
        /// </summary>
        public void Update()
        {
            Dictionary<string, object> row = TableStore.Rows(GetType().Name).FirstOrDefault(r => Values.Compare(r["RecId"], RecId) == 0);
            if (row == null || RecId == 0)
            {
                throw XppExceptions.Throw((int)Global.error("Cannot edit a record in " + GetType().Name + ": the record does not exist."));
            }
            foreach (var field in values) row[field.Key] = field.Value;
        }

        public void dispose() { }
    }

    public class BankAccountTable : Common
    {
        public static readonly int __k_AccountID_ID = TableStore.Id("AccountID");
        public static readonly int __k_IBAN_ID = TableStore.Id("IBAN");
        public string AccountID { get { return GetString("AccountID"); } set { Set("AccountID", value); } }
        public string IBAN { get { return GetString("IBAN"); } set { Set("IBAN", value); } }
    }

    public class BankCodaAccountStatement : Common
    {
        public static readonly int __k_AccountId_ID = TableStore.Id("AccountId");
        public static readonly int __k_AccountStatementNum_ID = TableStore.Id("AccountStatementNum");
        public static readonly int __k_AccountStatementDate_ID = TableStore.Id("AccountStatementDate");
        public string AccountId { get { return GetString("AccountId"); } set { Set("AccountId", value); } }
        public string AccountStatementNum { get { return GetString("AccountStatementNum"); } set { Set("AccountStatementNum", value); } }
        public Date AccountStatementDate { get { return GetDate("AccountStatementDate"); } set { Set("AccountStatementDate", value); } }
        public bool Processed { get { return GetBoolean("Processed"); } set { Set("Processed", value); } }
    }

    public class CompanyInfo : Common
    {
        /// <summary>The current company's row.</summary>
        public static CompanyInfo find()
        {
            CompanyInfo companyInfo = new CompanyInfo();
            companyInfo.Find(companyInfo.__tablehandle());
            companyInfo.FirstOnly();
            companyInfo.EndFind();
            return companyInfo;
        }
    }

    /// <summary>Key vault references: Name, the secret text (Secret) and a base64 PFX (Certificate).</summary>
    public class KeyVaultCertificateTable : Common
    {
        public static readonly int __k_Name_ID = TableStore.Id("Name");
        public string Name { get { return GetString("Name"); } set { Set("Name", value); } }
        internal string Secret { get { return GetString("Secret"); } }
        internal string Certificate { get { return GetString("Certificate"); } }

        internal static KeyVaultCertificateTable findRecId(long recId)
        {
            KeyVaultCertificateTable table = new KeyVaultCertificateTable();
            table.Find(table.__tablehandle());
            table.FirstOnly();
            PredefinedFunctions.Where(PredefinedFunctions.newBinNode(PredefinedFunctions.newFieldExpr(table, TableStore.Id("RecId")), new valueNode(recId), BinOp.Equal), table);
            table.EndFind();
            return table;
        }
    }

    public static class KeyVaultCertificateHelper
    {
        /// <summary>
        /// Reads the secret as plain text from a Secret column and the certificate as base64 PFX
        /// from a Certificate column, giving null when that column is empty. This differs from the
        /// host, which fetches both from the key vault the record refers to.
        /// </summary>
        public static string getManualSecretValue(long recId) { return KeyVaultCertificateTable.findRecId(recId).Secret; }

        public static X509Certificate2 getDigitalCertificate(long recId)
        {
            string certificate = KeyVaultCertificateTable.findRecId(recId).Certificate;
            return certificate.Length == 0 ? null : new X509Certificate2(Convert.FromBase64String(certificate));
        }
    }

    public class Info : XppObjectBase
    {
        /// <summary>The messages as a container of [level, text] containers.</summary>
        public object[] infologData() { return XppSession.Infolog.Select(m => (object)m.ToArray()).ToArray(); }
    }

    public static class Global
    {
        public static InfologLevel info(string text) { return XppSession.Add(InfologLevel.Info, text); }
        public static InfologLevel warning(string text) { return XppSession.Add(InfologLevel.Warning, text); }
        public static InfologLevel error(string text) { return XppSession.Add(InfologLevel.Error, text); }
        public static Info infolog() { return new Info(); }
        public static Date dateNull() { return new Date(Values.DateNull); }
        public static string strReplace(string text, string from, string to) { return string.IsNullOrEmpty(from) ? text : (text ?? "").Replace(from, to); }

        /// <summary>Splits at each character of the delimiters.</summary>
        public static List strSplit(string text, string delimiters)
        {
            List list = new List(Types.String);
            foreach (string part in (text ?? "").Split(delimiters.ToCharArray())) list.addEnd(part);
            return list;
        }
    }

    public static class CLRInterop
    {
        public static void setCLRException(System.Exception exception) { }
    }

    public class xArgs : XppObjectBase
    {
        private string formName;
        private object caller;
        private Common buffer;
        public string name(string value = null) { return formName = value ?? formName; }
        public object @object() { return caller; }
        public Common @record(Common value = null) { return buffer = value ?? buffer; }
    }

    public class Args : xArgs { }

    public class SysOperationServiceBase : XppObjectBase { }

    /// <summary>Processes a CODA statement: the stand-in only marks it as processed.</summary>
    public static class BankCodaProcessing
    {
        public static void main(Args args)
        {
            BankCodaAccountStatement statement = (BankCodaAccountStatement)args.@record();
            PredefinedFunctions.ttsbegin();
            statement.Processed = true;
            statement.Update();
            PredefinedFunctions.ttscommit();
        }
    }

    public class FileUploadTemporaryStorageResult : XppObjectBase
    {
        private readonly string path;
        public FileUploadTemporaryStorageResult(string path) { this.path = path; }
        public Stream openResult() { return System.IO.File.OpenRead(path); }
    }

    public static class File
    {
        /// <summary>The file the user picks in the upload dialog; the host sets it, null when none.</summary>
        public static string UploadedFilePath;
        public static object GetFileFromUser() { return UploadedFilePath == null ? null : new FileUploadTemporaryStorageResult(UploadedFilePath); }
    }

    public static class URLUtility
    {
        public static string getUrl() { return SessionContext.Current.RequestUrl?.ToString() ?? ""; }
    }

    /// <summary>
    /// Electronic-reporting import engine stand-in: a mapping run reads the CODA records of a
    /// statement and inserts one BankCodaAccountStatement per type-1 record for the bank account
    /// given as parameter (number at 126-128, date ddmmyy at 116-121 of the next record).
    /// </summary>
    public static class ERObjectsFactory
    {
        public static ERModelMappingDestinationRun createMappingDestinationRunByImportFormatMappingId(long mappingId, string integrationPoint)
        {
            return new ERModelMappingDestinationRun(mappingId);
        }
    }

    public class ERModelMappingDestinationRun
    {
        private readonly long mappingId;
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private Stream stream;
        internal ERModelMappingDestinationRun(long mappingId) { this.mappingId = mappingId; }
        public ERModelMappingDestinationRun withParameter(string name, object value) { parameters[name] = value; return this; }
        public ERModelMappingDestinationRun withFileStream(Stream value) { stream = value; return this; }

        public void run()
        {
            // Only checks that the mapping id is not zero: the id picks no configuration here, and
            // the integration point is ignored. This differs from the host, which loads and runs
            // the import mapping the id names.
            if (mappingId == 0) throw XppExceptions.Throw((int)Global.error("No import format mapping."));
            BankAccountTable account = (BankAccountTable)parameters["BankAccount"];
            string[] lines = new StreamReader(stream).ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            for (int i = 0; i < lines.Length; i++)
            {
                if (!lines[i].StartsWith("1")) continue;
                BankCodaAccountStatement statement = new BankCodaAccountStatement();
                statement.AccountId = account.AccountID;
                statement.AccountStatementNum = PredefinedFunctions.Substr(lines[i], 126, 3);
                statement.AccountStatementDate = PredefinedFunctions.Str2Date(i + 1 < lines.Length ? PredefinedFunctions.Substr(lines[i + 1], 116, 6) : "", 123);
                statement.Insert();
            }
        }
    }

    public class Query : XppObjectBase { }
    public class QueryRun : XppObjectBase { }

    public class FormBuildDataSource
    {
        internal string Name, Table;
    }

    public class FormBuildControl
    {
        internal string ControlName, Type;
        internal readonly List<FormBuildControl> Controls = new List<FormBuildControl>();

        public object addControlEx(string type, string name, object after, bool append)
        {
            FormBuildControl control = type == "QuickFilterControl" ? new QuickFilterControlBuild() : new FormBuildControl();
            control.Type = type;
            control.ControlName = name;
            Controls.Add(control);
            return control;
        }

        internal FormBuildControl Find(string name)
        {
            return ControlName == name ? this : Controls.Select(c => c.Find(name)).FirstOrDefault(c => c != null);
        }
    }

    public class QuickFilterControlBuild : FormBuildControl
    {
        internal string Target;
        public void name(string value) { ControlName = value; }
        public void width(int value, int mode) { }
        public void targetControlName(string value) { Target = value; }
    }

    public class FormBuildDesign
    {
        internal readonly FormBuildControl Root = new FormBuildControl();
        public object control(string name) { return Root.Find(name); }
    }

    /// <summary>A form's design, read from the "&lt;form&gt;.form.json" resource of the form's assembly.</summary>
    public class Form
    {
        private readonly FormBuildDesign formDesign = new FormBuildDesign();
        internal readonly List<FormBuildDataSource> DataSources = new List<FormBuildDataSource>();

        internal static Form Load(Assembly assembly, string name)
        {
            Form form = new Form();
            using Stream stream = assembly.GetManifestResourceStream(name + ".form.json");
            if (stream == null) return form;
            JsonNode root = JsonNode.Parse(stream);
            foreach (JsonNode ds in root["dataSources"].AsArray())
            {
                form.DataSources.Add(new FormBuildDataSource { Name = (string)ds["name"], Table = (string)ds["table"] });
            }
            AddControls(form.formDesign.Root, root["design"]?["controls"]?.AsArray());
            return form;
        }

        private static void AddControls(FormBuildControl parent, JsonArray controls)
        {
            foreach (JsonNode node in controls ?? new JsonArray())
            {
                AddControls((FormBuildControl)parent.addControlEx((string)node["type"], (string)node["name"], null, true), node["controls"]?.AsArray());
            }
        }

        public FormBuildDesign design() { return formDesign; }
        public FormBuildDataSource dataSource(string name) { return DataSources.FirstOrDefault(d => d.Name == name); }
    }

    public class FormDataSource
    {
        private readonly string table;
        private List<Common> records = new List<Common>();
        private Common current;

        internal FormDataSource(string table)
        {
            this.table = table;
            current = NewBuffer();
        }

        private Common NewBuffer()
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Dynamics.AX.Application." + table)).First(t => t != null);
            return (Common)Activator.CreateInstance(type);
        }

        internal void executeQuery()
        {
            Common buffer = NewBuffer();
            buffer.Search(buffer.__tablehandle());
            records = new List<Common>();
            while (buffer.NextRec())
            {
                Common record = NewBuffer();
                foreach (var field in buffer.Fields()) record.Set(field.Key, field.Value);
                records.Add(record);
            }
            current = records.FirstOrDefault() ?? NewBuffer();
        }

        public bool positionToRecord(Common record)
        {
            Common found = records.FirstOrDefault(r => r.RecId != 0 && r.RecId == record.RecId);
            if (found != null) current = found;
            return found != null;
        }

        public Common cursor() { return current; }
        /// <summary>
        /// Both return new empty objects on each call, so ranges or filters added through them
        /// never reach executeQuery. This differs from the host, where they return the data
        /// source's own query and query run.
        /// </summary>
        public object query() { return new Query(); }
        public object queryRun() { return new QueryRun(); }
    }

    public class xFormRun : XppObjectBase
    {
        private Form formDesign = new Form();
        private List<(string Name, FormDataSource DataSource)> dataSources = new List<(string, FormDataSource)>();
        internal readonly List<string> DisplayMethods = new List<string>();

        public void @new(xArgs args) { formDesign = Form.Load(GetType().Assembly, args.name()); }
        public Form form() { return formDesign; }
        public virtual int kernelhandle() { return 0; }
        public virtual void __InitMember() { }
        public virtual void __InitDataMethods() { }
        public void RegisterXppILImplementation(string name) { }
        public FormDataSource dataSource(string name) { return dataSources.FirstOrDefault(d => d.Name == name).DataSource; }
        public void addDisplayMethod(string name, int kind, int flags, int type, int arrayIndex, string dataSource, bool enabled) { DisplayMethods.Add(name); }

        /// <summary>Creates the data sources of the design, then the members and data methods.</summary>
        public virtual void init()
        {
            dataSources = formDesign.DataSources.Select(d => (d.Name, new FormDataSource(d.Table))).ToList();
            __InitMember();
            __InitDataMethods();
        }

        /// <summary>Runs the data sources' queries; each is positioned on its first record.</summary>
        public virtual void run()
        {
            foreach (var dataSource in dataSources) dataSource.DataSource.executeQuery();
        }
    }

    public class FormRun : xFormRun { }

    public static class FormExtensionDataMethodResolver
    {
        public static Action<xFormRun> CreateFunctionForRegisteringExtensionDataMethodsUsedByFormExtensions(string form) { return formRun => { }; }
    }
}
