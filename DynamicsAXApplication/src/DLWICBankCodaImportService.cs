using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Dynamics.Ax.Xpp;
using Microsoft.Dynamics.AX.XppExecutionTraces;

namespace Dynamics.AX.Application
{
    [CompilerTypeAttribute(CompilerElementType.@Class)]
    public class DLWICBankCodaImportService : SysOperationServiceBase
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static readonly int __k_DLWICBankCodaImportServiceId;
        private DLWICParameters isabelParameters;
        private bool accountHasError;

        public DLWICAccountReport accountReport;
        
        public NoYes processBankStatementsAfterImport;

        public static XppPrePostDelegate preProcessHandler;
        public static XppPrePostDelegate postProcessHandler;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<string, Stack<int>> callStacks;

        public delegate void void_DLWICBankCodaImportService_process_DLWICBankCodaImportDataContract(DLWICBankCodaImportService instance, DLWICBankCodaImportDataContract dataContract);

        public class DLWICBankCodaImportServiceCoCHelper
        {
            public static List<void_DLWICBankCodaImportService_process_DLWICBankCodaImportDataContract> processList = new List<void_DLWICBankCodaImportService_process_DLWICBankCodaImportDataContract>(4);
            public static List<Type> processTypeList = new List<Type>(4);

            [DebuggerHidden]
            public static void invokeNextProcess(DLWICBankCodaImportService instance, DLWICBankCodaImportDataContract arg0)
            {
                Stack<int> stack = instance.getCallStack("process");
                if (stack == null || processList == null || stack.Count == 0)
                {
                    instance.processImplementation(arg0);
                    return;
                }
                int index = stack.Peek();
                if (index >= processList.Count)
                {
                    instance.processImplementation(arg0);
                    return;
                }
                while (index < processTypeList.Count && ! (instance.GetType().Equals(processTypeList[index]) || instance.GetType().IsSubclassOf(processTypeList[index])))
                {
                    index++;
                }
                if (index >= processList.Count)
                {
                    stack.Pop();
                    stack.Push(index);
                    instance.processImplementation(arg0);
                    return;
                }
                void_DLWICBankCodaImportService_process_DLWICBankCodaImportDataContract delegateInstance = processList[index];
                stack.Pop();
                stack.Push(index + 1);
                delegateInstance(instance, arg0);
            }
        }

        #region Constructor, New, Main
        [DebuggerHidden]
        public DLWICBankCodaImportService() : base()
        {
            __InitFields();
        }
        [System.CodeDom.Compiler.GeneratedCode("xppc", "7.0.0.0")]
        static DLWICBankCodaImportService()
        {
            try
            {
                ReflectionCallHelper.InitializeXppType("DLWICBankCodaImportService"); 
                __k_DLWICBankCodaImportServiceId = PredefinedFunctions.ClassName2Id("DLWICBankCodaImportService");
            }
            catch (System.Exception ex)
            {
                throw new System.ApplicationException("InvalidObjectIDAssignment: No ID could be assigned by runtime", ex);
            }
}
private void __InitFields()
        {
             isabelParameters = new DLWICParameters();
            accountReport = new DLWICAccountReport();
}
		
		public override int handle()
        {
            return __k_DLWICBankCodaImportServiceId;
        }


        #endregion


        [DebuggerHidden]
        public virtual void  process([In] DLWICBankCodaImportDataContract _dataContract)
        {
            if (DLWICBankCodaImportService.DLWICBankCodaImportServiceCoCHelper.processList.Count > 0)
            {
                Stack<int> callStack = null;
                try
                {
                    callStack = getCallStack("process");
                    callStack.Push(0);
                    DLWICBankCodaImportService.DLWICBankCodaImportServiceCoCHelper.invokeNextProcess(this, _dataContract);
                }
                finally
                {
                    callStack.Pop();
                    if (callStack.Count <= 0)
                    {
                        removeCallStack("process");
                    }
                }
                return;
            }
            processImplementation(_dataContract);
        }

        public void processImplementation([In] DLWICBankCodaImportDataContract _dataContract)
        {
            bool inPublisherScope = false;
            XppPrePostArgs xppPrePostArgs = null;
            BankAccountTable   bankAccountTable;
            SetPrefixGuard  setprefix;

            try
            {
                Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxClass_DLWICBankCodaImportService.xpp", "Dynamics.AX.Application.DLWICBankCodaImportService::process", 29u);
                inPublisherScope = ManagedSessionState.EnterPublisherScope("class:DLWICBankCodaImportService.process", 1, "ixsalio");
                if (DLWICBankCodaImportService.preProcessHandler != null || DLWICBankCodaImportService.postProcessHandler != null)
                {
                    xppPrePostArgs = new XppPrePostArgs(this);

                    if (DLWICBankCodaImportService.preProcessHandler != null)
                    {
                        xppPrePostArgs.addArg("_dataContract", _dataContract);
                        DLWICBankCodaImportService.preProcessHandler(xppPrePostArgs);
                        _dataContract = (DLWICBankCodaImportDataContract)xppPrePostArgs.getArg("_dataContract");
                    }
                }
                processBankStatementsAfterImport = _dataContract.parmProcessBankStatementsAfterImport();
                this.init();
                bankAccountTable = new BankAccountTable();
                bankAccountTable.Search(bankAccountTable.__tablehandle());
                PredefinedFunctions.Where(PredefinedFunctions.newBinNode(PredefinedFunctions.newFieldExpr(bankAccountTable, BankAccountTable.__k_IBAN_ID), PredefinedFunctions.newFieldExpr(bankAccountTable, PredefinedFunctions.Fieldname2id(bankAccountTable.__tablehandle(), "DLWICEnableBankStatementIntegration")), BinOp.LogicalAnd), bankAccountTable);
                while (bankAccountTable.NextRec())
                {
                    setprefix = SetPrefixGuard.CreateSetPrefixGuard();
                    try
                    {
                        object[] args = new object[]
                        {
                            bankAccountTable.AccountID
                        };
                        setprefix.PushPrefix(PredefinedFunctions.strfmt(LabelHelper.GetLabel("DLWIC", "DLWIC00073"), args));
                        int retryCount = PredefinedFunctions.SwapOutRetryCount();
                        System.IntPtr savepoint = new System.IntPtr();
                        int tryNesting = PredefinedFunctions.TryStart(ref savepoint);
                        int levelCount = PredefinedFunctions.TryBlockLevelCount();

                        try
                        {
                            try
                            {
                                PredefinedFunctions.EnterTryBlock();
                                this.processBankAccount(bankAccountTable);
                            }
                            catch (System.Exception ex)
                            {
                                PredefinedFunctions.SetTryBlockLevelCount(levelCount);
                                CLRInterop.setCLRException(ex);
                                PredefinedFunctions.ttsabort();

                                if (tryNesting != 0)
                                {
                                    throw;
                                }

                                object[] args_1 = new object[]
                                {
                                    bankAccountTable.AccountID
                                };
                                Global.error(PredefinedFunctions.strfmt(LabelHelper.GetLabel("DLWIC", "DLWIC00088"), args_1));
                            }
                        }
                        finally
                        {
                            PredefinedFunctions.delprefix(savepoint);
                            PredefinedFunctions.SetTryBlockLevelCount(levelCount);
                            PredefinedFunctions.ReplaceRetryCount(retryCount);
                        }                           
                    }
                    finally
                    {
                        if (setprefix != null)
                        {
                            setprefix.Dispose();
                        }
                    }  
                }
                if (DLWICBankCodaImportService.postProcessHandler != null)
                {
                    xppPrePostArgs.setArg("_dataContract", _dataContract);
                    xppPrePostArgs.setCalledWhen(XppEventHandlerCalledWhen.Post);
                    DLWICBankCodaImportService.postProcessHandler(xppPrePostArgs);
                    
                }
            }
            finally
            {
                Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxClass_DLWICBankCodaImportService.xpp", "Dynamics.AX.Application.DLWICBankCodaImportService::process", 29u);
                if (inPublisherScope)
                {
                    ManagedSessionState.LeavePublisherScope("class:DLWICBankCodaImportService.process", 1, "ixsalio");
                }
            }
        }

        private void  init()
        {
            try
            {
                Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxClass_DLWICBankCodaImportService.xpp", "Dynamics.AX.Application.DLWICBankCodaImportService::init", 38u);
                isabelParameters = DLWICParameters.find();
                if (this.isabelParameters.CodaModelMappingId == 0L)
                {
                    throw XppExceptions.Throw((int)Global.error(LabelHelper.GetLabel("DLWIC", "DLWIC00071")));
                }
            }
            finally
            {
                Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxClass_DLWICBankCodaImportService.xpp", "Dynamics.AX.Application.DLWICBankCodaImportService::init", 38u);
            }
        
        }

        private void  processBankAccount([In] BankAccountTable _bankAccountTable)
        {
            bool error;
            System.Exception exception;
            Microsoft.Dynamics.Ax.Xpp.FieldList fieldList;
            System.IntPtr savepoint = new System.IntPtr();
            try
            {
                Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxClass_DLWICBankCodaImportService.xpp", "Dynamics.AX.Application.DLWICBankCodaImportService::processBankAccount", 69u);
                error = false;
                exception = null;
                this.accountReport.Search(accountReport.__tablehandle());
                PredefinedFunctions.Where(PredefinedFunctions.newBinNode(PredefinedFunctions.newBinNode(PredefinedFunctions.newBinNode(PredefinedFunctions.newFieldExpr(accountReport, DLWICAccountReport.__k_BankAccount_ID), new valueNode(_bankAccountTable.IBAN), BinOp.Equal), PredefinedFunctions.newNotNode(PredefinedFunctions.newFieldExpr(accountReport, DLWICAccountReport.__k_Processed_ID)), BinOp.LogicalAnd),
                                            PredefinedFunctions.newNotNode(PredefinedFunctions.newFieldExpr(accountReport, DLWICAccountReport.__k_Consolidated_ID)), BinOp.LogicalAnd),
                                            accountReport);
                fieldList = new FieldList();
                fieldList.Add(DLWICAccountReport.__k_Sequence_ID, 1);
                this.accountReport.Order(fieldList);
                while (this.accountReport.NextRec())
                {
                    int retryCount = PredefinedFunctions.SwapOutRetryCount();
                    int tryNesting = PredefinedFunctions.TryStart(ref savepoint);
                    int levelCount = PredefinedFunctions.TryBlockLevelCount();
                    
                    try
                    {
                        try
                        {
                            try
                            {
                                PredefinedFunctions.EnterTryBlock();
                                Global.info(this.accountReport.ReportId);
                                error = false;
                                this.runImport(_bankAccountTable);
                            }
                            catch (System.Exception ex)
                            {
                                exception = ex;
                                PredefinedFunctions.SetTryBlockLevelCount(levelCount);
                                CLRInterop.setCLRException(exception);
                                PredefinedFunctions.ttsabort();

                                if (tryNesting != 0)
                                {
                                    throw;
                                }

                                error = true;
                                throw;
                            }
                        }
                        finally
                        {
                            PredefinedFunctions.SetTryBlockLevelCount(levelCount);

                            bool localIsInFinallyBlock = false;
                            try
                            {
                                localIsInFinallyBlock = PredefinedFunctions.IsInFinallyBlock();
                                PredefinedFunctions.SetIsInFinallyBlock(true);
                                PredefinedFunctions.ttsbegin();
                                accountReport.setStatus(error, !error, Global.infolog().infologData());
                                PredefinedFunctions.ttscommit();
                            }
                            finally
                            {
                                PredefinedFunctions.SetIsInFinallyBlock(localIsInFinallyBlock);
                            }
                        }
                    }
                    finally
                    {
                        PredefinedFunctions.delprefix(savepoint);
                        PredefinedFunctions.SetTryBlockLevelCount(levelCount);
                        PredefinedFunctions.ReplaceRetryCount(retryCount);
                    }
                }
                
            
            }
            finally
            {
                Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxClass_DLWICBankCodaImportService.xpp", "Dynamics.AX.Application.DLWICBankCodaImportService::processBankAccount", 69u);
            }

        }

        private void  runImport([In] BankAccountTable _bankAccountTable)
        {
            System.IO.MemoryStream fileStream;
            try
            {
                Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxClass_DLWICBankCodaImportService.xpp", "Dynamics.AX.Application.DLWICBankCodaImportService::runImport", 80u);
                fileStream = new System.IO.MemoryStream();
                DLWICConnector.construct().getAccountReport(this.accountReport.ReportId, fileStream);
                PredefinedFunctions.ttsbegin();
                DLWICImportCodaFileWithERFormatConfiguration.import(_bankAccountTable, this.isabelParameters.CodaModelMappingId, fileStream);
                processBankAccountStatement(_bankAccountTable);
                PredefinedFunctions.ttscommit();
            }
            finally
            {
                Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxClass_DLWICBankCodaImportService.xpp", "Dynamics.AX.Application.DLWICBankCodaImportService::runImport", 80u);
            }

        }

        private void  processBankAccountStatement([In] BankAccountTable _bankAccountTable)
        {
            try
            {
                Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter("xppSource://Source/BRALERIXIsabelConnector\\AxClass_DLWICBankCodaImportService.xpp", "Dynamics.AX.Application.DLWICBankCodaImportService::processBankAccountStatement", 103u);
                if (processBankStatementsAfterImport != NoYes.NoYes_Yes)
                {
                    return;
                }
                BankCodaAccountStatement  bankCodaAccountStatement;
                Args  args;
                bankCodaAccountStatement = new BankCodaAccountStatement();
                bankCodaAccountStatement.Find(bankCodaAccountStatement.__tablehandle());
                bankCodaAccountStatement.FirstOnly();
                PredefinedFunctions.Where(PredefinedFunctions.newBinNode(PredefinedFunctions.newFieldExpr(bankCodaAccountStatement, BankCodaAccountStatement.__k_AccountId_ID), new valueNode(_bankAccountTable.AccountID), BinOp.Equal), bankCodaAccountStatement);
                FieldList  fieldList;
                fieldList = new FieldList();
                fieldList.Add(PredefinedFunctions.Fieldname2id(bankCodaAccountStatement.__tablehandle(), "CreatedDateTime"), 0);
                bankCodaAccountStatement.Order(fieldList);
                bankCodaAccountStatement.EndFind();
                if (TrueFalseHelper.TrueFalse(bankCodaAccountStatement))
                {
                    args = (Args) new Args().VerifyKernelClass();
                    args.@record(bankCodaAccountStatement);
                    BankCodaProcessing.main(args);
                }
            }
            finally
            {
                Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit("xppSource://Source/BRALERIXIsabelConnector\\AxClass_DLWICBankCodaImportService.xpp", "Dynamics.AX.Application.DLWICBankCodaImportService::processBankAccountStatement", 103u);
            }
        
        }

        private Stack<int> getCallStack(string methodName)
        {
            if (callStacks == null)
            {
                callStacks = new Dictionary<string, Stack<int>>();
            }
            Stack<int> callStack;
            if (callStacks.TryGetValue(methodName, out callStack))
            {
                return callStack;
            }
            callStack = new Stack<int>();
            callStacks.Add(methodName, callStack);
            return callStack;
        }

        private void removeCallStack(string methodName)
        {
            callStacks.Remove(methodName);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        internal object __Extensions
        {
            get
            {
                return ExtensionClassDebugSupport.GetExtensionsOnObject(typeof(DLWICBankCodaImportService), this);
            }
        }
    }
}
