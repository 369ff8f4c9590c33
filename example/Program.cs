/*
 * Creates a fresh database file in the temp folder, runs Schema.sql from the program folder and
 * then the data script named by the first argument, and prints the rows that
 * SPromoEx7.GetGoodsRetailPrice returns for the given date, customer, goods and optional fifth
 * argument (empty when left out) as name=value pairs.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using Dorvitec.Business;
using Dorvitec.DB;
using SqlServer;

namespace Example
{
    /// <summary>
    /// 示例: 宿主程序的部分。用法: data.sql 日期 客户 货品 [会员号]
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            // Both settings are static and must be set before any DataAccess runs a command,
            // because Execute reads them when it opens a connection.
            DataAccess.ProviderFactory = SqlServerStandIn.Instance;
            DataAccess.ConnectionString = "Data Source=" + file;
            DataAccess dataAccess = new DataAccess();
            dataAccess.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
            dataAccess.ExecuteNonQuery(File.ReadAllText(args[0]));

            DateTime date = DateTime.Parse(args[1], CultureInfo.InvariantCulture);
            DataTable dt = SPromoEx7.GetGoodsRetailPrice(date, args[2], args[3], args.Length > 4 ? args[4] : string.Empty);
            foreach (DataRow dr in dt.Rows)
            {
                foreach (DataColumn dc in dt.Columns)
                    Console.Write("{0}={1} ", dc.ColumnName, dr[dc]);
                Console.WriteLine();
            }
            if (dt.Rows.Count == 0)
                Console.WriteLine("No special price for goods {0} on {1:yyyy-MM-dd}.", args[3], date);
            File.Delete(file);
        }
    }
}
