/*
 * Works out a goods item's retail price from type-7 special-price orders. GetGoodsRetailPrice asks
 * GetSPromoExList for posted, uncancelled type-7 orders. That method drops orders that fail the
 * date, customer or condition-goods checks, and records each survivor's date type and matching
 * condition group. GetGoodsRetailPrice then picks one order, reads its price rows through
 * GetGoodsPriceTable and, for discount rows, the DP price from GetGoodsDpPrice. GetSPromoExList
 * and CheckConditionGoods stage data in SQL Server global temporary tables named from new GUIDs,
 * turning ManualConnection on and then off again after Close in finally.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvitec.DB;
using Dorvitec.Business.SPromoEx;
using System.Data;
using Torvoza.Core;

namespace Dorvitec.Business
{
    /// <summary>
    /// <para>零售特价单(零售价格专用)。</para>
    /// </summary>
    public class SPromoEx7
    {
        /// <summary>
        /// 取得零售价。
        /// </summary>
        /// <param name="date">日期(计算有效期)。</param>
        /// <param name="customerID">客户(计算有效期)。</param>
        /// <param name="goodsNo">货品。</param>
        /// <param name="vip">会员号(计算与会员储值卡的优惠关系)。</param>
        public static DataTable GetGoodsRetailPrice(DateTime date, string customerID, string goodsNo, string vip)
        {
            // Convenience overload: a new DataAccess is made for each call and handed to the full
            // overload.
            DataAccess dataAccess = new DataAccess();
            return SPromoEx7.GetGoodsRetailPrice(dataAccess, date, customerID, goodsNo, vip);
        }

        /// <summary>
        /// 取得零售价。
        /// </summary>
        /// <param name="dataAccess">DataAccess。</param>
        /// <param name="date">日期(计算有效期)。</param>
        /// <param name="customerID">客户(计算有效期)。</param>
        /// <param name="goodsNo">货品。</param>
        /// <param name="vip">会员号(计算与会员储值卡的优惠关系)。</param>
        public static DataTable GetGoodsRetailPrice(DataAccess dataAccess, DateTime date, string customerID, string goodsNo, string vip)
        {
            // The result has at most one row. It stays empty when no order applies or when the
            // chosen order has no price row for this goods item.
            DataTable returnTable = new DataTable();
            returnTable.Columns.Add("SPromoID");
            returnTable.Columns.Add("RetailPrice", typeof(decimal));
            returnTable.Columns.Add("VipNotDiscount", typeof(bool));
            returnTable.Columns.Add("VipNotIntegral", typeof(bool));
            returnTable.Columns.Add("RestoreDpPrice", typeof(bool));

            DataTable dt = SPromoEx7.GetSPromoExList(dataAccess, date, customerID, goodsNo, vip);
            bool exists = dt.Rows.Count >= 1;
            DataView dv = dt.DefaultView;
            // Orders with a fixed date range (spDateType 1, written by CheckDate) take priority
            // over cycle-matched ones; when there are none, the filter is cleared so every
            // surviving order is eligible.
            dv.RowFilter = "spDateType=1";
            int processType = 2; // 特价处理类型(1:指定日期 2:周期)
            if (dv.Count == 0)
            {
                dv.RowFilter = "";
            }
            else
            {
                processType = 1;
            }
            
            if (exists)
            {
                string spromoID = string.Empty;
                int groupID = 0;
                if (processType == 1)
                {
                    // 取最接近今天(过去、将来都可以)的一条特价单
                    int diff = -1;
                    DateTime takeEffectDate = DateTime.MinValue;
                    foreach (DataRowView drv in dv)
                    {
                        DataRow dr = drv.Row;
                        DateTime dTakeEffectDate = Torvoza.Core.ConvertService.ConvertToDateTime(dr["TakeEffectDate"]);
                        int d = (DateTime.Today - dTakeEffectDate).Days;
                        // A diff of -1 means nothing is chosen yet, so the first row is always
                        // taken; after that a row replaces it only when its day count is smaller.
                        // Example: take-effect dates 10 and 3 days before today give d of 10 and
                        // 3, so the date 3 days back is kept.
                        if (!(diff > d || diff == -1))
                            continue;
                        diff = d;
                        takeEffectDate = dTakeEffectDate;
                    }
                    // Only orders sharing the chosen take-effect date stay in the view for the
                    // tie-break below.
                    dv.RowFilter = string.Format("spDateType=1 AND TakeEffectDate='{0}'", takeEffectDate);
                    diff = -1;
                    foreach (DataRowView drv in dv)
                    {
                        DataRow dr = drv.Row;
                        DateTime lapseDate = Torvoza.Core.ConvertService.ConvertToDateTime(dr["LapseDate"]);
                        int d = (lapseDate - DateTime.Today).Days;
                        // The same smallest-difference rule on LapseDate minus today keeps the
                        // order that lapses soonest; lapse dates 20 and 5 days ahead give d of 20
                        // and 5, so the 5-day order supplies SPromoID and GroupID.
                        if (!(diff > d || diff == -1))
                            continue;
                        spromoID = Torvoza.Core.ConvertService.ConvertToString(dr["SPromoID"]);
                        groupID = Torvoza.Core.ConvertService.ConvertToInt(dr["GroupID"]);
                        diff = d;
                    }
                }
                else
                {
                    // Cycle-type orders get no tie-break: the first row of the unfiltered view
                    // wins, in the order GetSPromoExList returned them.
                    spromoID = Torvoza.Core.ConvertService.ConvertToString(dv[0]["SPromoID"]);
                    groupID = Torvoza.Core.ConvertService.ConvertToInt(dv[0]["GroupID"]);
                }

                // GroupID comes from CheckConditionGoods through GetSPromoExList, so only the
                // price rows of the condition group this goods item matched are read.
                DataTable dtGoodsPrice = GetGoodsPriceTable(dataAccess, spromoID, groupID, goodsNo);
                if(dtGoodsPrice.Rows.Count == 0)
                {
                    return returnTable;
                }
                // The row is added to returnTable before RetailPrice is filled; writing to it
                // afterwards still changes the row held by the table.
                DataRow goodsPriceRow = returnTable.NewRow();
                goodsPriceRow["SPromoID"] = spromoID;
                goodsPriceRow["VipNotDiscount"] = SPromoEx.SPromoEx.CheckVipNotDiscount(dataAccess,spromoID);
                goodsPriceRow["VipNotIntegral"] = SPromoEx.SPromoEx.CheckVipNotIntegral(dataAccess,spromoID);
                // RestoreDpPrice is set only when the order defines the property: a stored "1"
                // gives true and any other value false, while a missing property leaves the column
                // DBNull.
                object obj = SPromoEx.SPromoEx.GetPropValue(spromoID, "RestoreDpPrice");
                if (obj != null && obj != DBNull.Value)
                    goodsPriceRow["RestoreDpPrice"] = obj.ToString() == "1";
                returnTable.Rows.Add(goodsPriceRow);
                // Only the first price row is used. The query has no ORDER BY, so when both an
                // all-goods row and a row naming this goods item exist, the database decides which
                // comes first.
                DataRow goodsPrice = dtGoodsPrice.Rows[0];
                bool isDiscount = Torvoza.Core.ConvertService.ConvertToBool(goodsPrice["IsDiscount"]);
                decimal unitPrice = 0.0M;
                if (isDiscount)
                {
                    // Discount rows scale the customer's DP price: a DP price of 200 and a
                    // Discount of 0.85 give 170. GetGoodsDpPrice opens its own DataAccess rather
                    // than using the one passed in.
                    decimal dpPrice = GetGoodsDpPrice(customerID, goodsNo);
                    unitPrice = dpPrice * Torvoza.Core.ConvertService.ConvertToDecimal(goodsPrice["Discount"]);
                }
                else
                {
                    unitPrice = Torvoza.Core.ConvertService.ConvertToDecimal(goodsPrice["UnitPrice"]);
                }
                // The order's retailPrice property holds the number of decimals to keep.
                int retailPriceDecimals = Torvoza.Core.ConvertService.ConvertToInt(SPromoEx.SPromoEx.GetPropValue(spromoID, "retailPrice"));
                // Banker's rounding sends halves to the even digit: 12.345 to 2 decimals gives
                // 12.34, and 12.355 gives 12.36.
                goodsPriceRow["RetailPrice"] = Math.Round(unitPrice, retailPriceDecimals, MidpointRounding.ToEven);
            }
            return returnTable;
        }

        /// <summary>
        /// 根据折扣率，获取DP价。
        /// </summary>
        /// <param name="customerID">客户。</param>
        /// <param name="goodsNo">货品。</param>
        /// <returns></returns>
        public static decimal GetGoodsDpPrice(string customerID, string goodsNo)
        {
            DataAccess dataAccess = new DataAccess();
            StringBuilder sqlCmd = new StringBuilder();

            // Reads DpPriceByRetail from the vGoodsDpPrice view for this customer and goods pair;
            // ExecuteScalar takes the first column of the first row, so if several rows match only
            // one is used.
            sqlCmd.AppendLine("SELECT DpPriceByRetail FROM vGoodsDpPrice");
            sqlCmd.AppendLine("WHERE Customer_ID=@Customer_ID AND Goods_No=@Goods_No");
            IDataParameter[] parms = new IDataParameter[]
            {
                dataAccess.AddParameter("@Customer_ID",DataAccess.DataType.CharType),
                dataAccess.AddParameter("@Goods_No",DataAccess.DataType.CharType)
            };
            parms[0].Value = customerID;
            parms[1].Value = goodsNo;

            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
            commandStruct.CommandText = sqlCmd.ToString();
            commandStruct.Parameters = parms;
            commandStruct.CommandType = CommandType.Text;

            return Torvoza.Core.ConvertService.ConvertToDecimal(dataAccess.ExecuteScalar(commandStruct));
        }

        /// <summary>
        /// 获取特价单中定义的货品价格表。
        /// </summary>
        /// <param name="dataAccess">DataAccess。</param>
        /// <param name="spromoID">特价单ID。</param>
        /// <param name="groupID">货品{GroupID}。</param>
        /// <param name="goodsNo">货品。</param>
        public static DataTable GetGoodsPriceTable(DataAccess dataAccess, string spromoID, int groupID, string goodsNo)
        {
            StringBuilder sqlCmd = new StringBuilder();

            // Rows with a null or empty Goods_No apply to every goods item in the group, so the
            // query returns both those rows and rows naming this goods item.
            sqlCmd.AppendLine("SELECT * FROM SPromoExSpType7");
            sqlCmd.AppendLine("WHERE SPromoID=@SPromoID AND GroupID=@GroupID");
            sqlCmd.AppendLine("AND (ISNULL(Goods_No,'')='' OR Goods_No=@Goods_No)");
            IDataParameter[] parms = new IDataParameter[]
            {
                dataAccess.AddParameter("@SPromoID",DataAccess.DataType.CharType),
                dataAccess.AddParameter("@GroupID",DataAccess.DataType.IntType),
                dataAccess.AddParameter("@Goods_No",DataAccess.DataType.CharType)
            };
            parms[0].Value = spromoID;
            parms[1].Value = groupID;
            parms[2].Value = goodsNo;

            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
            commandStruct.CommandText = sqlCmd.ToString();
            commandStruct.Parameters = parms;
            commandStruct.CommandType = CommandType.Text;

            return dataAccess.ExecuteQueryDataTable(commandStruct);
        }

        /// <summary>
        /// 过滤出适合于当前销售的零售特价单，零售特价单有效期分两种类型(1:明确指出比如5月1日到5月31日 2:匹配周期);
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="date"></param>
        /// <param name="customerID"></param>
        /// <param name="goodsNo"></param>
        /// <param name="vip"></param>
        public static DataTable GetSPromoExList(DataAccess dataAccess, DateTime date, string customerID, string goodsNo, string vip)
        {
            try
            {
                DateTime now = DateTime.Now;

                // Keeps the day of date but takes the hour, minute and second from the current
                // clock, dropping milliseconds, so a date passed at midnight is checked at the
                // current time of day.
                date = date.Date;
                date = date.AddHours(now.Hour);
                date = date.AddMinutes(now.Minute);
                date = date.AddSeconds(now.Second);

                // ManualConnection is turned on before the temporary-table statements and back off
                // after Close in finally; SQL Server drops a ## table once the session that made
                // it ends.
                dataAccess.ManualConnection = true;

                // A new GUID gives each call its own global temporary table name, so concurrent
                // calls do not share rows.
                string sqlView = "##" + Guid.NewGuid().ToString("N");
                // Every posted, uncancelled type-7 order is copied with a placeholder spDateType
                // of 1 and GroupID of 0; the loop below overwrites both for the rows it keeps.
                StringBuilder sqlCmd = new StringBuilder(string.Format(@"SELECT DISTINCT A.SPromoID,1 spDateType,A.TakeEffectDate,A.LapseDate,0 GroupID
                                INTO [{0}]
                                FROM SPromoEx A
                                WHERE A.Cancel=0 AND A.Posted=1 AND A.SPromoTypeID=7
                        ", sqlView));
                dataAccess.ExecuteNonQuery(sqlCmd.ToString());

                // If any candidate has an all-goods price row (empty Goods_No), every candidate is
                // returned; otherwise only candidates with a price row naming this goods item are
                // returned.
                sqlCmd = new StringBuilder(string.Format(@"
                            IF EXISTS(SELECT 0 FROM [{0}] A WHERE EXISTS(SELECT 0 FROM SPromoExSpType7 WHERE SPromoID=A.SPromoID AND (Goods_No IS NULL OR Goods_No='')))
                                SELECT * FROM [{0}]
                            ELSE
                                SELECT * FROM [{0}] A WHERE EXISTS(SELECT 0 FROM SPromoExSpType7 WHERE SPromoID=A.SPromoID AND Goods_No=@Goods_No)
                        ", sqlView));
                IDataParameter[] parms = new IDataParameter[]
                {
                    dataAccess.AddParameter("@Goods_No",DataAccess.DataType.CharType)
                };
                parms[0].Value = goodsNo;

                DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
                commandStruct.CommandText = sqlCmd.ToString();
                commandStruct.Parameters = parms;
                commandStruct.CommandType = CommandType.Text;

                DataTable dt = dataAccess.ExecuteQueryDataTable(commandStruct);
                // The temporary table is dropped as soon as its rows are in dt.
                dataAccess.ExecuteNonQuery(string.Format("DROP TABLE [{0}]", sqlView));
                // Each candidate must pass the date, customer and condition-goods checks, in that
                // order. A failing row is marked deleted and skipped at once, because reading the
                // fields of a deleted row throws.
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow dr = dt.Rows[i];
                    string spromoID = Torvoza.Core.ConvertService.ConvertToString(dr["SPromoID"]);

                    // 检查日期是否匹配。
                    int dateType = 1;
                    // Through dateType, CheckDate reports whether the match was on a fixed range
                    // (1) or a cycle (2); GetGoodsRetailPrice uses this to prefer fixed ranges.
                    bool exists = SPromoEx.SPromoEx.CheckDate(dataAccess, spromoID, date, ref dateType);
                    if (!exists)
                    {
                        dr.Delete();
                        continue;
                    }
                    else
                    {
                        dr["spDateType"] = dateType;
                    }

                    // 检查客户是否匹配。
                    exists = SPromoEx.SPromoEx.CheckCustomer(dataAccess, spromoID, customerID);
                    if (!exists)
                    {
                        dr.Delete();
                        continue;
                    }

                    // 检查货品是否有匹配的价格记录。
                    int groupID = 0;
                    // groupID receives the first condition group that the goods item satisfies.
                    exists = CheckConditionGoods(dataAccess, spromoID, goodsNo, ref groupID);
                    if (!exists)
                    {
                        dr.Delete();
                        continue;
                    }
                    else
                        dr["GroupID"] = groupID;
                }
                // AcceptChanges removes the rows marked deleted, so the caller sees only the
                // surviving orders.
                dt.AcceptChanges();
                return dt;
            }
            catch
            {
                // Rethrows with the original stack; finally still closes the connection.
                throw;
            }
            finally
            {
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

        /// <summary>
        /// 检查特价单中{条件商品}记录，确定当前传入的货品是否更改价格。出现多条记录时，计算第一条记录对应的结果。
        /// true:有,false:没有。
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="spromoID"></param>
        /// <param name="goodsNo">货品编码</param>
        /// <param name="groupID">条件商品组号</param>
        public static bool CheckConditionGoods(DataAccess dataAccess, string spromoID, string goodsNo, ref int groupID)
        {
            try
            {
                // groupID is reset first, so callers read 0 whenever false is returned.
                groupID = 0;
                dataAccess.ManualConnection = true;
                StringBuilder sqlCmd = new StringBuilder();
                List<string> tempViewList = new List<string>();
                bool exists = false;

                // An order with no condition-goods records never matches; returning here still
                // runs finally.
                if (!Dorvitec.Business.SPromoEx.SPromoEx.ExistsGoodsRecord(dataAccess, spromoID, true))
                    return false;

                if (!exists)
                {
                    string tempView = "##" + Guid.NewGuid().ToString("N");
                    sqlCmd.Length = 0;
                    // Copies this order's SPromoExGoodsCondition rows into a temporary table so
                    // the per-group and per-field queries below read only those rows.
                    sqlCmd.AppendFormat(@"SELECT * INTO [{0}] FROM SPromoExGoodsCondition", tempView);
                    sqlCmd.AppendLine();
                    sqlCmd.AppendLine("WHERE SPromoID=@SPromoID");
                    IDataParameter[] parms = new IDataParameter[]
                    {
                        dataAccess.AddParameter("@SPromoID",DataAccess.DataType.CharType),
                    };
                    parms[0].Value = spromoID;

                    DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
                    commandStruct.CommandText = sqlCmd.ToString();
                    commandStruct.Parameters = parms;
                    commandStruct.CommandType = CommandType.Text;

                    dataAccess.ExecuteNonQuery(commandStruct);

                    tempViewList.Add(tempView);
                    sqlCmd.Length = 0;
                    sqlCmd.AppendFormat("SELECT DISTINCT GroupID FROM [{0}]", tempView);
                    DataTable dt1 = dataAccess.ExecuteQueryDataTable(sqlCmd.ToString());
                    // Groups are tried one at a time in the order DISTINCT returns them; the first
                    // group the goods item satisfies wins.
                    foreach (DataRow dr1 in dt1.Rows)
                    {
                        StringBuilder sb1 = new StringBuilder();
                        int tempGroupID = Torvoza.Core.ConvertService.ConvertToInt(dr1[0]);
                        sqlCmd.Length = 0;
                        sqlCmd.AppendFormat("SELECT DISTINCT FieldName FROM [{0}]", tempView);
                        sqlCmd.AppendLine();
                        sqlCmd.AppendLine("WHERE GroupID=@GroupID");
                        parms = new IDataParameter[]
                        {
                            dataAccess.AddParameter("@GroupID",DataAccess.DataType.IntType),
                        };
                        parms[0].Value = tempGroupID;

                        commandStruct = new DataAccess.CommandStruct();
                        commandStruct.CommandText = sqlCmd.ToString();
                        commandStruct.Parameters = parms;
                        commandStruct.CommandType = CommandType.Text;

                        DataTable dt2 = dataAccess.ExecuteQueryDataTable(commandStruct);
                        // Within a group, each distinct FieldName becomes one condition: its Value
                        // rows go into their own temporary table, and the goods row's column of
                        // that name must equal one of them.
                        foreach (DataRow dr2 in dt2.Rows)
                        {
                            string fieldName = Torvoza.Core.ConvertService.ConvertToString(dr2[0]);
                            string tempView2 = "##" + Guid.NewGuid().ToString("N");
                            sqlCmd.Length = 0;
                            sqlCmd.AppendFormat("SELECT Value INTO [{0}] FROM [{1}]", tempView2, tempView);
                            sqlCmd.AppendLine("WHERE GroupID=@GroupID AND FieldName=@FieldName");
                            parms = new IDataParameter[]
                            {
                                dataAccess.AddParameter("@GroupID",DataAccess.DataType.IntType),
                                dataAccess.AddParameter("@FieldName",DataAccess.DataType.CharType)
                            };
                            parms[0].Value = tempGroupID;
                            parms[1].Value = fieldName;

                            commandStruct = new DataAccess.CommandStruct();
                            commandStruct.CommandText = sqlCmd.ToString();
                            commandStruct.Parameters = parms;
                            commandStruct.CommandType = CommandType.Text;

                            dataAccess.ExecuteNonQuery(commandStruct);

                            tempViewList.Add(tempView2);
                            // FieldName is used as a column name of Goods (alias g), with any ]
                            // doubled inside the brackets. Example: Brand with values A and B plus
                            // Season with value S give two EXISTS clauses, so a goods item matches
                            // only if its Brand is A or B and its Season is S.
                            sb1.AppendFormat("AND EXISTS(SELECT * FROM [{0}] WHERE Value=[{1}].[{2}])", tempView2, "g", (fieldName ?? string.Empty).Replace("]", "]]"));
                        }

                        // A group with no field names builds no conditions and is skipped, so it
                        // can never match.
                        if (sb1.Length >= 1)
                        {
                            // Removes the leading AND so the clauses join as one AND chain inside
                            // the parentheses.
                            sb1 = sb1.Remove(0, 3);
                            sqlCmd.Length = 0;
                            sqlCmd.AppendLine("SELECT COUNT(0) FROM Goods g");
                            sqlCmd.AppendFormat("WHERE g.Goods_No=@Goods_No AND ({0})", sb1.ToString());
                            parms = new IDataParameter[]
                            {
                                dataAccess.AddParameter("@Goods_No",DataAccess.DataType.CharType),
                            };
                            parms[0].Value = goodsNo;

                            commandStruct = new DataAccess.CommandStruct();
                            commandStruct.CommandText = sqlCmd.ToString();
                            commandStruct.Parameters = parms;
                            commandStruct.CommandType = CommandType.Text;

                            // A COUNT of 1 or more means this goods item meets every field
                            // condition of the group.
                            if (Torvoza.Core.ConvertService.ConvertToInt(dataAccess.ExecuteScalar(commandStruct)) >= 1)
                            {
                                exists = true;
                                groupID = tempGroupID;
                                break;
                            }
                        }
                    }
                    // Every temporary table made here, including those of groups visited before
                    // the break, is dropped before returning.
                    foreach (string tableName in tempViewList)
                    {
                        sqlCmd.Length = 0;
                        sqlCmd.AppendFormat("DROP TABLE [{0}]", tableName);
                        dataAccess.ExecuteNonQuery(sqlCmd.ToString());
                    }
                }
                return exists;
            }
            catch
            {
                throw;
            }
            finally
            {
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }
    }
}
