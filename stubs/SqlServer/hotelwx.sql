-- Cloud database hotelwx of the SQL Server stand-in: the tables that 酒店猫 uploads to, each with the
-- columns of the local select that fills it, in its order.
create table hotel (id integer, hotel_code, name, valid_date, ramark);
create table room (id integer, hotel_code, floor, room_type, room_no, room_state, lock_room);
create table checkin (id integer, hotel_code, room_no, name, market_type, standard_type, check_in_time, due_check_out_time, days, price, order_no, merged_info);
create table checkout (id integer, hotel_code, roomno, name, market_type, standard_type, checkintime, duecheckouttime, days, price, business_end_datetime, checkInno, merged_info);
create table checkinAccounts (id integer, hotel_code, no, room_no, consume_time, create_time, business_type, business_detail, money, real_money);
create table checkoutAccounts (id integer, hotel_code, no, room_no, consume_time, create_time, business_type, business_detail, money, real_money);
create table reserve (hotel_code, idno integer, main_order_no, name, in_time, out_time, daynum, market_type, merged_info, room_no, room_type_title, price);
create table abnormal (id integer, hotel_code, room_no, business_type, business_detail, creater, create_time, name, real_money);
create table shift (id integer, hotelcode, user_name, shift_time, whether);
create table business (id integer, hotel_code, business_start_datetime, business_end_datetime);
create table checkinAnalysisByRoomtype (id integer, hotel_code, business_date, business_begintime, business_endtime, room_type_code, day_room_num, month_room_num, day_in_num, day_rent_rate, day_revenues, day_ave_price, month_in_num, month_rent_rate, month_revenues, month_ave_price, bday_revenues, bmonth_revenues);
create table checkinAnalysisByStandand (id integer, hotel_code, business_date, business_start_datetime, business_end_datetime, day_room_num, checkin_standand, day_nights, day_rent_rate, day_revenues, day_average_price, month_room_num, month_nights, month_rent_rate, month_revenues, month_average_price, bday_revenues, bmonth_revenues);
