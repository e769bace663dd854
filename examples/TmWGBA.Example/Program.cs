/*
 * Runs ToWGBA.GetWGBATmpTableDT with the command-line arguments and prints each returned row as
 * one "column = value" line per field, with a blank line after each row.
 */
using System;
using System.Data;

namespace TmWGBA.Example
{
    // Arguments: transaction number (- for every transaction), year, group flag, end-level flag
    public class Program
    {
        public static void Main(string[] parArgs)
        {
            ToolsFun.MsDbFun.ConnString = "Data Source=127.0.0.1,14330;User ID=sa;Password=sa;Encrypt=false";
            // A "-" becomes a null transaction number. Fewer than four arguments, a year that is
            // not an integer or a flag other than true or false throws before any query runs.
            DataTable myDT = ToWGBA.GetWGBATmpTableDT(parArgs[0] == "-" ? null : parArgs[0], int.Parse(parArgs[1])
                , parArgs[2], bool.Parse(parArgs[3]));
            foreach (DataRow myRow in myDT.Rows)
            {
                foreach (DataColumn myColumn in myDT.Columns)
                {
                    Console.WriteLine(myColumn.ColumnName + " = " + myRow[myColumn]);
                }
                Console.WriteLine();
            }
        }
    }
}
