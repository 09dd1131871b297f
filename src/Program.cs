/*
 * Pushes one hotel's data from the local SQL Server database to the cloud one. Both connections
 * are checked first, and a message box ends the run if either fails. Each table is then read
 * locally through Baseinfo and copied by 上传 into the cloud table named by the returned DataTable.
 * Seven tables are emptied in the cloud and resent whole. For the shift, daily business and two
 * analysis tables, the cloud's highest ID is stored on info before the matching local query is
 * called.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using 酒店猫.BaseClass;

namespace 酒店猫
{
    class Program
    {
        static void Main()
        {
            同步();
        }

        /// <summary>
        /// 同步一次：先检查本地和云端数据库，再把本地数据传到云端
        /// </summary>
        public static void 同步()
        {
            DataBase data = new DataBase();
            // 0 means no connection. The cloud is tried only after the local side answers, so
            // nothing is uploaded when either one fails.
            if (data.BenOpen() == 0)
            {
                MessageBox.Show("连不上本地数据库，检查配置和网络");
                return;
            }
            if (data.YunOpen() == 0)
            {
                MessageBox.Show("连不上云端数据库，检查网络");
                return;
            }
            Baseinfo info = new Baseinfo();
            Console.WriteLine(info.查询酒店名("hotel") + " " + info.查询酒店标识("hotel"));

            //酒店信息：云端没有本酒店时上传
            if (取值(info.获取云端酒店hotelcode("hotel")) == 0)
            {
                // 取值 turns a NULL code into 0, so a missing hotel is registered once and skipped
                // on later runs.
                上传(info, info.获取本地酒店hotelid("hotel"));
            }

            //房态、在住、离店、账目、预订、异动：先清空云端表再上传
            var 替换表 = new (string, Func<string, DataSet>)[]
            {
                ("room", info.获取本地房间),
                ("checkin", info.获取本地在住客人列表),
                ("checkout", info.获取本地离店客人列表),
                ("checkinAccounts", info.获取本地在住客人账目详情),
                ("checkoutAccounts", info.获取本地离店客人账目详情),
                ("reserve", info.获取预订列表),
                ("abnormal", info.获取异动列表)
            };
            // Clearing comes before each upload so rows deleted locally also disappear from the
            // cloud.
            foreach (var 表 in 替换表)
            {
                info.清空云端表(表.Item1);
                上传(info, 表.Item2(表.Item1));
            }

            //交班：本地有云端最大ID以上的交班时上传
            info.交班ID = 取值(info.获取云交班报表最大ID("shift"));
            info.交班变化数 = 取值(info.获取本地交班变化数("shift"));
            // With no cloud shifts the maximum is NULL and becomes 0, so any positive local change
            // count triggers the upload.
            if (info.交班变化数 > info.交班ID)
            {
                上传(info, info.获取交班报表数据("shift"));
            }

            //营业日报
            info.营业日报ID = 取值(info.获取云营业日报最大ID("business"));
            上传(info, info.获取营业日报数据2("business"));

            //入住分析按房型
            info.入住分析按房型ID = 取值(info.获取云端入住分析表按房型最大ID("checkinAnalysisByRoomtype"));
            上传(info, info.获取入住分析表按房型2("checkinAnalysisByRoomtype"));

            //入住分析按客类
            info.入住分析按客类ID = 取值(info.获取云端入住分析表按客类最大ID("checkinAnalysisByStandand"));
            上传(info, info.获取入住分析表按客类2("checkinAnalysisByStandand"));

            Console.WriteLine("账务数目 " + info.获取本地账务数目("accounts").Tables[0].Rows[0][0]);
        }

        //第一行第一列的数，空值为0
        static int 取值(DataSet ds)
        {
            // Throws if the query returns no rows; only a NULL first cell gives 0.
            object 值 = ds.Tables[0].Rows[0][0];
            return 值 == DBNull.Value ? 0 : Convert.ToInt32(值);
        }

        //把数据集的表传到云端同名的表
        static void 上传(Baseinfo info, DataSet ds)
        {
            DataTable tb = ds.Tables[0];
            // Each call opens its own connection. Without explicit mappings, SqlBulkCopy matches
            // columns by position, so the local query's column order must match the cloud table's.
            using (SqlBulkCopy copy = new SqlBulkCopy(info.云连接字串))
            {
                copy.DestinationTableName = tb.TableName;
                copy.WriteToServer(tb);
            }
            // Prints the table name and row count, for example "shift 3".
            Console.WriteLine(tb.TableName + " " + tb.Rows.Count);
        }
    }
}
