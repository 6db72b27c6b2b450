// Example host: does the ERP host's part and no more. It loads the tables from a JSON file, sets
// the company, calls one of the project's entry points, prints the infolog and saves the tables.
//
//   DLWICExample --tables <file.json> --company <id> <command> [arguments]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dynamics.AX.Application;
using Microsoft.Dynamics.Ax.Xpp;
using Microsoft.Dynamics.Client.ServerForm.Contexts;

namespace DLWICExample
{
    public static class Program
    {
        private const string Usage = "usage: DLWICExample --tables <file.json> --company <id> <command> [arguments]\n"
            + "commands: import-coda [file] | import-reports [--process] | open-connection <request url> | list-reports [lastId]\n"
            + "          download-report <id> <out file> | upload-payment <file> | payment-status <id>";

        /// <summary>
        /// Exit codes are 0 on success, 1 when a command throws or a download fails, and 2 for a
        /// usage error. Every run that passes the usage check prints the infolog and saves the
        /// tables.
        /// </summary>
        public static int Main(string[] args)
        {
            List<string> rest = args.ToList();
            // Option takes each pair out of rest, so only the command and its arguments remain.
            // For example, --company usmf import-coda a.cod --tables t.json leaves [import-coda,
            // a.cod]. Without --company the company is dat.
            string tables = Option(rest, "--tables"), company = Option(rest, "--company") ?? "dat";
            // A --tables given as the last word has no value, so it counts as missing and the
            // usage is printed.
            if (tables == null || rest.Count == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            // A table file that does not exist yet starts as an empty store and is written at the
            // end.
            TableStore.Load(System.IO.File.Exists(tables) ? System.IO.File.ReadAllText(tables) : "{}");
            // Must come before any command, since table selects keep only rows of the session
            // company unless they are cross-company.
            XppSession.Reset(company);
            int exitCode = 0;
            try
            {
                exitCode = Run(rest[0], rest.Skip(1).ToArray());
            }
            catch (System.Exception e)
            {
                // For an AggregateException only the first inner exception's message is shown.
                Console.WriteLine("Exception: " + (e is AggregateException && e.InnerException != null ? e.InnerException.Message : e.Message));
                exitCode = 1;
            }
            // Printed after a failure too, so errors logged before the exception still reach the
            // console.
            foreach (object[] message in XppSession.Infolog)
            {
                Console.WriteLine((InfologLevel)(int)message[0] + ": " + ((string)message[1]).Replace("\t", " > "));
            }
            // Saved whether or not the command failed, so rows written before an exception
            // persist. The file is overwritten.
            System.IO.File.WriteAllText(tables, TableStore.Save());
            return exitCode;
        }

        private static string Option(List<string> args, string name)
        {
            int index = args.IndexOf(name);
            // Only the first occurrence counts. A name with no value after it returns null and
            // stays in the list.
            if (index < 0 || index + 1 >= args.Count) return null;
            string value = args[index + 1];
            args.RemoveRange(index, 2);
            return value;
        }

        private static int Run(string command, string[] args)
        {
            switch (command)
            {
                case "import-coda":
                    // With no file argument the path stays null, and GetFileFromUser then returns
                    // null, as when the user picks nothing.
                    Dynamics.AX.Application.File.UploadedFilePath = args.Length > 0 ? Path.GetFullPath(args[0]) : null;
                    DLWICProcessCodaFile.main(new Args());
                    return 0;
                case "import-reports":
                    DLWICBankCodaImportDataContract contract = new DLWICBankCodaImportDataContract();
                    // --process may stand anywhere among the arguments.
                    contract.parmProcessBankStatementsAfterImport(args.Contains("--process") ? NoYes.NoYes_Yes : NoYes.NoYes_No);
                    new DLWICBankCodaImportService().process(contract);
                    return 0;
                // The when guards send a wrong argument count to the default branch: usage and
                // exit 2.
                case "open-connection" when args.Length == 1:
                    // URLUtility.getUrl returns this address while the form runs.
                    SessionContext.Current.RequestUrl = new Uri(args[0]);
                    Dynamics.AX.Application.Forms.DLWICConnection form = new Dynamics.AX.Application.Forms.DLWICConnection();
                    form.init();
                    form.run();
                    // After run the data source is on the record the form settled on. RecId 0
                    // means an empty buffer, with no row behind it.
                    Common record = form.DLWICConnection_ds.cursor();
                    Console.WriteLine(record.RecId == 0 ? "Form DLWICConnection: no record"
                        : "Form DLWICConnection positioned on " + record.getFieldValue("ConnectionId") + " (client id " + record.getFieldValue("ClientId") + ")");
                    return 0;
                case "list-reports":
                    // An empty lastId is passed when none is given. Each report array is printed
                    // as one tab-separated line.
                    foreach (object[] report in DLWICConnector.construct().getAccountReportList(args.Length > 0 ? args[0] : ""))
                    {
                        Console.WriteLine(string.Join("\t", report));
                    }
                    return 0;
                case "download-report" when args.Length == 2:
                    // The output file is created, or emptied, before the download, and it stays
                    // when the download returns false.
                    using (FileStream stream = System.IO.File.Create(args[1]))
                    {
                        if (!DLWICConnector.construct().getAccountReport(args[0], stream))
                        {
                            Console.WriteLine("Report " + args[0] + " not downloaded");
                            return 1;
                        }
                    }
                    Console.WriteLine("Report " + args[0] + " written to " + args[1]);
                    return 0;
                case "upload-payment" when args.Length == 1:
                    using (FileStream stream = System.IO.File.OpenRead(args[0]))
                    {
                        object[] request = DLWICConnector.construct().uploadPayment(stream, Path.GetFileName(args[0]));
                        Console.WriteLine("Payment request " + request[0] + ": " + request[1]);
                    }
                    return 0;
                case "payment-status" when args.Length == 1:
                    Console.WriteLine("Payment request " + args[0] + ": " + DLWICConnector.construct().getPaymentStatus(args[0]));
                    return 0;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }
    }
}
