/*
 * Works out the amount cells of one grid record. When thue_suat has a value, tt_nt is split into
 * tien_nt and thue_nt using thue_suat as a percentage. When thue_suat is empty, tien_nt is simply
 * tt_nt minus thue_nt. Next the tien, thue and tt cells are filled. If CurrencyCodeBox differs
 * from M_MA_NT0, the amounts are converted with txtTy_gia.nValue; otherwise they are copied as
 * they are. The same record is changed in place and returned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace AccountsPayableVoucher
{
    public partial class CollectionVoucherForm : SmVcLib4.FormTrans
    {
        private DataRecord CalculateHd2(DataRecord record)
        {
            if (record.Cells["thue_suat"].Value != System.DBNull.Value)
            {
                decimal tien = 0;

                decimal thueSuat=0;
                // If TryParse fails it sets its output to 0, so unreadable text counts as zero.
                decimal.TryParse(record.Cells["thue_suat"].Value.ToString(), out thueSuat);

                decimal ttNT=0;
                decimal.TryParse(record.Cells["tt_nt"].Value.ToString(), out ttNT);

                decimal tyGia = txtTy_gia.nValue;

                // tt_nt already includes the percentage, so dividing backs it out. For example,
                // 110 at 10 gives 110 / 1.1 = 100.
                tien = ttNT / (1 + (thueSuat / 100));

                // Foreign amounts round to M_ROUND_NT digits and home-currency amounts to M_ROUND
                // digits.
                if(!CurrencyCodeBox.Text.Trim().Equals(DalnoLio.StartupBase.M_MA_NT0.Trim()))
                    tien = SmLib4.SysFunc.Round(tien, Convert.ToInt32(SmVcLib4.StartUpTrans.M_ROUND_NT));
                else
                    tien = SmLib4.SysFunc.Round(tien, Convert.ToInt32(SmVcLib4.StartUpTrans.M_ROUND));

                record.Cells["tien_nt"].Value = tien;
                // Taking the remainder, instead of rounding it on its own, keeps tien_nt + thue_nt
                // equal to tt_nt.
                record.Cells["thue_nt"].Value = ttNT - tien;

                if (!CurrencyCodeBox.Text.Trim().Equals(DalnoLio.StartupBase.M_MA_NT0.Trim()))
                {
                    decimal tienHd = SmLib4.SysFunc.Round(tien * tyGia, Convert.ToInt32(SmVcLib4.StartUpTrans.M_ROUND));

                    // If the converted amount is zero or negative, tien, thue and tt keep their
                    // old values.
                    if (tienHd > 0)
                    {
                        decimal thueHd=0, ttHd = 0, chenhLech=0, tienHd2=0, thueHd2=0;
                        thueHd = SmLib4.SysFunc.Round(tienHd * thueSuat / 100,
                                                Convert.ToInt32(SmVcLib4.StartUpTrans.M_ROUND));
                        ttHd = SmLib4.SysFunc.Round(ttNT * tyGia, Convert.ToInt32(SmVcLib4.StartUpTrans.M_ROUND));

                        // chenhLech is the rounding gap between the converted total and its
                        // separately rounded parts.
                        chenhLech = ttHd - (tienHd + thueHd);

                        // The gap is split in the same ratio as the parts, and thueHd2 takes what
                        // is left, so tien + thue always equals ttHd.
                        tienHd2 = SmLib4.SysFunc.Round((chenhLech) / (1 + (thueSuat/100)), Convert.ToInt32(SmVcLib4.StartUpTrans.M_ROUND));

                        thueHd2 = chenhLech - tienHd2;

                        record.Cells["tien"].Value = tienHd + tienHd2;
                        record.Cells["thue"].Value = thueHd + thueHd2;
                        record.Cells["tt"].Value = ttHd;
                    }
                }
                else
                {
                    record.Cells["tien"].Value = tien;
                    record.Cells["thue"].Value = ttNT - tien;
                    record.Cells["tt"].Value = ttNT;
                }
            }
            else
            {
                decimal tt = 0;
                decimal.TryParse(record.Cells["tt_nt"].Value.ToString(),out tt);

                decimal thue=0;
                // An empty thue_nt counts as 0, so tien_nt becomes the whole of tt_nt.
                if (record.Cells["thue_nt"].Value != System.DBNull.Value)
                    decimal.TryParse(record.Cells["thue_nt"].Value.ToString(), out thue);

                decimal tienNT = 0;
                tienNT = tt - thue;
                record.Cells["tien_nt"].Value = tienNT;

                if (!CurrencyCodeBox.Text.Trim().Equals(DalnoLio.StartupBase.M_MA_NT0.Trim()))
                {
                    decimal tyGia=0;
                    tyGia = txtTy_gia.nValue;

                    decimal tien=SmLib4.SysFunc.Round(tyGia * tienNT, Convert.ToInt32(SmVcLib4.StartUpTrans.M_ROUND));

                    if (tien > 0)
                    {
                        decimal thueHd=0;
                        record.Cells["tien"].Value = tien;
                        // The existing thue cell is kept and added to the converted tien to give
                        // tt.
                        if (record.Cells["thue"].Value != System.DBNull.Value)
                            decimal.TryParse(record.Cells["thue"].Value.ToString(), out thueHd);
                        
                        record.Cells["tt"].Value = tien + thueHd;
                    }
                }
                else
                {
                    record.Cells["tien"].Value = tienNT;
                    record.Cells["thue"].Value = thue;
                    record.Cells["tt"].Value = tt;
                }
            }

            return record;
        }
    }
}
