using System;
using System.Linq;
using System.Data;
using JalroTra;

namespace LorlaNor
{
    /// <summary>
    /// 분류 항목
    /// </summary>
    class TableGroupItem : IComparable
    {
        /// <summary>
        /// 분류 구분 데이터
        /// </summary>
        private String Value = "";
        /// <summary>
        /// 분류 구분 필드
        /// </summary>
        private String[] Fields = null;
        /// <summary>
        /// 분류 데이터
        /// </summary>
        public DataRow Data { get; set; }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="data">분류 데이터</param>
        /// <param name="fields">분류 구분 필드목록</param>
        public TableGroupItem(DataRow data, String[] fields)
        {
            this.Fields = fields;

            // The new row is detached but has the source table's columns, including ftag and
            // fsort.
            this.Data = data.Table.NewRow();
            foreach (String s in fields) this.Data[s] = data[s];
            this.Data["ftag"] = 1;
            this.Data["fsort"] = "";

            // Equality, hashing and ordering all use this text, so rows whose key values format
            // alike share a group; keys 1 and "x" give "1\tx".
            this.Value = String.Join("\t", fields.Select(x => String.Format("{0}", data[x])).ToArray());
        }

        /// <summary>
        /// 분류된 데이터의 집계 함수
        /// </summary>
        /// <param name="items">집계 데이터</param>
        /// <param name="fields">집계 필드</param>
        /// <returns>집계 결과 데이터</returns>
        public DataRow Sum(IGrouping<TableGroupItem, DataRow> items, String[] fields)
        {
            // Resetting to zero first lets the decimal cast below read a value; the summed columns
            // must hold decimals or the cast throws.
            foreach (String s in fields) this.Data[s] = 0;

            foreach (DataRow row in items)
            {
                foreach (String s in fields)
                {
                    this.Data[s] = (decimal)this.Data[s] + Sys.Data.ToDec(row[s]);
                }
            }

            return this.Data;
        }

        /// <summary>
        /// 비교 함수
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return this.Value.CompareTo("");
            else return this.Value.CompareTo(obj.ToString());
        }

        /// <summary>
        /// 출력
        /// </summary>
        public override string ToString()
        {
            return this.Value;
        }

        /// <summary>
        /// 같음
        /// </summary>
        /// <param name="obj">비교대상</param>
        /// <returns>같음/다름</returns>
        public override bool Equals(object obj)
        {
            // A null argument matches only an empty key; any object whose text equals the key
            // counts as equal.
            if (obj == null) return this.Value.Equals("");
            else return this.Value.Equals(obj.ToString());
        }

        /// <summary>
        /// 해쉬 코드
        /// </summary>
        /// <returns>해쉬 코드</returns>
        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }
    }
}
