/*
 * Looks up a bank account by IBAN across the rows of every company, not only the current one.
 */
using Microsoft.Dynamics.Ax.Xpp;

namespace Dynamics.AX.Application
{
    /// <summary>
    /// Extension of table BankAccountTable.
    /// </summary>
    public static class DLWICBankAccountTableTable_Extension
    {
        /// <summary>
        /// The bank account whose IBAN matches, in any company.
        /// </summary>
        public static BankAccountTable DLWICFindIbanCrossCompany(string _iban)
        {
            BankAccountTable bankAccountTable = new BankAccountTable();
            bankAccountTable.Find(bankAccountTable.__tablehandle());
            bankAccountTable.CrossCompany();
            bankAccountTable.FirstOnly();
            // The match is exact. With no match the buffer comes back empty (RecId 0). If several
            // companies hold the IBAN, FirstOnly keeps one of them in no set order.
            PredefinedFunctions.Where(PredefinedFunctions.newBinNode(PredefinedFunctions.newFieldExpr(bankAccountTable, BankAccountTable.__k_IBAN_ID), new valueNode(_iban), BinOp.Equal), bankAccountTable);
            bankAccountTable.EndFind();
            return bankAccountTable;
        }
    }
}
