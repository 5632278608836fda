namespace FAHSPBTK.Languages
{
    public class LAN_V : LAN_G
    {
        public LAN_V()
        {
            this.Load();
        }

        public void Load()
        {
            #region pro alert
            this.array[1001] = "Bạn đã chuyển năm hoặc kỳ. Thông tin trên chứng từ sẽ không thay đổi !";
            this.array[1004] = "Lỗi lập chứng từ";
            this.array[1005] = "BÁO CÁO THẺ TÀI SẢN";
            #endregion

            #region txt value 
            #endregion

            #region mesage
            this.array[1010] = "SỬA CHỨNG TỪ";
            this.array[1011] = "THÊM MỚI CHỨNG TỪ";
            this.array[1015] = "Có chắc chắn bỏ qua chứng từ ?";
            this.array[1016] = "Vào mã tài sản";
            this.array[1027] = "Chưa vào mã tài sản !";
            this.array[1028] = "Chưa vào số thẻ !";
            this.array[1029] = "Trong cùng 1 mã tài sản không được trùng nhau !";
            this.array[1030] = "Vào mã dồn tài khoản !";
            this.array[1031] = "Chọn mã tài khoản khác !";
            this.array[1032] = "Trong cùng 1 mã tài sản không được trùng nhau !";
            this.array[1033] = "Tài khoản không hợp lệ !";
            this.array[1034] = "Có chắc chắn xóa không ?";
            this.array[1035] = "Chọn mã tk sẽ được dồn trên thẻ tài sản !";
            #endregion
        }
    }
}
