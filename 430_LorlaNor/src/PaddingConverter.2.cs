/*
 * Turns a grid data record into a run of spaces as long as the leading whitespace of one cell,
 * whose field name comes from the converter parameter. A missing record, field or cell value, or
 * text with no leading whitespace, yields an empty string, and converting back is unsupported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Linq;

namespace LorlaNor
{
    public class PaddingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DBNull.Value)
            {
                return "";
            }

            Infragistics.Windows.DataPresenter.DataRecord dataRecord = value as Infragistics.Windows.DataPresenter.DataRecord;

            if (dataRecord == null)
            {
                return "";
            }

            // The field name is checked first, so the name lookup below runs only for a field the
            // record has.
            if (!dataRecord.Cells.Any(x => x.Field.Name == parameter.ToString()))
            {
                return "";
            }

            object objCellValue = dataRecord.Cells[parameter.ToString()].Value;

            if (objCellValue == null || objCellValue == DBNull.Value)
            {
                return "";
            }

            string value1 = objCellValue.ToString();
            // count leading whitespace
            int iLength = value1.Length;
            int trimedLength = value1.TrimStart().Length;

            // For example, "\t  Item" has length 7 and trims to length 4, so this gives 3 spaces,
            // with a tab counted as one space.
            int iPadLeftCount = iLength - trimedLength;
            if (iPadLeftCount < 1)
            {
                return "";
            }

            return new string(' ', iPadLeftCount);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
