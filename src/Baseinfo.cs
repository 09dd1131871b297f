/*
 * Fetches the hotel's operating data from the local hotel database and reads or clears matching
 * rows in the cloud database, all through one DataBase instance. Local queries go through
 * RunProcReturn1 on the local connection; cloud queries go through RunProcReturn2 or RunProc2 on
 * the cloud connection. Every method returns its rows in a DataSet table named by tbName. 公参酒店标识
 * is spliced into most WHERE clauses. The four public ID fields must be set before the matching
 * local fetch, because those fetches return only rows with a larger id; left at 0, they return
 * every row.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Configuration;
using System.Windows.Forms;
using System.Data;

namespace 酒店猫.BaseClass
{
    /// <summary>
    /// Holds a single DataBase, so the local and cloud connection objects it creates are reused
    /// across calls on the same instance.
    /// </summary>
    class Baseinfo
    {
        // 云端数据
        private DataBase data = new DataBase();
        /// <summary>
        /// A missing setting becomes an empty string. Single quotes are doubled so the value can
        /// sit inside a quoted SQL literal, e.g. O'K becomes O''K.
        /// </summary>
        private string 公参酒店标识 = (ConfigurationManager.AppSettings["酒店标识"] ?? "").Replace("'", "''");
        /// <summary>
        /// Built once when the object is constructed; a missing setting adds nothing to the string.
        /// </summary>
        public string 云连接字串 = "Server=cloud.example,1435; DataBase=hotelwx;User ID=" + ConfigurationManager.AppSettings["云用户名"] + ";PWD=" + ConfigurationManager.AppSettings["云密码"];
        /// <summary>
        /// 酒店猫变化
        /// </summary>
        //房态
        public int 房态变化数;
        //交班
        public int 交班变化数;
        /// <summary>
        /// Lower bound for 获取交班报表数据; only local shift rows with a larger id are returned.
        /// </summary>
        public int 交班ID;
        //营业日报
        public int 营业日报ID;
        //入住分析按房型
        public int 入住分析按房型ID;
        //入住分析按客类
        public int 入住分析按客类ID;
        /// <summary>
        /// 公用配置
        /// </summary>
        public string 查询酒店标识(string tbName)
        {
            // There is no WHERE or ORDER BY, so the code of whatever row the server returns first
            // is used.
            DataSet CheckDataSet = data.RunProcReturn1("select hotel_code from t_h_hotel ", tbName);

            // Needs at least one row: an empty t_h_hotel makes Rows[0] throw. A failed local query
            // gives a null DataSet, which fails here.
            return CheckDataSet.Tables[0].Rows[0][0].ToString();
           
        }
        public string 查询酒店名(string tbName)
        {

            // Same single-row rule as 查询酒店标识, reading name instead of hotel_code.
            DataSet CheckDataSet = data.RunProcReturn1("select name from t_h_hotel ", tbName);

            return CheckDataSet.Tables[0].Rows[0][0].ToString();

        }
        public void 清空云端表(string TbName)
        {
            // Removes every row of the named cloud table that belongs to this hotel. TbName goes
            // in unquoted, so it must be a bare table name. Cloud errors propagate to the caller.
            data.RunProc2("delete " + TbName + " where hotel_code=  '"+公参酒店标识+"'");

        }
        //获取本地房间
        public DataSet 获取本地房间(string tbName)
        {
            // Floor text comes from t_r_building matched on the room's floor code. Inner joins
            // drop rooms whose type or building has no match. Only rooms with publish '1' are
            // included.
            return data.RunProcReturn1("select D1.id, D1.hotel_code,D3.title as floor ,D2.room_type_title as room_type,D1.room_no,D1.room_state_code as room_state,D1.lock_room  from t_r_room D1,t_r_room_type D2,t_r_building D3 where D2.room_type_code = D1.room_type_code and D3.code = D1.floor and D1.publish ='1' and D1.hotel_code = '"+公参酒店标识+"' order by  D1.room_no ASC ", tbName);
    }
   

        //获取本地在住客人列表
        public DataSet 获取本地在住客人列表(string tbName)
        {
            // The CTE keeps one row per medi_code (rn = 1), so a repeated medi_code cannot
            // duplicate an order. merged_info prefers the medi name, then the protocol unit name,
            // then the member's guest name; an order with both medi_code and unit_acc_no shows the
            // medi name.
            return data.RunProcReturn1(@"
WITH DeduplicatedMedi AS (
    SELECT 
        medi_code,
        medi_name,
        ROW_NUMBER() OVER (PARTITION BY medi_code ORDER BY medi_code) AS rn  -- 为每个 medi_code 分组并排序
    FROM 
        t_u_medi
)
SELECT 
    o.id,
    o.hotelcode,
    o.room_no,
    o.name,
    o.market_type,
    o.standard_type,
    o.check_in_time,
    o.due_check_out_time,
    o.days,
    o.price,
    o.order_no,
    COALESCE(m.medi_name, pu.name, g.name) AS merged_info  -- 合并 medi_code, unit_acc_no, member_acc_no
FROM 
    t_u_order o
LEFT JOIN 
    DeduplicatedMedi m ON o.medi_code = m.medi_code AND m.rn = 1  -- 只取每个 medi_code 的第一行
LEFT JOIN 
    t_u_protocol_unit pu ON o.unit_acc_no = pu.archives_no  -- 关联 t_u_protocol_unit 表获取 name
LEFT JOIN 
    t_u_member mem ON o.member_acc_no = mem.acc_no  -- 关联 t_u_member 表获取 archives_no
LEFT JOIN 
    t_u_guest g ON mem.archives_no = g.archives_no  -- 关联 t_u_guest 表获取 name
WHERE 
    o.hotelcode = '" + 公参酒店标识 + "'", 
                tbName);

   }

        //获取本地离店客人列表
        public DataSet 获取本地离店客人列表(string tbName)
        {
            // The CROSS JOIN attaches the business period with the latest start, and only history
            // orders that left after that start are kept. If t_h_business is empty, no rows are
            // returned.
            return data.RunProcReturn1(@"
SELECT 
    h.id,
    h.hotelcode,
    h.roomno,
    h.name,
    h.market_type,
    h.standard_type,
    h.checkintime,
    h.out_time AS duecheckouttime,
    h.days,
    h.price,
    b.business_end_datetime,
    h.checkInno,
    COALESCE(m.medi_name, pu.name, g.name) AS merged_info  -- 合并 medi_code, unit_acc_no, member_acc_no
FROM 
    t_u_history_order AS h
CROSS JOIN 
    (SELECT TOP 1 business_start_datetime, business_end_datetime 
     FROM t_h_business 
     ORDER BY business_start_datetime DESC) AS b
LEFT JOIN 
    t_u_medi m ON h.medi_code = m.medi_code  -- 关联 t_u_medi 表获取 medi_name
LEFT JOIN 
    t_u_protocol_unit pu ON h.unit_acc_no = pu.archives_no  -- 关联 t_u_protocol_unit 表获取 name
LEFT JOIN 
    t_u_member mem ON h.member_acc_no = mem.acc_no  -- 关联 t_u_member 表获取 archives_no
LEFT JOIN 
    t_u_guest g ON mem.archives_no = g.archives_no  -- 关联 t_u_guest 表获取 name
WHERE 
    h.out_time > b.business_start_datetime and  h.hotelcode = '" + 公参酒店标识 + "';",
                tbName);

        }

        //获取本地在住客人账目详情
        public DataSet 获取本地在住客人账目详情(string tbName)
        {
           
           // Keeps account rows whose no matches any current order_no. The subquery is not limited
           // by hotel; only the outer hotel_code filter applies.
           return data.RunProcReturn1("SELECT id,hotel_code, no,room_no, consume_time,create_time,  business_type, business_detail, money, real_money FROM t_h_accounts WHERE no IN (SELECT order_no FROM t_u_order) and hotel_code = '" + 公参酒店标识 + "'", tbName);

    }

        //获取本地离店客人账目详情
        public DataSet 获取本地离店客人账目详情(string tbName)
        {

            // Uses the same latest-business-period window as 获取本地离店客人列表 to pick the checkInno
            // values whose accounts are returned.
            return data.RunProcReturn1("SELECT id,hotel_code, no,room_no, consume_time,create_time, business_type, business_detail, money, real_money FROM t_h_accounts WHERE no IN (SELECT h.checkInno FROM t_u_history_order AS h CROSS JOIN (SELECT TOP 1 business_start_datetime,business_end_datetime FROM t_h_business ORDER BY business_start_datetime DESC) AS b WHERE h.out_time > b.business_start_datetime)  and hotel_code = '" + 公参酒店标识 + "'", tbName);

        }


        //获取预订列表
        public DataSet 获取预订列表(string tbName)
        {

            // Returns reservation rooms with state 0 and in_time on or after the start of
            // yesterday; CAST to DATE drops the time, so yesterday's midnight is included whatever
            // hour this runs. merged_info prefers guest, then unit, then medi name, else '0'. A
            // room with no room_code shows a fixed text instead of a number. There is no hotel
            // filter.
            return data.RunProcReturn1(@"SELECT 
  rr.hotelcode,
  rr.id as idno,
  rr.main_order_no,
  re.name,
  re.in_time,
  re.out_time,
  re.daynum,
  re.market_type,
  CASE
    WHEN ug.name IS NOT NULL THEN ug.name
    WHEN pu.name IS NOT NULL THEN pu.name
    WHEN um.medi_name IS NOT NULL THEN um.medi_name
    ELSE '0'
  END AS merged_info,
  CASE WHEN rm.room_code IS NULL THEN '未排房' ELSE rm.room_no END AS room_no,
  rt.room_type_title,
  rr.price
FROM t_u_reserve_room rr
LEFT JOIN t_u_reserve re ON rr.main_order_no = re.order_no
LEFT JOIN t_r_room rm ON rr.room_code = rm.room_code
LEFT JOIN t_r_room_type rt ON rr.roomtype_code = rt.room_type_code
LEFT JOIN t_u_protocol_unit pu ON re.unit_acc_no = pu.archives_no
LEFT JOIN t_u_medi um ON re.medi_code = um.medi_code
LEFT JOIN t_u_member mem ON re.menber_no = mem.acc_no
LEFT JOIN t_u_guest ug ON mem.archives_no = ug.archives_no
WHERE 
  rr.state = 0
  AND re.in_time >= CAST(DATEADD(day, -1, GETDATE()) AS DATE); -- 添加条件：in_time >= 昨日日期", tbName);

        }

        //获取异动列表
        public DataSet 获取异动列表(string tbName)
        {
            // UNION ALL needs both halves to have the same column count and order, which is why
            // the log half adds a NULL real_money. Log rows cover 12 months; negative-money
            // account rows cover 2 months and are tagged Y3-11. The inner join drops accounts
            // whose creater has no t_h_user row.
            return data.RunProcReturn1(@"
SELECT 
    [id],
    [hotel_code],
    [room_no],
    [business_type],
    [business_detail],
    [creater],
    [create_time],
    [name],
    NULL AS [real_money]  -- 新增一列，值为 NULL
FROM 
    [dbo].[t_u_check_in_log]
WHERE 
    [business_type] IN ('Y3-1', 'Y3-2','Y3-10')
    AND [create_time] >= DATEADD(MONTH, -12, GETDATE())  -- 最近 12 个月内的数据

UNION ALL

SELECT 
    acc.[id],
    acc.[hotel_code],
    acc.[room_no],
    'Y3-11' AS [business_type],  -- 固定值 Y3-11
    acc.[business_detail],
    usr.[name] AS creater,       -- 替换为 t_h_user 的 name
    acc.[create_time],
    acc.[name],
    acc.[real_money]
FROM 
    [dbo].[t_h_accounts] acc
INNER JOIN 
    [dbo].[t_h_user] usr ON acc.[creater] = usr.[user_id]
WHERE 
    acc.[money] < 0 
    AND acc.business_type <> 'YW-JS-YJ-NewYSQ'
    AND acc.[create_time] >= DATEADD(MONTH, -2, GETDATE());  -- 最近 2 个月内的数据", tbName);

        }

        //获取本地交班报表数据
        public DataSet 获取交班报表数据(string tbName)
        {
         
            // 交班ID is embedded as a quoted number, so SQL Server converts it for the comparison
            // with id. Only rows with whether '1' are returned.
            return data.RunProcReturn1("select * from t_h_shift where id > '" +交班ID+ "'and whether = '1' ", tbName); 

        }

        //获取云交班报表最大ID == 交班ID
        public DataSet 获取云交班报表最大ID(string tbName)
        {

            // MAX over no rows still gives one row holding DBNull, so the caller must handle an
            // empty cloud table.
            return data.RunProcReturn2("SELECT MAX(id) FROM shift where hotelcode = '" + 公参酒店标识 + "'", tbName);
          
        }

        //获取本地交班报表最大ID
        public DataSet 获取本地交班变化数(string tbName)
        {
            // Unlike the cloud query, this local maximum is not limited by hotel.
            return data.RunProcReturn1("select MAX(id) from t_h_shift where whether = '1' ", tbName);

        }

        //营业日报
        //获取云营业日报最大ID == 营业日报ID
        public DataSet 获取云营业日报最大ID(string tbName)
        {

            // Yields one row; its value is DBNull when the cloud has no business rows for this
            // hotel.
            return data.RunProcReturn2("SELECT MAX(id) FROM business where hotel_code = '" + 公参酒店标识 + "'", tbName);

        }

        //获取本地营业日报数据
        public DataSet 获取营业日报数据2(string tbName)
        {
            // Returns local business rows newer than 营业日报ID, with every column.
            return data.RunProcReturn1("select * from t_h_business where id > '" + 营业日报ID + "'", tbName);

        }

        //入住分析按房型
        //获取云端入住分析表按房型最大ID == 入住分析按房型ID
        public DataSet 获取云端入住分析表按房型最大ID(string tbName)
        {

            // Yields one row, which may hold DBNull, for the cloud room-type analysis table.
            return data.RunProcReturn2("SELECT MAX(id) FROM checkinAnalysisByRoomtype where hotel_code = '" + 公参酒店标识 + "'", tbName);

        }

        //获取本地入住分析按类型数据
        public DataSet 获取入住分析表按房型2(string tbName)
        {
         
            // The comma join is an inner join, so rows whose room_type_code has no t_r_room_type
            // match are left out. The type title replaces the code under the room_type_code name.
            return data.RunProcReturn1("select a.id ,a.hotel_code ,a.business_date ,a.business_begintime,a.business_endtime,b.room_type_title as room_type_code ,a.day_room_num,a.month_room_num,a.day_in_num ,a.day_rent_rate ,a.day_revenues ,a.day_ave_price,a.month_in_num,a.month_rent_rate,a.month_revenues,a.month_ave_price,a.bday_revenues,a.bmonth_revenues from t_h_checkinAnalysisByRoomtype a,t_r_room_type b where  b.room_type_code=a.room_type_code and  a.id > '"+入住分析按房型ID+"'", tbName);

        }

        //入住分析按客类，按优先级分类，即先按销售方案分，再按小时房类型，再按客户类型分类
        //获取云端入住分析表按客类最大ID == 入住分析按客类ID
        public DataSet 获取云端入住分析表按客类最大ID(string tbName)
        {

            // Yields one row, which may hold DBNull, for the cloud analysis-by-standard table.
            return data.RunProcReturn2("SELECT MAX(id) FROM checkinAnalysisByStandand where hotel_code = '" + 公参酒店标识 + "'", tbName);

        }

        //获取本地入住分析按客类数据
        public DataSet 获取入住分析表按客类2(string tbName)
        {

            // The CASE checks the standard name first, then the special-room plan name, then the
            // hour-room name, and falls back to the raw code when none match.
            return data.RunProcReturn1("SELECT a.id ,a.hotel_code ,a.business_date ,a.business_start_datetime,a.business_end_datetime ,a.day_room_num , CASE  WHEN a.checkin_standand = b.standard_code THEN b.standard_name  WHEN a.checkin_standand = d.plan_code THEN d.planname WHEN a.checkin_standand = c.z_code THEN c.z_name  ELSE a.checkin_standand  END AS checkin_standand,a.day_nights ,a.day_rent_rate  ,a.day_revenues ,a.day_average_price ,a.month_room_num ,a.month_nights ,a.month_rent_rate ,a.month_revenues ,a.month_average_price ,a.bday_revenues ,a.bmonth_revenues FROM  t_h_checkinAnalysisByStandand a LEFT JOIN  t_h_standard b ON a.checkin_standand = b.standard_code LEFT JOIN  t_r_special_room d ON a.checkin_standand = d.plan_code LEFT JOIN t_r_hour_room c ON a.checkin_standand = c.z_code WHERE a.id > '"+入住分析按客类ID+"'", tbName);

        }

        //酒店信息=====》查询使用时间
        //获取本地酒店hotelid
        public DataSet 获取本地酒店hotelid(string tbName)
        {
          
            // id, valid_date and ramark are constants in the select list (SQL Server's alias =
            // expression form), so every hotel row carries the same values for them.
            return data.RunProcReturn1("select id = 0 , hotel_code,name, valid_date = '2021-01-01 00:00:00.000' , ramark = '未配置' from t_h_hotel", tbName);

        }

        //获取云端酒店hotelcode
        public DataSet 获取云端酒店hotelcode(string tbName)
        {

            // Returns a single count; 0 means the cloud hotel table has no row for this hotel
            // code.
            return data.RunProcReturn2("select count(id) from hotel where  hotel_code = '" + 公参酒店标识 + "'", tbName);

        }

        //获取本地账务数目
        public DataSet 获取本地账务数目(string tbName)
        {
            // Not limited by hotel; the one result row holds DBNull when t_h_accounts is empty.
            return data.RunProcReturn1("select MAX(id) from t_h_accounts ", tbName);

         }
    }
}
