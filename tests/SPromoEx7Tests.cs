/*
 * Runs SPromoEx7 and SPromoEx.CheckDate against one SQLite database file that the static
 * constructor creates once and fills from Schema.sql and data.sql in the output folder. Where a
 * test passes a DataAccess it is a new one, so the commands it runs open and close their own
 * connection on that file. The expected order IDs, prices and flags depend on what data.sql stores
 * for the fixed dates used here.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using Dorvitec.Business;
using Dorvitec.DB;
using SqlServer;
using Xunit;

namespace Dorvitec.Business.Tests
{
    /// <summary>
    /// 零售特价单: 新建 SQLite 数据库, 执行 Schema.sql 及 data.sql 后, 按 POS 程序的方式调用。
    /// </summary>
    public class SPromoEx7Tests
    {
        /// <summary>
        /// 2026-12-10 is a Thursday and serves as the default sale date; the tests about periods
        /// use 2026-12-12, a Saturday.
        /// </summary>
        private static readonly DateTime Date = new DateTime(2026, 12, 10);

        /// <summary>
        /// Runs once before the first test in this class; the static provider settings it sets are
        /// shared by every DataAccess in the process.
        /// </summary>
        static SPromoEx7Tests()
        {
            DataAccess.ProviderFactory = SqlServerStandIn.Instance;
            DataAccess.ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            DataAccess dataAccess = new DataAccess();
            dataAccess.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
            dataAccess.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.sql")));
        }

        [Fact]
        public void GetGoodsRetailPrice_FixedPriceOrRoundedDiscountWithFlags()
        {
            DataRow fixedPrice = SPromoEx7.GetGoodsRetailPrice(Date, "C001", "G001", "V1").Rows[0];
            Assert.Equal("SP01", fixedPrice["SPromoID"]);
            Assert.Equal(88M, (decimal)fixedPrice["RetailPrice"]);
            // The flags are read as bool columns; RestoreDpPrice is true on the fixed-price row
            // and DBNull on the discount row below.
            Assert.True((bool)fixedPrice["VipNotDiscount"] && !(bool)fixedPrice["VipNotIntegral"] && (bool)fixedPrice["RestoreDpPrice"]);

            DataRow discount = SPromoEx7.GetGoodsRetailPrice(Date, "C001", "G002", "V1").Rows[0];
            Assert.Equal(50.9M, (decimal)discount["RetailPrice"]);
            Assert.True(!(bool)discount["VipNotDiscount"] && (bool)discount["VipNotIntegral"]);
            Assert.Equal(DBNull.Value, discount["RestoreDpPrice"]);

            Assert.Empty(SPromoEx7.GetGoodsRetailPrice(Date, "C001", "G009", "V1").Rows);
        }

        [Fact]
        public void GetGoodsRetailPrice_DatedOrderBeforePeriodsThenClosestToToday()
        {
            // Only the first row is checked, so this test relies on the order in which rows are
            // returned.
            DataTable dt = SPromoEx7.GetGoodsRetailPrice(new DateTime(2026, 12, 12), "C001", "G003", "V1");
            Assert.Equal("SP04", dt.Rows[0]["SPromoID"]);
            Assert.Equal(75M, (decimal)dt.Rows[0]["RetailPrice"]);
        }

        [Fact]
        public void GetGoodsDpPrice_TagPriceOfGoods()
        {
            Assert.Equal(59.9M, SPromoEx7.GetGoodsDpPrice("C001", "G002"));
        }

        [Fact]
        public void GetGoodsPriceTable_RowsForGoodsOrWholeGroup()
        {
            Assert.Equal(88M, Convert.ToDecimal(SPromoEx7.GetGoodsPriceTable(new DataAccess(), "SP01", 1, "G001").Rows[0]["UnitPrice"]));
            Assert.Empty(SPromoEx7.GetGoodsPriceTable(new DataAccess(), "SP01", 1, "G002").Rows);
            Assert.Single(SPromoEx7.GetGoodsPriceTable(new DataAccess(), "SP02", 1, "G002").Rows);
        }

        [Fact]
        public void GetSPromoExList_LeavesOutOrdersThatDoNotFit()
        {
            DataTable dt = SPromoEx7.GetSPromoExList(new DataAccess(), Date, "C001", "G001", "V1");
            Assert.Single(dt.Rows);
            Assert.Equal("SP01", dt.Rows[0]["SPromoID"]);
            // Integer columns arrive as Int64 from the SQLite provider, so the expected values are
            // written 1L and 2L.
            Assert.Equal(1L, dt.Rows[0]["spDateType"]);
            Assert.Equal(1L, dt.Rows[0]["GroupID"]);

            DataTable periods = SPromoEx7.GetSPromoExList(new DataAccess(), new DateTime(2026, 12, 12), "C001", "G003", "V1");
            Assert.Equal(2L, periods.Select("SPromoID='SP03'")[0]["spDateType"]);
        }

        [Fact]
        public void CheckConditionGoods_AllFieldsOfAGroupAndWhichGroup()
        {
            // Starts at -1 so the asserts show that the method itself sets the group; the same
            // variable is reused and overwritten by each call.
            int groupID = -1;
            Assert.True(SPromoEx7.CheckConditionGoods(new DataAccess(), "SP06", "G004", ref groupID));
            Assert.Equal(1, groupID);
            Assert.True(SPromoEx7.CheckConditionGoods(new DataAccess(), "SP06", "G005", ref groupID));
            Assert.Equal(2, groupID);
            Assert.False(SPromoEx7.CheckConditionGoods(new DataAccess(), "SP06", "G009", ref groupID));
        }

        [Theory]
        [InlineData("2026-12-12 10:00", true)]
        [InlineData("2026-09-12 10:00", false)]
        [InlineData("2026-12-19 10:00", false)]
        [InlineData("2027-12-12 10:00", false)]
        [InlineData("2026-12-12 20:00", false)]
        public void CheckDate_MonthDayWeekAndTimePeriods(string date, bool expected)
        {
            int dateType = 0;
            DateTime dateTime = DateTime.Parse(date, CultureInfo.InvariantCulture);
            Assert.Equal(expected, SPromoEx.SPromoEx.CheckDate(new DataAccess(), "SP07", dateTime, ref dateType));
            // dateType is expected to be 2 even for false results, which holds only when the date
            // passes the order's validity range and reaches the period tables.
            Assert.Equal(2, dateType);
        }
    }
}
