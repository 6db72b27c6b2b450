namespace Dynamics.AX.Application.Forms
{
    using Microsoft.Dynamics.Ax.Xpp;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using XppExecutionTraces = Microsoft.Dynamics.AX.XppExecutionTraces;

    [CompilerTypeAttribute((CompilerElementType)1)]
    public class DLWICConnection : FormRun
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static readonly int h;
        public static XppPrePostDelegate i;
        public static XppPrePostDelegate j;
        public static XppPrePostDelegate k;
        public static XppPrePostDelegate l;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<string, Stack<int>> callStacks;
        private static Action<xFormRun> CreateFunctionForRegisteringExtensionDataMethodsUsedByFormExtensions;

        [DebuggerHidden]
        public override void run()
        {
            if (DLWICConnectionCoCHelper.runList.Count <= 0)
            {
                this.n();
            }
            else
            {
                Stack<int> stack = null;
                try
                {
                    stack = this.getCallStack("run");
                    stack.Push(0);
                    DLWICConnectionCoCHelper.z(this);
                }
                finally
                {
                    stack.Pop();
                    if (stack.Count <= 0)
                    {
                        this.releaseCallStack("run");
                    }
                }
            }
        }

        public void n()
        {
            bool inPublisherScope = false;
            XppPrePostArgs args = null;
            try
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::run", 99U);
                inPublisherScope = ManagedSessionState.EnterPublisherScope("form:DLWICConnection.run", 1, "ixsalio");
                ReflectionCallHelper.TrackFormInitializationMethodStarted("`run", this);
                try
                {
                    if ((DLWICConnection.i != null) || (DLWICConnection.j != null))
                    {
                        args = new XppPrePostArgs(this);
                        if (DLWICConnection.i != null)
                        {
                            DLWICConnection.i(args);
                        }
                    }
                    string clientId = PredefinedFunctions.GetNullString();
                    Dynamics.AX.Application.DLWICConnection connection = new Dynamics.AX.Application.DLWICConnection();
                    string code = PredefinedFunctions.GetNullString();
                    base.run();
                    code = this.getCode();
                    if (!string.IsNullOrEmpty(code))
                    {
                        clientId = EdtHelper.GetEdtStringTruncated(this.getClientId(code), "DLWICClientId");
                        connection = Dynamics.AX.Application.DLWICConnection.findByClientId(clientId);
                        this.DLWICConnection_ds.positionToRecord(connection);
                    }
                    if (DLWICConnection.j != null)
                    {
                        args.setCalledWhen(XppEventHandlerCalledWhen.Post);
                        DLWICConnection.j(args);
                    }
                }
                finally
                {
                    ReflectionCallHelper.TrackFormInitializationMethodEnded("`run", this);
                }
            }
            finally
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::run", 99U);
                if (inPublisherScope)
                {
                    ManagedSessionState.LeavePublisherScope("form:DLWICConnection.run", 1, "ixsalio");
                }
            }
        }

        [DebuggerHidden]
        public override void init()
        {
            if (DLWICConnectionCoCHelper.initList.Count <= 0)
            {
                this.o();
            }
            else
            {
                Stack<int> stack = null;
                try
                {
                    stack = this.getCallStack("init");
                    stack.Push(0);
                    DLWICConnectionCoCHelper.aa(this);
                }
                finally
                {
                    stack.Pop();
                    if (stack.Count <= 0)
                    {
                        this.releaseCallStack("init");
                    }
                }
            }
        }

        public void o()
        {
            bool inPublisherScope = false;
            XppPrePostArgs args = null;
            try
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::init", 106U);
                inPublisherScope = ManagedSessionState.EnterPublisherScope("form:DLWICConnection.init", 1, "ixsalio");
                ReflectionCallHelper.TrackFormInitializationMethodStarted("`init", this);
                try
                {
                    using (ReflectionCallHelper.DisposableInitExtDesignETWEvent())
                    {
                        DLWICConnection.__InitializeExtDesign(this);
                    }
                    if ((DLWICConnection.k != null) || (DLWICConnection.l != null))
                    {
                        args = new XppPrePostArgs(this);
                        if (DLWICConnection.k != null)
                        {
                            DLWICConnection.k(args);
                        }
                    }
                    base.init();
                    this.updateAuthorizationCode();
                    if (DLWICConnection.l != null)
                    {
                        args.setCalledWhen(XppEventHandlerCalledWhen.Post);
                        DLWICConnection.l(args);
                    }
                }
                finally
                {
                    ReflectionCallHelper.TrackFormInitializationMethodEnded("`init", this);
                }
            }
            finally
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::init", 106U);
                if (inPublisherScope)
                {
                    ManagedSessionState.LeavePublisherScope("form:DLWICConnection.init", 1, "ixsalio");
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dynamics.AX.Application.DLWICConnection _DLWICConnection;
        public FormDataSource DLWICConnection_ds;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Query _DLWICConnection_q;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private QueryRun _DLWICConnection_qr;
        public Form form;
        public DLWICConnection element;
        private xArgs xArgs;

        public DLWICConnection()
        { 
            this.__InitFields();
            Args xArgs = new Args();
            xArgs.name(@"DLWICConnection");
            this.__SetupArgs(xArgs);
        }

        private void __InitFields()
        {
        }

        public override int handle()
        {
            return DLWICConnection.h;
        }

        public override int kernelhandle()
        {
            return DLWICConnection.h;
        }

        [GeneratedCodeAttribute("xppc", "7.0.0.0")]
        static DLWICConnection()
        {
            try
            {
                h = PredefinedFunctions.ClassName2Id(@"FormRun");
                ReflectionCallHelper.InitializeXppType(@"Form.DLWICConnection");
            }
            catch (System.Exception ex)
            {
                throw new System.ApplicationException(@"InvalidObjectIDAssignment: No ID could be assigned by runtime", ex);
            }
        }

        private void updateAuthorizationCode()
        {
            try
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::updateAuthorizationCode", 41U);
                object[] tokenData = ContainerHelper.connull;
                string clientId = PredefinedFunctions.GetNullString();
                Dynamics.AX.Application.DLWICConnection connection = new Dynamics.AX.Application.DLWICConnection();
                string code = PredefinedFunctions.GetNullString();
                string refreshToken = PredefinedFunctions.GetNullString();
                var validUntil = default(System.DateTimeOffset);
                code = this.getCode();
                if (!string.IsNullOrEmpty(code))
                {
                    clientId = EdtHelper.GetEdtStringTruncated(this.getClientId(code), "DLWICClientId");
                    connection = Dynamics.AX.Application.DLWICConnection.findByClientId(clientId, true);
                    if (connection.RecId == 0L)
                    {
                        Global.error(PredefinedFunctions.strfmt(LabelHelper.GetLabel("DLWIC", "DLWIC00063"), new object[] { clientId }));
                    }
                    else
                    {
                        tokenData = this.getInitialToken(code);
                        if (PredefinedFunctions.qlen(tokenData) == 2)
                        {
                            refreshToken = CastHelper.ObjectToString(PredefinedFunctions.qpeek(tokenData, 1));
                            var validTo = PredefinedFunctions.qpeek(tokenData, 2);
                            validUntil = (validTo != null) ? (System.DateTimeOffset)System.Convert.ChangeType(validTo, typeof(System.DateTimeOffset)) : (System.DateTimeOffset)validTo;
                            PredefinedFunctions.ttsbegin();
                            connection.RefreshTokenValidTo = CastHelper.SysDateTimeToUtcdatetime(validUntil.UtcDateTime);
                            connection.RefreshTokenEdit(true, refreshToken);
                            connection.Update();
                            PredefinedFunctions.ttscommit();
                            Global.info(LabelHelper.GetLabel("DLWIC", "DLWIC00024"));
                        }
                    }
                }
            }
            finally
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::updateAuthorizationCode", 41U);
            }
        }

        private string getCode()
        {
            string code;
            try
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::getCode", 60U);
                string authorizationCode = PredefinedFunctions.GetNullString();
                var current = Microsoft.Dynamics.Client.ServerForm.Contexts.SessionContext.Current;
                if (TrueFalseHelper.TrueFalse(current))
                {
                    var requestUrl = current.RequestUrl;
                    if (TrueFalseHelper.TrueFalse(requestUrl))
                    {
                        authorizationCode = System.Web.HttpUtility.ParseQueryString(requestUrl.Query).Get("code");
                    }
                }
                code = authorizationCode;
            }
            finally
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::getCode", 60U);
            }
            return code;
        }

        private string getClientId([In] string _code)
        {
            string result;
            try
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::getClientId", 80U);
                string clientId = PredefinedFunctions.GetNullString();
                List list = Global.strSplit(_code, ".");
                if (list.elements() == 3)
                {
                    ListEnumerator enumerator = list.getEnumerator();
                    while (enumerator.Movenext())
                    {
                        clientId = EdtHelper.GetEdtStringTruncated(CastHelper.ObjectToString(enumerator.Current()), "DLWICClientId");
                    }
                }
                result = clientId;
            }
            finally
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::getClientId", 80U);
            }
            return result;
        }

        [GeneratedCodeAttribute("xppc", "7.0.0.0")]
        public override void __InitMember()
        {
            bool inPublisherScope = false;
            try
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::__InitMember", 0U);
                inPublisherScope = ManagedSessionState.EnterPublisherScope("form:DLWICConnection.__InitMember", 1, "ixsalio");
                this.DLWICConnection_ds = (FormDataSource)this.dataSource("DLWICConnection");
            }
            finally
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::__InitMember", 0U);
                if (inPublisherScope)
                {
                    ManagedSessionState.LeavePublisherScope("form:DLWICConnection.__InitMember", 1, "ixsalio");
                }
            }
        }

        [GeneratedCodeAttribute("xppc", "7.0.0.0")]
        public override void __InitDataMethods()
        {
            bool inPublisherScope = false;
            try
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::__InitDataMethods", 0U);
                inPublisherScope = ManagedSessionState.EnterPublisherScope("form:DLWICConnection.__InitDataMethods", 1, "ixsalio");
                this.addDisplayMethod(@"RefreshTokenEdit", 2, 0x10, PredefinedFunctions.Typename2id(@"DLWICRefreshTokenEdit"), 0, @"DLWICConnection", true);
                this.addDisplayMethod(@"MainDataChangeCommon_ApplicationCommon_Extension.changeState_MDCF", 1, 0, 0, 0, @"DLWICConnection", true);
                if (DLWICConnection.CreateFunctionForRegisteringExtensionDataMethodsUsedByFormExtensions == null)
                {
                    DLWICConnection.CreateFunctionForRegisteringExtensionDataMethodsUsedByFormExtensions = FormExtensionDataMethodResolver.CreateFunctionForRegisteringExtensionDataMethodsUsedByFormExtensions("DLWICConnection");
                }
                DLWICConnection.CreateFunctionForRegisteringExtensionDataMethodsUsedByFormExtensions(this);
            }
            finally
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::__InitDataMethods", 0U);
                if (inPublisherScope)
                {
                    ManagedSessionState.LeavePublisherScope("form:DLWICConnection.__InitDataMethods", 1, "ixsalio");
                }
            }
        }

        private Stack<int> getCallStack(string methodName)
        {
            Stack<int> stack;
            if (this.callStacks == null)
            {
                this.callStacks = new Dictionary<string, Stack<int>>();
            }
            if (this.callStacks.TryGetValue(methodName, out stack))
            {
                return stack;
            }
            stack = new Stack<int>();
            this.callStacks.Add(methodName, stack);
            return stack;
        }

        private void releaseCallStack(string methodName)
        {
            this.callStacks.Remove(methodName);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        internal object __Extensions
        {
            get
            {
                return ExtensionClassDebugSupport.GetExtensionsOnObject(typeof(DLWICConnection), this);
            }
        }

        public class DLWICConnectionCoCHelper
        {
            public static List<DLWICConnection.b> runList = new List<DLWICConnection.b>(4);
            public static List<System.Type> runTypeList = new List<System.Type>(4);
            public static List<DLWICConnection.c> initList = new List<DLWICConnection.c>(4);
            public static List<System.Type> initTypeList = new List<System.Type>(4);

            [DebuggerHidden]
            public static void z(DLWICConnection instance)
            {
                Stack<int> stack = instance.getCallStack("run");
                if ((stack != null) && (runList != null) && (stack.Count != 0))
                {
                    int index = stack.Peek();
                    if (index < runList.Count)
                    {
                        while ((index < runTypeList.Count)
                            && !(instance.GetType().Equals(runTypeList[index]) || instance.GetType().IsSubclassOf(runTypeList[index])))
                        {
                            index++;
                        }
                        if (index < runList.Count)
                        {
                            DLWICConnection.b next = runList[index];
                            stack.Pop();
                            stack.Push(index + 1);
                            next(instance);
                            return;
                        }
                        stack.Pop();
                        stack.Push(index);
                    }
                }
                instance.n();
            }

            [DebuggerHidden]
            public static void aa(DLWICConnection instance)
            {
                Stack<int> stack = instance.getCallStack("init");
                if ((stack != null) && (initList != null) && (stack.Count != 0))
                {
                    int index = stack.Peek();
                    if (index < initList.Count)
                    {
                        while ((index < initTypeList.Count)
                            && !(instance.GetType().Equals(initTypeList[index]) || instance.GetType().IsSubclassOf(initTypeList[index])))
                        {
                            index++;
                        }
                        if (index < initList.Count)
                        {
                            DLWICConnection.c next = initList[index];
                            stack.Pop();
                            stack.Push(index + 1);
                            next(instance);
                            return;
                        }
                        stack.Pop();
                        stack.Push(index);
                    }
                }
                instance.o();
            }
        }

        public delegate void b(DLWICConnection p0);

        public delegate void c(DLWICConnection p0);

        private Dynamics.AX.Application.DLWICConnection connectionRecord
        {
            get
            {
                if (this._DLWICConnection == null)
                {
                    var cursor = this.dataSource("DLWICConnection");
                    if (cursor == null)
                    {
                        return new Dynamics.AX.Application.DLWICConnection();
                    }
                    this._DLWICConnection = cursor.cursor() as Dynamics.AX.Application.DLWICConnection;
                }
                return this._DLWICConnection;
            }
            set
            {
                this._DLWICConnection = value;
            }
        }

        private Query DLWICConnection_q
        {
            get
            {
                if (this._DLWICConnection_q == null)
                {
                    var cursor = this.dataSource("DLWICConnection");
                    this._DLWICConnection_q = ((FormDataSource)cursor).query() as Query;
                }
                return this._DLWICConnection_q;
            }
            set
            {
                this._DLWICConnection_q = value;
            }
        }

        private QueryRun DLWICConnection_qr
        {
            get
            {
                if (this._DLWICConnection_qr == null)
                {
                    var cursor = this.dataSource("DLWICConnection");
                    this._DLWICConnection_qr = ((FormDataSource)cursor).queryRun() as QueryRun;
                }
                return this._DLWICConnection_qr;
            }
            set
            {
                this._DLWICConnection_qr = value;
            }
        }

        private void __SetupArgs(xArgs xArgs)
        {
            this.xArgs = xArgs;
            if (this.xArgs.@object() == null)
            {
                this.xArgs.name("DLWICConnection");
            }
            this.element = this;
            base.@new(this.xArgs);
            this.form = base.form();
            this.RegisterXppILImplementation("Forms.DLWICConnection");
        }

        public DLWICConnection(xArgs xArgs)
        {
            this.__InitFields();
            this.__SetupArgs(xArgs);
        }

        internal static Form __InitializeExtDesign([In] FormRun formRun)
        {
            bool inPublisherScope = false;
            Form form;
            try
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::__InitializeExtDesign", 89U);
                inPublisherScope = ManagedSessionState.EnterPublisherScope("form:DLWICConnection.__InitializeExtDesign", 1, "ixsalio");
                Form buildForm = ((xFormRun)formRun).form();
                FormBuildDesign formBuildDesign = null;
                FormBuildControl formBuildControl = null;
                FormBuildDataSource formBuildDataSource = null;
                QuickFilterControlBuild filter = null;
                formBuildDesign = buildForm.design();
                formBuildDataSource = buildForm.dataSource("DLWICConnection");
                formBuildControl = formBuildDesign.control("GridContainer") as FormBuildControl;
                filter = (QuickFilterControlBuild)formBuildControl.addControlEx("QuickFilterControl", "QuickFilterControl", null, true);
                filter.name("QuickFilterControl");
                filter.width(0, 3);
                filter.targetControlName("NavigationGrid");
                form = buildForm;
            }
            finally
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::__InitializeExtDesign", 89U);
                if (inPublisherScope)
                {
                    ManagedSessionState.LeavePublisherScope("form:DLWICConnection.__InitializeExtDesign", 1, "ixsalio");
                }
            }
            return form;
        }

        private object[] getInitialToken([In] string _authorizationCode)
        {
            nint tryPrefix = default;
            int tryLevel = default;
            object[] result;
            try
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::getInitialToken", 140U);
                object[] tokens = ContainerHelper.connull;
                System.Exception exception = null;
                System.AggregateException aggregateException = null;
                int retryCount = PredefinedFunctions.SwapOutRetryCount();
                int tryNesting = PredefinedFunctions.TryStart(ref tryPrefix);
                try
                {
                    tryLevel = PredefinedFunctions.TryBlockLevelCount();
                    try
                    {
                        PredefinedFunctions.EnterTryBlock();
                        DLWICConnector connector = DLWICConnector.construct();
                        tokens = connector.getRefreshToken(_authorizationCode);
                    }
                    catch (System.AggregateException caughtAggregateException)
                    {
                        aggregateException = caughtAggregateException;
                        PredefinedFunctions.SetTryBlockLevelCount(tryLevel);
                        PredefinedFunctions.ttsabort();
                        if (tryNesting != 0)
                        {
                            throw;
                        }
                        Global.error(LabelHelper.GetLabel("DLWIC", "DLWIC00065"));
                        if (TrueFalseHelper.TrueFalse(aggregateException.InnerException))
                        {
                            Global.error(aggregateException.InnerException.ToString());
                        }
                        else
                        {
                            Global.error(aggregateException.ToString());
                        }
                    }
                    catch (System.Exception caughtException)
                    {
                        exception = caughtException;
                        PredefinedFunctions.SetTryBlockLevelCount(tryLevel);
                        CLRInterop.setCLRException(exception);
                        PredefinedFunctions.ttsabort();
                        if (tryNesting != 0)
                        {
                            throw;
                        }
                        Global.error(LabelHelper.GetLabel("DLWIC", "DLWIC00065"));
                        Global.error(exception.ToString());
                    }
                }
                finally
                {
                    PredefinedFunctions.delprefix(tryPrefix);
                    PredefinedFunctions.SetTryBlockLevelCount(tryLevel);
                    PredefinedFunctions.ReplaceRetryCount(retryCount);
                }
                result = tokens;
            }
            finally
            {
                XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxForm_DLWICConnection.xpp", "Dynamics.AX.Application.Forms.DLWICConnection::getInitialToken", 140U);
            }
            return result;
        }
    }
}
