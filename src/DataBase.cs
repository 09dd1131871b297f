/*
 * Runs SQL text against two SQL Server connections. con1 uses the local settings; con2 uses a
 * fixed cloud server and the cloud credentials. Open1 and Open2 create a connection on first use
 * and open it if closed. Each run method builds its command or adapter, executes it, then closes
 * the connection but keeps the object for reuse; Dispose1 and Dispose2 release it so the next open
 * builds a new one. Every command gets an added ReturnValue parameter. The parameterless local
 * query catches failures, shows a message box and returns null; the cloud queries let errors reach
 * the caller.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using System.Windows.Forms;


namespace 酒店猫.BaseClass
{
    class DataBase : IDisposable
    {
       
        
        //服务器
        string DataSource1 = ConfigurationManager.AppSettings["服务器"];

        //数据库
        string DataBasename1 = ConfigurationManager.AppSettings["数据库"];

        //用户名
        string UserID1 = ConfigurationManager.AppSettings["用户名"];

        //密码
        string PWD1 = ConfigurationManager.AppSettings["密码"];

        /// <summary>
        /// The cloud server and database are fixed here; only the cloud credentials come from
        /// configuration.
        /// </summary>
        string DataSource2 = "cloud.example,1435";

        string DataBasename2 = "hotelwx";

        //云端用户名
        string UserID2 = ConfigurationManager.AppSettings["云用户名"];

        //云端密码
        string PWD2 = ConfigurationManager.AppSettings["云密码"];

        /// <summary>
        /// Local connection: null until first use, then reused until Dispose1.
        /// </summary>
        private SqlConnection con1;
        /// <summary>
        /// Cloud connection: null until first use, then reused until Dispose2.
        /// </summary>
        private SqlConnection con2;

        private void Open1()
        {
            if (con1 == null) { con1 = new SqlConnection("Server=" + DataSource1 + ";DataBase=" + DataBasename1 + ";User ID=" + UserID1 + ";PWD=" + PWD1); }
            // Opens only when Closed, so a connection already left open is reused as is.
            if (con1.State == ConnectionState.Closed) { con1.Open(); }
        }

        /// <summary>
        /// Checks whether the local server can be reached: opens, then closes, and returns 1 on
        /// success. Any exception, including a bad setting, returns 0. The created connection
        /// object is kept for later queries.
        /// </summary>
        public int BenOpen()
        {
            try
            {
                if (con1 == null) { con1 = new SqlConnection("Server=" + DataSource1 + ";DataBase=" + DataBasename1 + ";User ID=" + UserID1 + ";PWD=" + PWD1); }
                if (con1.State == ConnectionState.Closed) { con1.Open(); }
                con1.Close();
                return 1;
            }
            catch
            {
                return 0;
            }


        }

        private void Open2()
        {
            if (con2 == null) { con2 = new SqlConnection("Server=" + DataSource2 + ";DataBase=" + DataBasename2 + ";User ID=" + UserID2 + ";PWD=" + PWD2); }
            // A failed open is passed on, as in Open1, so the caller gets the real error.
            if (con2.State == ConnectionState.Closed) { con2.Open(); }
        }

        /// <summary>
        /// The same reachability check as BenOpen, applied to the cloud connection.
        /// </summary>
        public int YunOpen()
        {
            try
            {
                if (con2 == null) { con2 = new SqlConnection("Server=" + DataSource2 + ";DataBase=" + DataBasename2 + ";User ID=" + UserID2 + ";PWD=" + PWD2); }
                if (con2.State == ConnectionState.Closed) { con2.Open(); }
                con2.Close();
                return 1;
            }
            catch
            {
                return 0;
            }


        }

        /// <summary>
        /// Closing keeps the connection object, so the next Open1 reopens the same instance.
        /// </summary>
        public void Close1()
        {
            if (con1 != null)
            {
                con1.Close();
            }
        }

        public void Close2()
        {
            if (con2 != null)
            {
                con2.Close();
            }
        }

        /// <summary>
        /// Setting con1 to null makes the next Open1 build a new connection from the stored
        /// settings.
        /// </summary>
        public void Dispose1()
        {
            if (con1 != null)
            {
                con1.Dispose();
                con1 = null;
            }
        }

        public void Dispose2()
        {
            if (con2 != null)
            {
                con2.Dispose();
                con2 = null;
            }
        }

        /// <summary>
        /// A positive Size uses the sized constructor; 0 or less leaves the size unset. An Output
        /// parameter given a null Value keeps Value unassigned; any other direction takes Value as
        /// given.
        /// </summary>
        public SqlParameter MakeParam(string ParamName, SqlDbType DbType, int Size, ParameterDirection Direction, object Value)
        {
            SqlParameter param;
            if (Size > 0)
            {
                param = new SqlParameter(ParamName, DbType, Size);
            }
            else
            {
                param = new SqlParameter(ParamName, DbType);
            }
            param.Direction = Direction;
            if (!(Direction == ParameterDirection.Output && Value == null))
            {
                param.Value = Value;
            }
            return param;
        }

        public SqlParameter MakeInParam(string ParamName, SqlDbType DbType, int Size, object Value)
        {
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Input, Value);
        }

        /// <summary>
        /// 带参数，无返回值
        /// </summary>
        /// <param name="procName"></param>
        /// <param name="prams"></param>
        public int RunProc1(string procName, SqlParameter[] prams)
        {

            // CreateCommand1 opens con1. If ExecuteNonQuery throws, Close1 is skipped and the
            // connection stays open.
            SqlCommand cmd = CreateCommand1(procName, prams);
            cmd.ExecuteNonQuery();
            Close1();
            // Reads the ReturnValue parameter that CreateCommand1 appends and casts it to int.
            return (int)cmd.Parameters["ReturnValue"].Value;

        }

        /// <summary>
        /// 无参数、无返回值
        /// </summary>
        /// <param name="procName"></param>
        public int RunProc1(string procName)
        {
            Open1();
            //创建cmd对象
            SqlCommand cmd = new SqlCommand(procName, con1);
            // Runs the text with no parameters and returns 1 whenever no exception occurs.
            cmd.ExecuteNonQuery();
            Close1();
            return 1;

        }

        /// <summary>
        /// 带参数，无返回值
        /// </summary>
        /// <param name="procName"></param>
        /// <param name="prams"></param>
        public int RunProc2(string procName, SqlParameter[] prams)
        {

            // The cloud counterpart of RunProc1 with parameters; it closes con2 only when
            // execution succeeds.
            SqlCommand cmd = CreateCommand2(procName, prams);
            cmd.ExecuteNonQuery();
            Close2();
            return (int)cmd.Parameters["ReturnValue"].Value;

        }

        /// <summary>
        /// 无参数、无返回值
        /// </summary>
        /// <param name="procName"></param>
        public int RunProc2(string procName)
        {
            // Baseinfo.清空云端表 uses this for its cloud deletes; exceptions reach the caller.
            Open2();
            //创建cmd对象
            SqlCommand cmd = new SqlCommand(procName, con2);
            cmd.ExecuteNonQuery();
            Close2();
            return 1;

        }


        /// <summary>
        /// 带参数返回值
        /// </summary>
        /// <param name="procName"></param>
        /// <param name="prams"></param>
        /// <returns></returns>
        public DataSet RunProcReturn1(string procName, SqlParameter[] prams, string tbName)
        {
            SqlDataAdapter sda = CreateDataAdaper1(procName, prams);
            DataSet da = new DataSet();
            // Fill puts the rows into a table named tbName. A failure here skips Close1.
            sda.Fill(da, tbName);
            Close1();
            return da;
        }

        /// <summary>
        /// 不带参数，返回数据集
        /// </summary>
        /// <param name="procName"></param>
        /// <returns></returns>
        public DataSet RunProcReturn1(string procName, string tbName)
        {

            // Any failure, whether opening or querying, is caught here, so callers get null
            // instead of an exception.
            try
            {
                SqlDataAdapter sda = CreateDataAdaper1(procName, null);
                DataSet da = new DataSet();
                sda.Fill(da, tbName);
                Close1();
                return da;
            }
            catch
            {
                // The message is shown for every exception, not only connection failures.
                MessageBox.Show("连不上本地服务器，检查配置和网络-N2");

                return null;
            }


        }

        /// <summary>
        /// 带参数返回值
        /// </summary>
        /// <param name="procName"></param>
        /// <param name="prams"></param>
        /// <returns></returns>
        public DataSet RunProcReturn2(string procName, SqlParameter[] prams, string tbName)
        {
            // CreateDataAdaper2 opens con2 before the try, so a failed open propagates without
            // reaching Close2.
            SqlDataAdapter sda = CreateDataAdaper2(procName, prams);
            DataSet da = new DataSet();
            try
            {
                // The finally closes con2 even when Fill throws, and the exception still
                // propagates.
                sda.Fill(da, tbName);
            }
            finally
            {
                Close2();
            }
            return da;
        }

        /// <summary>
        /// 不带参数，返回数据集
        /// </summary>
        /// <param name="procName"></param>
        /// <returns></returns>
        public DataSet RunProcReturn2(string procName, string tbName)
        {

            // There is no catch here, so cloud query failures reach the caller. con2 is closed
            // either way.
            SqlDataAdapter sda = CreateDataAdaper2(procName, null);
            DataSet da = new DataSet();
            try
            {
                // Fill adds a table named tbName to the new DataSet.
                sda.Fill(da, tbName);
            }
            finally
            {
                Close2();
            }
            return da;
        }

        /// <summary>
        /// Opens con1 first, because the adapter's SelectCommand is bound to it. The command type
        /// is text, so procName holds the SQL itself.
        /// </summary>
        private SqlDataAdapter CreateDataAdaper1(string procName, SqlParameter[] prams)
        {
            Open1();
            SqlDataAdapter sda = new SqlDataAdapter(procName, con1);
            sda.SelectCommand.CommandType = CommandType.Text;

            if (prams != null)
            {
                foreach (SqlParameter parameter in prams)
                {
                    sda.SelectCommand.Parameters.Add(parameter);
                }
            }
            // 输出参数的定义
            sda.SelectCommand.Parameters.Add(
            new SqlParameter("ReturnValue", SqlDbType.Int, 4,
            ParameterDirection.ReturnValue, false,
            0, 0, string.Empty, DataRowVersion.Default, null));
            // Every adapter carries the added ReturnValue parameter as well as any parameters
            // passed in.
            return sda;
        }

        /// <summary>
        /// Mirrors CreateDataAdaper1 but binds to con2 through Open2.
        /// </summary>
        private SqlDataAdapter CreateDataAdaper2(string procName, SqlParameter[] prams)
        {
            Open2();
            SqlDataAdapter sda = new SqlDataAdapter(procName, con2);
            sda.SelectCommand.CommandType = CommandType.Text;

            if (prams != null)
            {
                foreach (SqlParameter parameter in prams)
                {
                    sda.SelectCommand.Parameters.Add(parameter);
                }
            }
            // 输出参数的定义
            sda.SelectCommand.Parameters.Add(
            new SqlParameter("ReturnValue", SqlDbType.Int, 4,
            ParameterDirection.ReturnValue, false,
            0, 0, string.Empty, DataRowVersion.Default, null));
            return sda;
        }

        /// <summary>
        /// Builds an open, text-type command on con1 and appends ReturnValue after the caller's
        /// parameters; RunProc1 reads it back by that name.
        /// </summary>
        private SqlCommand CreateCommand1(string procName, SqlParameter[] prams)
        {
            //确定打开链接

            Open1();
            SqlCommand cmd = new SqlCommand(procName, con1);
            // 参数绑定
            cmd.CommandType = CommandType.Text;

            if (prams != null)
            {
                foreach (SqlParameter parameter in prams)
                {
                    cmd.Parameters.Add(parameter);
                }
            }
            //returnvalue
            cmd.Parameters.Add(
            new SqlParameter("ReturnValue", SqlDbType.Int, 4,
            ParameterDirection.ReturnValue, false,
            0, 0, string.Empty, DataRowVersion.Default, null));
            return cmd;
        }

        /// <summary>
        /// Mirrors CreateCommand1 on con2; RunProc2 reads ReturnValue from it.
        /// </summary>
        private SqlCommand CreateCommand2(string procName, SqlParameter[] prams)
        {
            //确定打开链接

            Open2();
            SqlCommand cmd = new SqlCommand(procName, con2);
            // 参数绑定
            cmd.CommandType = CommandType.Text;

            if (prams != null)
            {
                foreach (SqlParameter parameter in prams)
                {
                    cmd.Parameters.Add(parameter);
                }
            }
            //returnvalue
            cmd.Parameters.Add(
            new SqlParameter("ReturnValue", SqlDbType.Int, 4,
            ParameterDirection.ReturnValue, false,
            0, 0, string.Empty, DataRowVersion.Default, null));
            return cmd;
        }


        /// <summary>
        /// Releases both connections; either one may already be null, since Dispose1 and Dispose2
        /// check for that.
        /// </summary>
        public void Dispose()
        {
            Dispose1();
            Dispose2();
        }
    }

    
}
