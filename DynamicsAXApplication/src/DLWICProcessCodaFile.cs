/*
 * Uploaded CODA text is split into single-account statements, each of which is imported or
 * rejected. main asks the user for a file and passes the upload result to run, which reports a
 * missing file or hands it to processConsolidatedCoda. That method reads the file line by line and
 * collects each group of lines that opens with a type-0 record and closes with a type-9 record,
 * taking the account number, statement number and date from the lines in between. Each finished
 * group goes to writeCodaFile, which copies the lines into a memory stream, finds the bank
 * account, switches to that account's company, checks for an earlier import and then imports the
 * stream. main and run can each be wrapped by a chain of handlers registered in the nested helper
 * class, and each chain's position is kept in a session-level stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Dynamics.Ax.Xpp;

namespace Dynamics.AX.Application
{
    /// <summary>
    /// <para>
    /// Classe DLWICProcessCodaFile
    /// </para>
    /// </summary>
    
    [Microsoft.Dynamics.Ax.Xpp.CompilerTypeAttribute(Microsoft.Dynamics.Ax.Xpp.CompilerElementType.@Class)]
    public partial class DLWICProcessCodaFile : Microsoft.Dynamics.Ax.Xpp.XppObjectBase
    { 
        /// <summary>
        /// Class id resolved by name in the static constructor and returned by handle.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static readonly int __k_DLWICProcessCodaFileId;
        
        /// <summary>
        /// Hooks on main: a pre handler runs before the body and may swap the Args it receives, and
        /// a post handler runs only after the body returns without an exception.
        /// </summary>
        public static Microsoft.Dynamics.Ax.Xpp.XppPrePostDelegate mainPreHandler;
        public static Microsoft.Dynamics.Ax.Xpp.XppPrePostDelegate mainPostHandler;
        /// <summary>
        /// Same pre and post hooks for run; here the pre handler may swap the uploaded file object.
        /// </summary>
        public static Microsoft.Dynamics.Ax.Xpp.XppPrePostDelegate runPreHandler;
        public static Microsoft.Dynamics.Ax.Xpp.XppPrePostDelegate runPostHandler;
        
        public override Int32 handle()
        {
            return __k_DLWICProcessCodaFileId;
        }
        /// <summary>
        /// Runs mainImplementation directly when no chain handlers are registered. Otherwise it
        /// pushes index 0 onto the session stack and lets nextMain call each handler in list order
        /// until the list runs out and the real body runs.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void main([System.Runtime.InteropServices.In()]Args _args)
        {
            if (DLWICProcessCodaFileCoCHelper.mainList.Count <= 0)
            {
                mainImplementation(_args);
                return;
            }
            try
            {
                // The stack is created on first use, so a nested call to main pushes its own frame
                // instead of resetting an outer chain that is still running.
                if (global::Dynamics.AX.Application.DLWICProcessCodaFile.getMainChainStack() == null)
                {
                    global::Dynamics.AX.Application.DLWICProcessCodaFile.setMainChainStack(new System.Collections.Generic.Stack<int>());
                }
                global::Dynamics.AX.Application.DLWICProcessCodaFile.getMainChainStack().Push(0);
                DLWICProcessCodaFileCoCHelper.nextMain(null, _args);
            }
            finally
            {
                // Pops this call's frame even if a handler throws, and clears the session entry
                // once the last frame is gone so no stale chain state remains.
                global::Dynamics.AX.Application.DLWICProcessCodaFile.getMainChainStack().Pop();
                if (global::Dynamics.AX.Application.DLWICProcessCodaFile.getMainChainStack().Count <= 0)
                {
                    global::Dynamics.AX.Application.DLWICProcessCodaFile.setMainChainStack(null);
                }
            }
        }
        
        /// <summary>
        /// Body of main, with the upload and processing surrounded by trace and publisher-scope
        /// bookkeeping.
        /// </summary>
        public static void mainImplementation(
            [System.Runtime.InteropServices.In()]
            Args _args)
        {
            bool inPublisherScope = false;
            Microsoft.Dynamics.Ax.Xpp.XppPrePostArgs prePostArgs = default(Microsoft.Dynamics.Ax.Xpp.XppPrePostArgs);
            try
            {
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::main", 10);
                inPublisherScope = Microsoft.Dynamics.Ax.Xpp.ManagedSessionState.EnterPublisherScope(@"class:DLWICProcessCodaFile.main", 1, @"ixsalio");
                
                // The argument bag is created only when a handler exists, and the post step reuses
                // the bag the pre step built.
                if (mainPreHandler != null || mainPostHandler != null)
                {
                    prePostArgs = new Microsoft.Dynamics.Ax.Xpp.XppPrePostArgs(null);
                    if (mainPreHandler != null)
                    {
                        prePostArgs.addArg("_args", _args);
                        mainPreHandler(prePostArgs);
                        // The pre handler can replace the argument, so the value read back here is
                        // the one used from now on.
                        _args = (Args)prePostArgs.getArg("_args");
                    }
                }


                // The "as" cast gives null when the upload returns a result of another type, and
                // run then reports that no file was received.
                FileUploadTemporaryStorageResult file = File.GetFileFromUser() as FileUploadTemporaryStorageResult;

                run(file);
                
                
                // Skipped when run throws, because it sits inside the try and not in the finally
                // block.
                if (mainPostHandler != null)
                {
                    prePostArgs.setArg("_args", _args);
                    prePostArgs.setCalledWhen(XppEventHandlerCalledWhen.Post);
                    mainPostHandler(prePostArgs);
                }
            }
            finally
            {
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::main", 10);
                // Leaves the publisher scope only when it was entered, so a failure before entry
                // does not unbalance the scope.
                if (inPublisherScope)
                {
                    Microsoft.Dynamics.Ax.Xpp.ManagedSessionState.LeavePublisherScope(@"class:DLWICProcessCodaFile.main", 1, @"ixsalio");
                }
            }
        }
        /// <summary>
        /// Chain wrapper for run, built the same way as main but with its own handler list and its
        /// own session stack.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void run([System.Runtime.InteropServices.In()]FileUploadTemporaryStorageResult _file)
        {
            if (DLWICProcessCodaFileCoCHelper.runList.Count <= 0)
            {
                runImplementation(_file);
                return;
            }
            try
            {
                if (global::Dynamics.AX.Application.DLWICProcessCodaFile.getRunChainStack() == null)
                {
                    global::Dynamics.AX.Application.DLWICProcessCodaFile.setRunChainStack(new System.Collections.Generic.Stack<int>());
                }
                global::Dynamics.AX.Application.DLWICProcessCodaFile.getRunChainStack().Push(0);
                DLWICProcessCodaFileCoCHelper.nextRun(null, _file);
            }
            finally
            {
                global::Dynamics.AX.Application.DLWICProcessCodaFile.getRunChainStack().Pop();
                if (global::Dynamics.AX.Application.DLWICProcessCodaFile.getRunChainStack().Count <= 0)
                {
                    global::Dynamics.AX.Application.DLWICProcessCodaFile.setRunChainStack(null);
                }
            }
        }
        
        /// <summary>
        /// Body of run: it sets a message prefix and sends a non-null file on to processing.
        /// </summary>
        public static void runImplementation(
            [System.Runtime.InteropServices.In()]
            FileUploadTemporaryStorageResult _file)
        {
            // The guard holds any message prefixes pushed in this method, and disposing it removes
            // them again.
            Microsoft.Dynamics.Ax.Xpp.SetPrefixGuard prefixGuard = Microsoft.Dynamics.Ax.Xpp.SetPrefixGuard.CreateSetPrefixGuard();
            bool inPublisherScope = default(bool);
            Microsoft.Dynamics.Ax.Xpp.XppPrePostArgs prePostArgs = default(Microsoft.Dynamics.Ax.Xpp.XppPrePostArgs);
            try
            {
                inPublisherScope = false;
                try
                {
                    Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::run", 23);
                    inPublisherScope = Microsoft.Dynamics.Ax.Xpp.ManagedSessionState.EnterPublisherScope(@"class:DLWICProcessCodaFile.run", 1, @"ixsalio");
                    
                    if (runPreHandler != null || runPostHandler != null)
                    {
                        prePostArgs = new Microsoft.Dynamics.Ax.Xpp.XppPrePostArgs(null);
                        if (runPreHandler != null)
                        {
                            prePostArgs.addArg("_file", _file);
                            runPreHandler(prePostArgs);
                            _file = (FileUploadTemporaryStorageResult)prePostArgs.getArg("_file");
                        }
                    }
                    
                    
                    // All messages raised while the file is processed, including those from
                    // writeCodaFile, are grouped under this label prefix.
                    prefixGuard.PushPrefix(Microsoft.Dynamics.Ax.Xpp.LabelHelper.GetLabel("DLWIC", "DLWIC00090"));
                    // A null upload result counts as false, so the error branch is taken when the
                    // user sent no file.
                    if (Microsoft.Dynamics.Ax.Xpp.TrueFalseHelper.TrueFalse(_file))
                    {
                        processConsolidatedCoda(_file);
                    }
                    else
                    {
                        Global.error(Microsoft.Dynamics.Ax.Xpp.LabelHelper.GetLabel("DLWIC", "DLWIC00095"));
                    }
                }
                finally
                {
                    prefixGuard.Dispose();
                }
                
                // The post handler runs after the prefix has been removed, so its messages are not
                // grouped under the label.
                if (runPostHandler != null)
                {
                    prePostArgs.setArg("_file", _file);
                    prePostArgs.setCalledWhen(XppEventHandlerCalledWhen.Post);
                    runPostHandler(prePostArgs);
                }
            }
            finally
            {
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::run", 23);
                if (inPublisherScope)
                {
                    Microsoft.Dynamics.Ax.Xpp.ManagedSessionState.LeavePublisherScope(@"class:DLWICProcessCodaFile.run", 1, @"ixsalio");
                }
            }
        }
        /// <summary>
        /// Splits the text into statements. Each type-0 record starts a new line list, and each
        /// type-9 record sends the list gathered so far to writeCodaFile, together with the latest
        /// account number, statement number and date.
        /// </summary>
        private static void processConsolidatedCoda([System.Runtime.InteropServices.In()]FileUploadTemporaryStorageResult _file)
        {
            StreamReader sr = null;
            try
            {
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::processConsolidatedCoda", 77);
                // CLR interop permission is asserted while the .NET StreamReader is used and is
                // reverted after the reader is closed, also when a statement's import throws.
                InteropPermission perm = (InteropPermission)new InteropPermission(InteropKind.ClrInterop).VerifyKernelClass();
                perm.assert();

                
                sr = new StreamReader(_file.openResult());
                // Priming read; the loop then reads the next line at its end, so each line is
                // handled exactly once.
                string line = sr.ReadLine();
                string codaRecord = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.GetNullString();
                // A list exists even before the first type-0 record, so any lines before it are
                // collected into this first list.
                Microsoft.Dynamics.Ax.Xpp.List codaFile = new Microsoft.Dynamics.Ax.Xpp.List(Microsoft.Dynamics.Ax.Xpp.Types.String);
                string iban = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.GetNullString();
                string statementNumber = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.GetNullString();
                string statementDate = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.GetNullString();
                // Set by a type-1 record so that the next line, whatever its type, supplies the
                // statement date.
                bool takeDateFromNextLine = false;

                // ReadLine returns null at the end of the file, and both null and an empty string
                // end the loop. A blank line therefore stops reading, and any records after it are
                // ignored.
                while (Microsoft.Dynamics.Ax.Xpp.TrueFalseHelper.TrueFalse(string.IsNullOrEmpty(line)) == false)
                {
                    codaRecord = line;
                    
                    // Handled before the record type is checked, so the date comes from the line
                    // right after a type-1 record. For example, with records 0, 1, 2, 9 the date
                    // is read from the type-2 line.
                    if (takeDateFromNextLine)
                    {
                        // Six characters taken from position 116. The value stays in place until
                        // the next line that follows a type-1 record replaces it.
                        statementDate = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.Substr(codaRecord, 116, 6);
                        takeDateFromNextLine = false;
                    }                    
                    

                    // The first character of the line decides the record type, and only "0", "1"
                    // and "9" change the state here.
                    string codaRecordIdentificationNum = Microsoft.Dynamics.Ax.Xpp.EdtHelper.GetEdtStringTruncated(Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.Substr(codaRecord, 0, 1), @"char");
                    if (Microsoft.Dynamics.Ax.Xpp.EqualHelper.Equal(codaRecordIdentificationNum, @"0"))
                    {
                        // Starts a fresh list, so lines left over from the last group stay in the
                        // list that was already written.
                        codaFile = new Microsoft.Dynamics.Ax.Xpp.List(Microsoft.Dynamics.Ax.Xpp.Types.String);
                    }
                    if (Microsoft.Dynamics.Ax.Xpp.EqualHelper.Equal(codaRecordIdentificationNum, @"1"))
                    {
                        // Sixteen characters from position 6 are used as the IBAN, and three
                        // characters from position 126 are used as the statement number.
                        iban = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.Substr(codaRecord, 6, 16);
                        statementNumber = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.Substr(codaRecord, 126, 3);
                        takeDateFromNextLine = true;
                    }
                    // Every line is added, including the opening type-0 and closing type-9
                    // records, so the list holds the whole single-account statement.
                    codaFile.addEnd(codaRecord);
                    // The list is not cleared here. Any lines between this record and the next
                    // type-0 record are added to it but are never written.
                    if (Microsoft.Dynamics.Ax.Xpp.EqualHelper.Equal(codaRecordIdentificationNum, @"9"))
                    {
                        // Converts the six-character date with sequence 123, which means day, then
                        // month, then year, so a value shaped like ddmmyy becomes a date. The
                        // four-argument overload is called, so this date is kept and not nulled.
                        writeCodaFile(iban,
                            statementNumber,
                            codaFile,
                            Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.Str2Date(statementDate, 123));
                    }

                    line = sr.ReadLine();
                }
            }
            finally
            {
                // The reader is closed and the permission reverted on every exit from the loop.
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                }
                Microsoft.Dynamics.Ax.Xpp.CodeAccessPermission.revertAssert();
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::processConsolidatedCoda", 77);
            }
        }
        /// <summary>
        /// Writes one statement's lines to a memory stream and, when an account matches the IBAN,
        /// imports that stream in the account's company unless the same account, number and date
        /// are already recorded. When useDefaultDate is true, the date passed in is replaced with
        /// the null date.
        /// </summary>
        [Microsoft.Dynamics.Ax.Xpp.OptionalParameterGeneratedMethodAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private static void writeCodaFile(
            [System.Runtime.InteropServices.In()]
            string _iban,
            [System.Runtime.InteropServices.In()]
            string _statementNumber,
            [System.Runtime.InteropServices.In()]
            Microsoft.Dynamics.Ax.Xpp.List _lines,
            [System.Runtime.InteropServices.In()]
            Microsoft.Dynamics.Ax.Xpp.AxShared.Date _Date,
            [System.Runtime.InteropServices.In()]
            [System.Runtime.InteropServices.DefaultParameterValue(true)]
            bool useDefaultDate)
        {
            try
            {
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::writeCodaFile", 124);
                if (useDefaultDate)
                {
                    _Date = Global.dateNull();
                }
                

                // Holds the statement bytes for the import call, and is filled by the writer
                // below.
                System.IO.MemoryStream memStream = new System.IO.MemoryStream();
                System.IO.StreamWriter swriter = null;

                try
                {
                    swriter = new System.IO.StreamWriter(memStream);

                    Microsoft.Dynamics.Ax.Xpp.SetPrefixGuard prefixGuard = Microsoft.Dynamics.Ax.Xpp.SetPrefixGuard.CreateSetPrefixGuard();
                    try
                    {
                        // Interop permission covers only the stream writes and is reverted before
                        // any table access.
                        InteropPermission perm = (InteropPermission)new InteropPermission(InteropKind.ClrInterop).VerifyKernelClass();
                        perm.assert();
                        for (Microsoft.Dynamics.Ax.Xpp.ListIterator it = new Microsoft.Dynamics.Ax.Xpp.ListIterator(_lines); it.More(); it.Next())
                        {
                            swriter.WriteLine(it.Value());
                        }
                        // Flush pushes the buffered text into the memory stream, which would
                        // otherwise lack some or all of the lines when the import reads it.
                        swriter.Flush();
                        Microsoft.Dynamics.Ax.Xpp.CodeAccessPermission.revertAssert();
                        // Looks up the bank account by IBAN. A true result in the test below means
                        // a record was found.
                        BankAccountTable bankAccountTable = DLWICBankAccountTableTable_Extension.DLWICFindIbanCrossCompany(_iban);
                        // The name is used only as the message prefix, so errors about this
                        // statement show company, account and statement number.
                        string remoteFile = createFileName(bankAccountTable, _statementNumber);
                        prefixGuard.PushPrefix(remoteFile);
                        
                        if (Microsoft.Dynamics.Ax.Xpp.TrueFalseHelper.TrueFalse(bankAccountTable))
                        {
                            // Switches to the company that owns the account, so both the duplicate
                            // check and the import run against that company's data. Disposing the
                            // scope switches back.
                            System.IDisposable companyScope = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.changecompany(bankAccountTable.dataAreaId);
                            try
                            {
                                // Imports only when no statement with the same account, number and
                                // date exists. Otherwise the duplicate error is raised and this
                                // group is skipped.
                                if (isBankCodaStatementAlreadyImported(bankAccountTable, _statementNumber, _Date) == false)
                                {
                                    codaImportStatement(bankAccountTable, memStream);
                                }
                                else
                                {
                                    Global.error(Microsoft.Dynamics.Ax.Xpp.LabelHelper.GetLabel("DLWIC", "DLWIC00092"));
                                }
                            }
                            finally
                            {
                                companyScope.Dispose();
                            }
                        }
                        else
                        {
                            // The IBAN is inserted into the label text so the user can see which
                            // account could not be matched.
                            Global.error(Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.strfmt(Microsoft.Dynamics.Ax.Xpp.LabelHelper.GetLabel("DLWIC", "DLWIC00093"), _iban));
                        }
                    }
                    finally
                    {
                        prefixGuard.Dispose();
                    }
                }
                finally
                {
                    // Disposing the writer also closes the memory stream under it, which happens
                    // only after the import call has finished.
                    if (swriter != null) swriter.Dispose();
                }
            }
            finally
            {
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::writeCodaFile", 124);
            }
        }
        /// <summary>
        /// Overload used when no date is given: it forces the null date through useDefaultDate.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        private static void writeCodaFile(string _iban, string _statementNumber, Microsoft.Dynamics.Ax.Xpp.List _lines)
        {
            Microsoft.Dynamics.Ax.Xpp.AxShared.Date _Date = default(Microsoft.Dynamics.Ax.Xpp.AxShared.Date);
            writeCodaFile(_iban, _statementNumber, _lines, _Date, true);
        }

        /// <summary>
        /// Overload with an explicit date, which it passes through unchanged.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        private static void writeCodaFile(string _iban, string _statementNumber, Microsoft.Dynamics.Ax.Xpp.List _lines, Microsoft.Dynamics.Ax.Xpp.AxShared.Date _Date)
        {
            writeCodaFile(_iban, _statementNumber, _lines, _Date, false);
        }

        /// <summary>
        /// Imports one statement for the bank account with the CODA import mapping of the parameters.
        /// </summary>
        private static void codaImportStatement(BankAccountTable _bankAccountTable, System.IO.MemoryStream _stream)
        {
            DLWICImportCodaFileWithERFormatConfiguration.import(_bankAccountTable, DLWICParameters.find().CodaModelMappingId, _stream);
        }

        /// <summary>
        /// Builds "company_account_statement". For example, company C1, account ACC1 and statement
        /// 007 give "C1_ACC1_007".
        /// </summary>
        private static string createFileName(BankAccountTable _bankAccountTable, string _statementNum)
        {
            string retval;
            try
            {
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::createFileName", 170);
                retval = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.strfmt(@"%1_%2_%3", _bankAccountTable.dataAreaId, _bankAccountTable.AccountID, _statementNum);
                return retval;
            }
            finally
            {
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::createFileName", 170);
            }
        }

        /// <summary>
        /// True when a BankCodaAccountStatement row exists with the same account id, statement
        /// number and statement date. With useDefaultDate set, the date compared is the null date.
        /// </summary>
        [Microsoft.Dynamics.Ax.Xpp.OptionalParameterGeneratedMethodAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private static bool isBankCodaStatementAlreadyImported(
            [System.Runtime.InteropServices.In()]
            BankAccountTable _bankAccountTable,
            [System.Runtime.InteropServices.In()]
            string _statementNum,
            [System.Runtime.InteropServices.In()]
            Microsoft.Dynamics.Ax.Xpp.AxShared.Date _Date,
            [System.Runtime.InteropServices.In()]
            [System.Runtime.InteropServices.DefaultParameterValue(true)]
            bool useDefaultDate)
        {
            BankCodaAccountStatement bankCodaAccountStatement = null;
            bool retval;
            try
            {
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodEnter(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::isBankCodaStatementAlreadyImported", 187);
                if (useDefaultDate)
                {
                    _Date = Global.dateNull();
                }
                

                bankCodaAccountStatement = new BankCodaAccountStatement();
                // Cuts the statement number to the length of its field type, so the comparison
                // uses the same value the table can store.
                _statementNum = Microsoft.Dynamics.Ax.Xpp.EdtHelper.GetEdtStringTruncated(_statementNum, @"BankAccountStatementNum");
                bankCodaAccountStatement.Find(bankCodaAccountStatement.__tablehandle());
                

                Microsoft.Dynamics.Ax.Xpp.FieldList fieldList = new Microsoft.Dynamics.Ax.Xpp.FieldList();
                int recIdFieldId;

                // Only RecId is selected and only the first match is fetched, which is enough to
                // tell whether any row exists.
                recIdFieldId = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.Fieldname2id(bankCodaAccountStatement.__tablehandle(), @"RecId");
                fieldList.Add(recIdFieldId, 0);
                bankCodaAccountStatement.AggregationList(fieldList);

                bankCodaAccountStatement.FirstOnly();
                

                // The where clause matches the account id, the statement number and the date
                // against the stored fields.
                Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.Where(Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.newBinNode(Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.newBinNode(Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.newFieldExpr(bankCodaAccountStatement, BankCodaAccountStatement.__k_AccountId_ID), new Microsoft.Dynamics.Ax.Xpp.valueNode(_bankAccountTable.AccountID), Microsoft.Dynamics.Ax.Xpp.BinOp.Equal), Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.newBinNode(Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.newBinNode(Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.newFieldExpr(bankCodaAccountStatement, BankCodaAccountStatement.__k_AccountStatementNum_ID), new Microsoft.Dynamics.Ax.Xpp.valueNode(_statementNum), Microsoft.Dynamics.Ax.Xpp.BinOp.Equal), Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.newBinNode(Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.newFieldExpr(bankCodaAccountStatement, BankCodaAccountStatement.__k_AccountStatementDate_ID), new Microsoft.Dynamics.Ax.Xpp.valueNode(_Date), Microsoft.Dynamics.Ax.Xpp.BinOp.Equal), Microsoft.Dynamics.Ax.Xpp.BinOp.LogicalAnd), Microsoft.Dynamics.Ax.Xpp.BinOp.LogicalAnd), bankCodaAccountStatement);
                bankCodaAccountStatement.EndFind();
                // RecId is zero when nothing was found, which counts as false, and any found row
                // gives true.
                retval = Microsoft.Dynamics.Ax.Xpp.TrueFalseHelper.TrueFalse(bankCodaAccountStatement.RecId);
                return retval;
            }
            finally
            {
                Microsoft.Dynamics.AX.XppExecutionTraces.Microsoft_Dynamics_AX_XppExecutionTraces.WriteEventXppMethodExit(@"xppSource://Source/BRALERIXIsabelConnector\AxClass_DLWICProcessCodaFile.xpp", @"Dynamics.AX.Application.DLWICProcessCodaFile::isBankCodaStatementAlreadyImported", 187);
                // The table buffer is released in the finally block whether the lookup succeeds or
                // throws.
                if (bankCodaAccountStatement != null) bankCodaAccountStatement.dispose();
            }
        }
        /// <summary>
        /// Overload without a date, which compares against the null date.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        private static bool isBankCodaStatementAlreadyImported(BankAccountTable _bankAccountTable, string _statementNum)
        {
            Microsoft.Dynamics.Ax.Xpp.AxShared.Date _Date = default(Microsoft.Dynamics.Ax.Xpp.AxShared.Date);
            return isBankCodaStatementAlreadyImported(_bankAccountTable, _statementNum, _Date, true);
        }

        /// <summary>
        /// Overload with an explicit date, which compares against that date.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        private static bool isBankCodaStatementAlreadyImported(BankAccountTable _bankAccountTable, string _statementNum, Microsoft.Dynamics.Ax.Xpp.AxShared.Date _Date)
        {
            return isBankCodaStatementAlreadyImported(_bankAccountTable, _statementNum, _Date, false);
        }

        /// <summary>
        /// Debugger-only view listing the extensions attached to this instance.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
        internal object __Extensions
        {
            get
            {
                return Microsoft.Dynamics.Ax.Xpp.ExtensionClassDebugSupport.GetExtensionsOnObject(typeof(DLWICProcessCodaFile), this);
            }
        }
        
        #region Delegate Declarations
        /// <summary>
        /// Signatures that chain handlers for main and run must match to be added to the helper
        /// lists.
        /// </summary>
        public delegate void main_Delegate(Args p0);
        public delegate void run_Delegate(FileUploadTemporaryStorageResult p0);
        #endregion
        
        #region CoC Event Handlers
        /// <summary>
        /// Holds the registered chain handlers and steps through them using the session stacks.
        /// </summary>
        public class DLWICProcessCodaFileCoCHelper
        {
            /// <summary>
            /// Handlers are called in list order, and an empty list lets main skip the chain
            /// entirely.
            /// </summary>
            public static List<main_Delegate> mainList = new System.Collections.Generic.List<main_Delegate>(4);
            [System.Diagnostics.DebuggerHidden]
            public static void nextMain(DLWICProcessCodaFile instance, Args arg0)
            {
                // Reads the current position from the top of the session stack. With no stack or
                // an empty stack, it falls straight through to the real body.
                System.Collections.Generic.Stack<int> indexStack = DLWICProcessCodaFile.getMainChainStack();
                if (indexStack != null && mainList != null && indexStack.Count != 0)
                {
                    int index;
                    // The index on top of the stack points at the next handler to call. Once it
                    // reaches the list count, the chain is finished.
                    if ((index = indexStack.Peek()) < mainList.Count)
                    {
                        main_Delegate nextHandler = mainList[index];
                        indexStack.Pop();
                        // The index is increased before the handler is called, so when that
                        // handler calls next, the following handler or the body runs instead of
                        // the same handler again. With two handlers, the indices go 0, then 1,
                        // then 2, and 2 reaches the body.
                        indexStack.Push(index + 1); nextHandler(arg0);
                        return;
                    }
                }
                // Reached when every handler has run, or when there is no chain state at all.
                DLWICProcessCodaFile.mainImplementation(arg0);
            }
    
            /// <summary>
            /// Handlers for run, walked the same way by nextRun using the run stack.
            /// </summary>
            public static List<run_Delegate> runList = new System.Collections.Generic.List<run_Delegate>(4);
            [System.Diagnostics.DebuggerHidden]
            public static void nextRun(DLWICProcessCodaFile instance, FileUploadTemporaryStorageResult arg0)
            {
                System.Collections.Generic.Stack<int> indexStack = DLWICProcessCodaFile.getRunChainStack();
                if (indexStack != null && runList != null && indexStack.Count != 0)
                {
                    int index;
                    if ((index = indexStack.Peek()) < runList.Count)
                    {
                        run_Delegate nextHandler = runList[index];
                        indexStack.Pop();
                        indexStack.Push(index + 1); nextHandler(arg0);
                        return;
                    }
                }
                DLWICProcessCodaFile.runImplementation(arg0);
            }
    
        }
        #endregion
        
        /// <summary>
        /// Per-instance table of stacks keyed by name, created on first request.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Stack<int>> namedStacks;
        /// <summary>
        /// Returns the stack stored under the name, creating and storing an empty one on first use,
        /// so the same name always gives the same stack object.
        /// </summary>
        private System.Collections.Generic.Stack<int> getNamedStack(string _name)
        {
            if (namedStacks == null)
            {
                namedStacks = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Stack<int>>();
            }
            System.Collections.Generic.Stack<int> val;
            if (namedStacks.TryGetValue(_name, out val))
            {
                return val;
            }
            val = new System.Collections.Generic.Stack<int>();
            namedStacks.Add(_name, val);
            return val;
        }

        /// <summary>
        /// Drops the named stack, so the next request for that name starts with an empty stack.
        /// </summary>
        private void removeNamedStack(string _name)
        {
            namedStacks.Remove(_name);
        }
        
        /// <summary>
        /// The main chain stack lives in session storage under a key made from this type and slot
        /// 1, so it is kept per user session and not in a plain static field. It returns null until
        /// setMainChainStack stores a stack.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2209")]
        public static System.Collections.Generic.Stack<int> getMainChainStack()
        {
            System.Object sessionObject;
            return (sessionObject = Microsoft.Dynamics.Ax.Xpp.XppSessionStaticVariableHelper.GetObjectInSession(Microsoft.Dynamics.Ax.Xpp.XppSessionStaticVariableHelper.GetKey((long)typeof(global::Dynamics.AX.Application.DLWICProcessCodaFile).TypeHandle.Value, 1))) == null ? null : (System.Collections.Generic.Stack<int>)sessionObject;
        }

        /// <summary>
        /// Storing null clears the slot, which main does when its last frame is popped.
        /// </summary>
        public static void setMainChainStack(System.Collections.Generic.Stack<int> val)
        {
            Microsoft.Dynamics.Ax.Xpp.XppSessionStaticVariableHelper.SetObjectInSession(Microsoft.Dynamics.Ax.Xpp.XppSessionStaticVariableHelper.GetKey((long)typeof(global::Dynamics.AX.Application.DLWICProcessCodaFile).TypeHandle.Value, 1), val);
        }

        /// <summary>
        /// Same storage as the main chain stack but in slot 2, so the main and run chains never
        /// share a stack.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2209")]
        public static System.Collections.Generic.Stack<int> getRunChainStack()
        {
            System.Object sessionObject;
            return (sessionObject = Microsoft.Dynamics.Ax.Xpp.XppSessionStaticVariableHelper.GetObjectInSession(Microsoft.Dynamics.Ax.Xpp.XppSessionStaticVariableHelper.GetKey((long)typeof(global::Dynamics.AX.Application.DLWICProcessCodaFile).TypeHandle.Value, 2))) == null ? null : (System.Collections.Generic.Stack<int>)sessionObject;
        }

        public static void setRunChainStack(System.Collections.Generic.Stack<int> val)
        {
            Microsoft.Dynamics.Ax.Xpp.XppSessionStaticVariableHelper.SetObjectInSession(Microsoft.Dynamics.Ax.Xpp.XppSessionStaticVariableHelper.GetKey((long)typeof(global::Dynamics.AX.Application.DLWICProcessCodaFile).TypeHandle.Value, 2), val);
        }


        /// <summary>
        /// It constructs an instance of this object
        /// </summary>
        
        [System.Diagnostics.DebuggerHidden()]
        public DLWICProcessCodaFile()
        {
        }

        /// <summary>
        /// Registers the type and resolves its class id once, before any member is used.
        /// </summary>
        static DLWICProcessCodaFile()
        {
            try
            {
                Microsoft.Dynamics.Ax.Xpp.ReflectionCallHelper.InitializeXppType("DLWICProcessCodaFile");
                global::Dynamics.AX.Application.DLWICProcessCodaFile.__k_DLWICProcessCodaFileId = Microsoft.Dynamics.Ax.Xpp.PredefinedFunctions.ClassName2Id("DLWICProcessCodaFile");
            }
            catch (System.Exception ex)
            {
                // Any failure while resolving the id is rethrown with the original exception as
                // the inner exception.
                throw new System.ApplicationException("InvalidObjectIDAssignment: No ID could be assigned by runtime", ex);
            }
        }


    }
}
