/*
 * Rule checks shared by all special-price order types, each a query by order ID against SPromoEx,
 * its Month, Day, Week and Time period tables, SPromoExCustomer, the goods tables or the
 * SPromoExProp name/value table. All queries go through GetTable, which binds @SPromoID and @Value
 * as strings and returns a DataTable. The checks take the caller's DataAccess, so several can
 * share one connection when it has ManualConnection set; the public GetPropValue overload makes
 * its own.
 */
using System;
using System.Data;
using Dorvitec.DB;
using Torvoza.Core;

namespace Dorvitec.Business.SPromoEx
{
    /// <summary>
    /// <para>各类特价单共用的规则。</para>
    /// </summary>
    public class SPromoEx
    {
        /// <summary>
        /// 取得特价单属性值, 没有时返回 null。
        /// </summary>
        /// <param name="spromoID">特价单ID。</param>
        /// <param name="name">属性名。</param>
        public static object GetPropValue(string spromoID, string name)
        {
            return GetPropValue(new DataAccess(), spromoID, name);
        }

        /// <summary>
        /// 检查会员是否不打折(属性 VipNotDiscount 为 1)。
        /// </summary>
        public static bool CheckVipNotDiscount(DataAccess dataAccess, string spromoID)
        {
            // A missing property or any value other than "1" gives false.
            return ConvertService.ConvertToString(GetPropValue(dataAccess, spromoID, "VipNotDiscount")) == "1";
        }

        /// <summary>
        /// 检查会员是否不积分(属性 VipNotIntegral 为 1)。
        /// </summary>
        public static bool CheckVipNotIntegral(DataAccess dataAccess, string spromoID)
        {
            return ConvertService.ConvertToString(GetPropValue(dataAccess, spromoID, "VipNotIntegral")) == "1";
        }

        /// <summary>
        /// 检查日期是否在有效期内。有周期(月、日、星期、时段)记录时 dateType 为 2, 每类记录须有一条与日期匹配; 否则为 1。
        /// </summary>
        /// <param name="date">日期(含时间)。</param>
        /// <param name="dateType">有效期类型(1:指定日期 2:周期)。</param>
        public static bool CheckDate(DataAccess dataAccess, string spromoID, DateTime date, ref int dateType)
        {
            // Set to 1 first and raised to 2 once any period table has rows, even if the date then
            // fails that table, so false can come with either type.
            dateType = 1;
            DataTable dt = GetTable(dataAccess, "SELECT TakeEffectDate,LapseDate FROM SPromoEx WHERE SPromoID=@SPromoID", spromoID, string.Empty);
            // Only the date part is compared, so both end days are inclusive; an unknown order ID
            // gives false.
            if (dt.Rows.Count == 0 || date.Date < ConvertService.ConvertToDateTime(dt.Rows[0]["TakeEffectDate"]).Date
                || date.Date > ConvertService.ConvertToDateTime(dt.Rows[0]["LapseDate"]).Date)
                return false;

            string[] periods = new string[] { "Month", "Day", "Week", "Time" };
            // Three values for four periods: Month, Day and Week match these integers, with Monday
            // 1 and Sunday 7, while Time has no entry and is matched by range below; for
            // 2026-12-12, a Saturday, they are 12, 12 and 6.
            int[] values = new int[] { date.Month, date.Day, date.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)date.DayOfWeek };
            for (int i = 0; i < periods.Length; i++)
            {
                // The table name is built from the period, e.g. SPromoExWeek, whose value column
                // is named Week.
                DataTable dtPeriod = GetTable(dataAccess, string.Format("SELECT * FROM SPromoEx{0} WHERE SPromoID=@SPromoID", periods[i]), spromoID, string.Empty);
                if (dtPeriod.Rows.Count == 0)
                    continue;
                dateType = 2;
                bool exists = false;
                foreach (DataRow dr in dtPeriod.Rows)
                {
                    // A time range matches with both ends inclusive on time of day only, so one
                    // whose StartTime is later than its EndTime matches nothing.
                    if (i < values.Length)
                        exists = exists || ConvertService.ConvertToInt(dr[periods[i]]) == values[i];
                    else
                        exists = exists || (date.TimeOfDay >= ConvertService.ConvertToDateTime(dr["StartTime"]).TimeOfDay
                            && date.TimeOfDay <= ConvertService.ConvertToDateTime(dr["EndTime"]).TimeOfDay);
                }
                if (!exists)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 检查特价单是否适用于客户。
        /// </summary>
        public static bool CheckCustomer(DataAccess dataAccess, string spromoID, string customerID)
        {
            // An order with no customer rows gives false here.
            return GetTable(dataAccess, "SELECT 0 FROM SPromoExCustomer WHERE SPromoID=@SPromoID AND Customer_ID=@Value", spromoID, customerID).Rows.Count >= 1;
        }

        /// <summary>
        /// 检查特价单是否有{条件商品}(condition 为 true)或{商品}记录。
        /// </summary>
        public static bool ExistsGoodsRecord(DataAccess dataAccess, string spromoID, bool condition)
        {
            string sqlCmd = string.Format("SELECT 0 FROM {0} WHERE SPromoID=@SPromoID", condition ? "SPromoExGoodsCondition" : "SPromoExGoods");
            return GetTable(dataAccess, sqlCmd, spromoID, string.Empty).Rows.Count >= 1;
        }

        private static object GetPropValue(DataAccess dataAccess, string spromoID, string name)
        {
            DataTable dt = GetTable(dataAccess, "SELECT Value FROM SPromoExProp WHERE SPromoID=@SPromoID AND Name=@Value", spromoID, name);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
        }

        /// <summary>
        /// 按特价单ID(@SPromoID)及一个值(@Value)查询。
        /// </summary>
        private static DataTable GetTable(DataAccess dataAccess, string sqlCmd, string spromoID, string value)
        {
            // Both are bound even when the SQL has no @Value, which then gets an empty string.
            IDataParameter[] parms = new IDataParameter[]
            {
                dataAccess.AddParameter("@SPromoID",DataAccess.DataType.CharType),
                dataAccess.AddParameter("@Value",DataAccess.DataType.CharType)
            };
            parms[0].Value = spromoID;
            parms[1].Value = value;

            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
            commandStruct.CommandText = sqlCmd;
            commandStruct.Parameters = parms;
            commandStruct.CommandType = CommandType.Text;

            return dataAccess.ExecuteQueryDataTable(commandStruct);
        }
    }
}
