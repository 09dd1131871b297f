-- Local hotel database of the SQL Server stand-in: the tables and columns that Baseinfo.cs reads, and a
-- small sample hotel (code H001) whose dates lie around today.
create table t_h_hotel (hotel_code, name);
create table t_r_room (id integer, hotel_code, room_code, room_no, room_type_code, floor, room_state_code, lock_room, publish);
create table t_r_room_type (room_type_code, room_type_title);
create table t_r_building (code, title);
create table t_u_medi (medi_code, medi_name);
create table t_u_protocol_unit (archives_no, name);
create table t_u_member (acc_no, archives_no);
create table t_u_guest (archives_no, name);
create table t_u_order (id integer, hotelcode, room_no, name, market_type, standard_type, check_in_time, due_check_out_time, days, price, order_no, medi_code, unit_acc_no, member_acc_no);
create table t_u_history_order (id integer, hotelcode, roomno, name, market_type, standard_type, checkintime, out_time, days, price, checkInno, medi_code, unit_acc_no, member_acc_no);
create table t_h_business (id integer, hotel_code, business_start_datetime, business_end_datetime);
create table t_h_accounts (id integer, hotel_code, no, room_no, name, consume_time, create_time, creater, business_type, business_detail, money real, real_money real);
create table t_u_reserve (order_no, name, in_time, out_time, daynum, market_type, unit_acc_no, medi_code, menber_no);
create table t_u_reserve_room (id integer, hotelcode, main_order_no, room_code, roomtype_code, price, state);
create table t_u_check_in_log (id integer, hotel_code, room_no, business_type, business_detail, creater, create_time, name);
create table t_h_user (user_id, name);
create table t_h_shift (id integer, hotelcode, user_name, shift_time, whether);
create table t_h_checkinAnalysisByRoomtype (id integer, hotel_code, business_date, business_begintime, business_endtime, room_type_code, day_room_num, month_room_num, day_in_num, day_rent_rate, day_revenues, day_ave_price, month_in_num, month_rent_rate, month_revenues, month_ave_price, bday_revenues, bmonth_revenues);
create table t_h_checkinAnalysisByStandand (id integer, hotel_code, business_date, business_start_datetime, business_end_datetime, day_room_num, checkin_standand, day_nights, day_rent_rate, day_revenues, day_average_price, month_room_num, month_nights, month_rent_rate, month_revenues, month_average_price, bday_revenues, bmonth_revenues);
create table t_h_standard (standard_code, standard_name);
create table t_r_special_room (plan_code, planname);
create table t_r_hour_room (z_code, z_name);

insert into t_h_hotel values ('H001', '样例酒店');
insert into t_r_room_type values ('DR', '大床房'), ('SR', '双床房');
insert into t_r_building values ('F1', '一楼'), ('F2', '二楼');
insert into t_r_room values (1, 'H001', 'R101', '101', 'DR', 'F1', 'VC', '0', '1'), (2, 'H001', 'R102', '102', 'SR', 'F1', 'OC', '0', '1'),
  (3, 'H001', 'R201', '201', 'DR', 'F2', 'OC', '0', '1'), (4, 'H001', 'R202', '202', 'SR', 'F2', 'VC', '0', '0');
insert into t_u_medi values ('M1', '携程'), ('M1', '携程网');
insert into t_u_protocol_unit values ('U1', '协议单位甲');
insert into t_u_member values ('V1', 'G1');
insert into t_u_guest values ('G1', '会员张三');
insert into t_u_order values
  (1, 'H001', '102', '李四', '散客', 'S1', datetime('now','localtime','-1 day'), datetime('now','localtime','+1 day'), 2, 268, 'O1', 'M1', null, null),
  (2, 'H001', '201', '王五', '协议', 'P1', datetime('now','localtime','-2 day'), datetime('now','localtime','+1 day'), 3, 238, 'O2', null, 'U1', 'V1');
insert into t_h_business values (1, 'H001', datetime('now','localtime','-2 day','start of day'), datetime('now','localtime','-1 day','start of day')),
  (2, 'H001', datetime('now','localtime','-1 day','start of day'), datetime('now','localtime','start of day'));
insert into t_u_history_order values
  (1, 'H001', '101', '赵六', '散客', 'S1', datetime('now','localtime','-3 day'), datetime('now','localtime','-2 hour'), 3, 268, 'O3', null, null, 'V1'),
  (2, 'H001', '202', '钱七', '散客', 'S1', datetime('now','localtime','-9 day'), datetime('now','localtime','-8 day'), 1, 238, 'O4', null, null, null);
insert into t_h_user values ('u1', '前台小周');
insert into t_h_accounts values
  (1, 'H001', 'O1', '102', '李四', datetime('now','localtime','-1 day'), datetime('now','localtime','-1 day'), 'u1', 'YW-FF', '房费', 268, 268),
  (2, 'H001', 'O2', '201', '王五', datetime('now','localtime','-1 day'), datetime('now','localtime','-1 day'), 'u1', 'YW-FF', '房费', 238, 238),
  (3, 'H001', 'O3', '101', '赵六', datetime('now','localtime','-3 hour'), datetime('now','localtime','-3 hour'), 'u1', 'YW-FF', '冲减房费', -20, -20),
  (4, 'H001', 'O4', '202', '钱七', datetime('now','localtime','-8 day'), datetime('now','localtime','-8 day'), 'u1', 'YW-FF', '房费', 238, 238);
insert into t_u_reserve values ('B1', '孙八', datetime('now','localtime','+1 day'), datetime('now','localtime','+2 day'), 1, '散客', null, 'M1', null),
  ('B2', '周九', datetime('now','localtime'), datetime('now','localtime','+3 day'), 3, '会员', null, null, 'V1');
insert into t_u_reserve_room values (1, 'H001', 'B1', null, 'DR', 268, 0), (2, 'H001', 'B2', 'R101', 'DR', 258, 0);
insert into t_u_check_in_log values (1, 'H001', '201', 'Y3-1', '换房 102->201', '前台小周', datetime('now','localtime','-1 day'), '王五');
insert into t_h_shift values (1, 'H001', '前台小周', datetime('now','localtime','-1 day'), '1'), (2, 'H001', '前台小周', datetime('now','localtime','-2 hour'), '1');
insert into t_h_standard values ('S1', '门市价');
insert into t_r_special_room values ('P1', '协议价');
insert into t_r_hour_room values ('Z1', '钟点房');
insert into t_h_checkinAnalysisByRoomtype values
  (1, 'H001', date('now','localtime','-1 day'), datetime('now','localtime','-1 day','start of day'), datetime('now','localtime','start of day'), 'DR', 2, 60, 1, 0.5, 268, 268, 20, 0.33, 5360, 268, 268, 5360),
  (2, 'H001', date('now','localtime','-1 day'), datetime('now','localtime','-1 day','start of day'), datetime('now','localtime','start of day'), 'SR', 2, 60, 1, 0.5, 238, 238, 18, 0.3, 4284, 238, 238, 4284);
insert into t_h_checkinAnalysisByStandand values
  (1, 'H001', date('now','localtime','-1 day'), datetime('now','localtime','-1 day','start of day'), datetime('now','localtime','start of day'), 4, 'S1', 1, 0.25, 268, 268, 120, 20, 0.17, 5360, 268, 268, 5360),
  (2, 'H001', date('now','localtime','-1 day'), datetime('now','localtime','-1 day','start of day'), datetime('now','localtime','start of day'), 4, 'P1', 1, 0.25, 238, 238, 120, 18, 0.15, 4284, 238, 238, 4284);
