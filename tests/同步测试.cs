/*
 * Tests the sync run against the SQL Server stub. A shared fixture builds stubs/SqlServer and runs
 * it on a fresh temporary data folder, with the local database on port 1433 and the cloud one on
 * 1435. Each test seeds rows through DataBase's local or cloud calls, runs Program.同步 with console
 * output captured, then queries the cloud tables. A WinForms timer reads and closes any message
 * box, so the failure paths can be checked too. All tests of the class share one fixture, so data
 * written by one test persists; tests therefore select by their own IDs and names.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using 酒店猫.BaseClass;

namespace 酒店猫.Tests
{
    /// <summary>
    /// stubs/SqlServer 的数据库替身，本地 1433、云端 1435，每次测试一个新的数据目录
    /// </summary>
    public class 替身 : IDisposable
    {
        /// <summary>
        /// Goes up four folders from the test output folder to reach the stub project, so this
        /// depends on the build output layout.
        /// </summary>
        static readonly string 目录 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/SqlServer");
        /// <summary>
        /// A new GUID folder per fixture means every database is created fresh from its .sql script
        /// on first login.
        /// </summary>
        readonly string 数据 = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Process 进程;

        public 替身()
        {
            // The build must finish before the built DLL can be started.
            运行("build \"" + 目录 + "\"").WaitForExit();
            启动("1433 1435");
        }

        static Process 运行(string 参数) => Process.Start(new ProcessStartInfo("dotnet", 参数) { UseShellExecute = false });

        public void 启动(string 端口)
        {
            进程 = 运行("\"" + 目录 + "/bin/Debug/net10.0/SqlServer.dll\" \"" + 数据 + "\" " + 端口);
            // Polls only the local port, every 200 ms for at most 100 tries (about 20 s). It does
            // not fail if the server never answers.
            for (int i = 0; i < 100 && new DataBase().BenOpen() == 0; i++) Thread.Sleep(200);
        }

        public void 停止()
        {
            进程.Kill();
            进程.WaitForExit();
            // Killing the process leaves pooled SqlClient connections pointing at a dead server.
            // Clearing the pools makes the next Open really connect, so BenOpen reports the true
            // state.
            SqlConnection.ClearAllPools();
        }

        public void Dispose() => 停止();
    }

    public class 同步测试 : IClassFixture<替身>
    {
        readonly 替身 替身;
        readonly DataBase data = new DataBase();

        public 同步测试(替身 替身) { this.替身 = 替身; }

        static string 时间(int 天数) => DateTime.Now.AddDays(天数).ToString("yyyy-MM-dd HH:mm:ss");

        SqlParameter[] 参数(object[] 值) => 值.Select((v, i) => data.MakeInParam("@p" + i, v is int ? SqlDbType.Int : SqlDbType.NVarChar, 0, v)).ToArray();

        void 本地(string sql, params object[] 值) => data.RunProc1(sql, 参数(值));

        void 云端执行(string sql, params object[] 值) => data.RunProc2(sql, 参数(值));

        DataRowCollection 云端(string sql, params object[] 值) => data.RunProcReturn2(sql, 参数(值), "t").Tables[0].Rows;

        string[] 云端列(string sql, params object[] 值) => 云端(sql, 值).Cast<DataRow>().Select(r => r[0].ToString()).ToArray();

        // 运行一次同步，确认弹出的消息（平时没有），返回它打印的内容
        static string 同步(string 消息 = null)
        {
            StringWriter 输出 = new StringWriter();
            TextWriter 原来 = Console.Out;
            Console.SetOut(输出);
            // The assertion runs inside try, so the console is restored even when the expected
            // message differs.
            try { Assert.Equal(消息, 提示(Program.同步)); }
            finally { Console.SetOut(原来); }
            return 输出.ToString();
        }

        // 运行时弹出的消息框：读出文字后关掉
        static string 提示(Action 运行)
        {
            string 文字 = null;
            System.Windows.Forms.Timer 定时 = new System.Windows.Forms.Timer { Interval = 200 };
            定时.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    // Tick only fires while a message loop runs, which a modal message box
                    // provides. On a run that shows no box, 文字 stays null. The text is read from
                    // the form's private msgbox_text field.
                    文字 = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    f.Close();
                    break;
                }
            };
            定时.Start();
            运行();
            // Stopped after the run so this timer cannot close forms opened later.
            定时.Stop();
            return 文字;
        }

        [Fact]
        public void 连不上数据库时提示且不同步()
        {
            // 云端的用户名和密码在配置里，不在程序里
            string 程序 = BitConverter.ToString(File.ReadAllBytes(typeof(DataBase).Assembly.Location));
            foreach (string 键 in new[] { "云用户名", "云密码" })
                Assert.DoesNotContain(BitConverter.ToString(Encoding.Unicode.GetBytes(ConfigurationManager.AppSettings[键])), 程序);
            Assert.Equal(1, data.BenOpen());
            Assert.Equal(1, data.YunOpen());
            // With both ports down, both opens fail and the run stops at the local check. Starting
            // only 1433 then passes the local check but fails the cloud one. Empty output proves
            // nothing was printed or uploaded.
            替身.停止();
            try
            {
                Assert.Equal(0, data.BenOpen());
                Assert.Equal(0, data.YunOpen());
                Assert.Equal("", 同步("连不上本地数据库，检查配置和网络"));
                替身.启动("1433");
                Assert.Equal("", 同步("连不上云端数据库，检查网络"));
                替身.停止();
            }
            finally
            {
                // Both ports are restarted whatever happened, because the other tests share this
                // fixture.
                替身.启动("1433 1435");
            }
        }

        [Fact]
        public void 打印酒店名和标识()
        {
            Assert.StartsWith("样例酒店 H001" + Environment.NewLine, 同步());
        }

        [Fact]
        public void 云端没有本酒店时登记一次()
        {
            // Deleting the cloud row forces the missing-hotel path. The second run must not add a
            // second row.
            云端执行("delete from hotel where hotel_code = @p0", "H001");
            同步();
            同步();
            DataRowCollection 行 = 云端("select id, name, valid_date, ramark from hotel where hotel_code = @p0", "H001");
            Assert.Single(行);
            // Every value compares as a string because the stub returns all columns as text.
            Assert.Equal(new object[] { "0", "样例酒店", "2021-01-01 00:00:00.000", "未配置" }, 行[0].ItemArray);
        }

        [Fact]
        public void 房态每次替换()
        {
            本地("insert into t_r_room (id, hotel_code, room_no, room_type_code, floor, room_state_code, publish) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 41, "H001", "301", "SR", "F2", "VD", "1");
            本地("insert into t_r_room (id, hotel_code, room_no, room_type_code, floor, room_state_code, publish) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 42, "H001", "302", "SR", "F2", "VD", "0");
            // Row 999 exists only in the cloud, so its absence shows the table is emptied first.
            // Rooms 101, 102 and 201 were there before. Room 302, with publish "0", is expected to
            // be left out.
            云端执行("insert into room (id, hotel_code, room_no) values (@p0, @p1, @p2)", 49, "H001", "999");
            同步();
            Assert.Equal(new[] { "101", "102", "201", "301" }, 云端列("select room_no from room where hotel_code = @p0 order by room_no", "H001"));
            // Floor F2 and type SR are expected to arrive in the cloud as the names 二楼 and 双床房.
            Assert.Equal(new object[] { "二楼", "双床房", "VD" }, 云端("select floor, room_type, room_state from room where room_no = @p0", "301")[0].ItemArray);
        }

        [Fact]
        public void 在住客人每次替换()
        {
            本地("insert into t_u_order (id, hotelcode, name, order_no, medi_code) values (@p0, @p1, @p2, @p3, @p4)", 51, "H001", "吴十", "O51", "M1");
            同步();
            Assert.Equal(new[] { "携程" }, 云端列("select merged_info from checkin where name = @p0", "吴十"));
            // The second run must remove the cloud row, which works only because the table is
            // emptied before the upload.
            本地("delete from t_u_order where id = @p0", 51);
            同步();
            Assert.Empty(云端("select id from checkin where name = @p0", "吴十"));
        }

        [Fact]
        public void 离店客人只取最近营业日以后()
        {
            本地("insert into t_u_history_order (id, hotelcode, name, out_time, unit_acc_no) values (@p0, @p1, @p2, @p3, @p4)", 61, "H001", "郑一", 时间(0), "U1");
            // Ten days back is before the latest business day, so 郑二 must not be sent. 郑一's unit
            // U1 is expected as 协议单位甲.
            本地("insert into t_u_history_order (id, hotelcode, name, out_time) values (@p0, @p1, @p2, @p3)", 62, "H001", "郑二", 时间(-10));
            同步();
            Assert.Equal(new[] { "协议单位甲" }, 云端列("select merged_info from checkout where name = @p0", "郑一"));
            Assert.Empty(云端("select id from checkout where name = @p0", "郑二"));
        }

        [Fact]
        public void 在住客人账目()
        {
            本地("insert into t_u_order (id, hotelcode, name, order_no) values (@p0, @p1, @p2, @p3)", 71, "H001", "王十一", "O71");
            本地("insert into t_h_accounts (id, hotel_code, no, business_detail, money) values (@p0, @p1, @p2, @p3, @p4)", 71, "H001", "O71", "早餐", 30);
            同步();
            Assert.Equal(new[] { "早餐" }, 云端列("select business_detail from checkinAccounts where no = @p0", "O71"));
        }

        [Fact]
        public void 离店客人账目()
        {
            本地("insert into t_u_history_order (id, hotelcode, name, out_time, checkInno) values (@p0, @p1, @p2, @p3, @p4)", 81, "H001", "陈十二", 时间(0), "O81");
            本地("insert into t_h_accounts (id, hotel_code, no, business_detail, money) values (@p0, @p1, @p2, @p3, @p4)", 81, "H001", "O81", "迷你吧", 15);
            同步();
            Assert.Equal(new[] { "迷你吧" }, 云端列("select business_detail from checkoutAccounts where no = @p0", "O81"));
        }

        [Fact]
        public void 预订只取未入住且昨天以后到店()
        {
            本地("insert into t_u_reserve (order_no, name, in_time) values (@p0, @p1, @p2)", "B91", "冯二", 时间(1));
            本地("insert into t_u_reserve (order_no, name, in_time) values (@p0, @p1, @p2)", "B92", "冯三", 时间(-3));
            本地("insert into t_u_reserve_room (id, hotelcode, main_order_no, roomtype_code, state) values (@p0, @p1, @p2, @p3, @p4)", 91, "H001", "B91", "SR", 0);
            本地("insert into t_u_reserve_room (id, hotelcode, main_order_no, roomtype_code, state) values (@p0, @p1, @p2, @p3, @p4)", 92, "H001", "B92", "SR", 0);
            同步();
            Assert.Equal(new object[] { "未排房", "双床房", "0" }, 云端("select room_no, room_type_title, merged_info from reserve where main_order_no = @p0", "B91")[0].ItemArray);
            // B92 arrives three days before now, earlier than yesterday, so it is filtered out.
            // B91, with no room assigned yet, shows 未排房.
            Assert.Empty(云端("select idno from reserve where main_order_no = @p0", "B92"));
        }

        [Fact]
        public void 异动含换房记录和冲减账目()
        {
            本地("insert into t_u_check_in_log (id, hotel_code, business_type, create_time, name) values (@p0, @p1, @p2, @p3, @p4)", 101, "H001", "Y3-2", 时间(0), "褚一");
            本地("insert into t_h_accounts (id, hotel_code, creater, business_type, create_time, name, money, real_money) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 102, "H001", "u1", "YW-FF", 时间(0), "褚二", -50, -50);
            同步();
            Assert.Equal(new[] { "Y3-2" }, 云端列("select business_type from abnormal where name = @p0", "褚一"));
            // The negative YW-FF account row is expected in abnormal as Y3-11, with creater u1
            // shown as 前台小周.
            Assert.Equal(new object[] { "Y3-11", "前台小周", "-50" }, 云端("select business_type, creater, real_money from abnormal where name = @p0", "褚二")[0].ItemArray);
        }

        [Fact]
        public void 交班只传云端最大ID以上的()
        {
            // 云端没有本酒店的交班时，最大ID为空，当作0
            云端执行("delete from shift where hotelcode = @p0", "H001");
            本地("insert into t_h_shift (id, hotelcode, whether) values (@p0, @p1, @p2)", 111, "H001", "1");
            本地("insert into t_h_shift (id, hotelcode, whether) values (@p0, @p1, @p2)", 112, "H001", "0");
            // The first run sends three rows: IDs 1 and 2 already held locally, plus 111, but not
            // 112, whose whether is "0". The second run finds nothing above the cloud maximum and
            // prints no shift line.
            Assert.Contains("shift 3", 同步());
            Assert.DoesNotContain("shift", 同步());
            Assert.Equal(new[] { "1", "2", "111" }, 云端列("select id from shift where hotelcode = @p0 order by id", "H001"));
        }

        [Theory]
        [InlineData("business", "t_h_business", "business_start_datetime", "2026-01-01 00:00:00", "2026-01-01 00:00:00")]
        [InlineData("checkinAnalysisByRoomtype", "t_h_checkinAnalysisByRoomtype", "room_type_code", "SR", "双床房")]
        [InlineData("checkinAnalysisByStandand", "t_h_checkinAnalysisByStandand", "checkin_standand", "Z1", "钟点房")]
        public void 日报和入住分析只传新增的(string 云端表, string 本地表, string 列, string 值, string 上传值)
        {
            本地("insert into " + 本地表 + " (id, hotel_code, " + 列 + ") values (@p0, @p1, @p2)", 9001, "H001", 值);
            同步();
            同步();
            // Exactly one cloud row with id 9001 after two runs shows it was not sent twice. Codes
            // SR and Z1 are expected as names.
            Assert.Equal(new[] { 上传值 }, 云端列("select " + 列 + " from " + 云端表 + " where id = @p0", 9001));
        }

        [Fact]
        public void 打印账务数目()
        {
            本地("insert into t_h_accounts (id, hotel_code) values (@p0, @p1)", 99999, "H001");
            // The number must appear on the very last output line.
            Assert.EndsWith("账务数目 99999" + Environment.NewLine, 同步());
        }

        [Fact]
        public void 带参数的语句和查询()
        {
            // Success is expected to return 0. The cloud id comes back as the string "16" because
            // the stub returns text.
            Assert.Equal(0, data.RunProc1("insert into t_h_user (user_id, name) values (@p0, @p1)", 参数(new object[] { "u16", "卫十六" })));
            Assert.Equal("卫十六", data.RunProcReturn1("select name from t_h_user where user_id = @p0", 参数(new object[] { "u16" }), "t").Tables[0].Rows[0][0]);
            Assert.Equal(0, data.RunProc2("insert into hotel (id, hotel_code) values (@p0, @p1)", 参数(new object[] { 16, "H016" })));
            Assert.Equal("16", data.RunProcReturn2("select id from hotel where hotel_code = @p0", 参数(new object[] { "H016" }), "t").Tables[0].Rows[0][0]);
        }

        [Fact]
        public void 查询失败时本地提示云端抛出()
        {
            DataSet 结果 = new DataSet();
            // A failed local query is expected to show a box with code N2 and yield null. The
            // cloud call lets the SqlException through instead.
            Assert.Equal("连不上本地服务器，检查配置和网络-N2", 提示(() => 结果 = data.RunProcReturn1("select * from 没有的表", "t")));
            Assert.Null(结果);
            Assert.Throws<SqlException>(() => data.RunProcReturn2("select * from 没有的表", "t"));
        }
    }
}
